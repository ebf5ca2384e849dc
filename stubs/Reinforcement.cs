// Stand-in for Tekla Structures: reinforcement (single rebars, rebar groups, meshes, circle groups) and the
// rebar geometry that the host computes for it. The host (example or test) supplies each rebar's computed
// geometries (shape points, bending radiuses, diameter) with and without hooks; the stand-in hands them on.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Tekla.Structures.Geometry3d;

namespace Tekla.Structures.Geometry3d
{
    public partial class PolyLine
    {
        public ArrayList Points { get; set; } = new ArrayList();
        public PolyLine() { }
        public PolyLine(IEnumerable<Point> points) { Points = new ArrayList(points.ToList()); }
    }
}

namespace Tekla.Structures.Model
{
    public partial class RebarHookData
    {
        public enum RebarHookShapeEnum { NO_HOOK = 0, HOOK_180_DEGREES = 3 }
        public RebarHookShapeEnum Shape { get; set; } = RebarHookShapeEnum.NO_HOOK;
        public double Angle { get; set; }
        public double Radius { get; set; }
        internal RebarHookData Copy() => (RebarHookData)MemberwiseClone();
    }

    /// <summary>One bar of a reinforcement as the host computed it: its axis points, the radius of each bend, its diameter.</summary>
    public partial class RebarGeometry
    {
        public PolyLine Shape { get; set; } = new PolyLine();
        public ArrayList BendingRadiuses { get; set; } = new ArrayList();
        public double Diameter { get; set; }
        public RebarGeometry(PolyLine shape, ArrayList bendingRadiuses, double diameter) { Shape = shape; BendingRadiuses = bendingRadiuses; Diameter = diameter; }

        internal RebarGeometry Transformed(Matrix m) => new RebarGeometry(new PolyLine(Shape.Points.Cast<Point>().Select(m.Transform)), new ArrayList(BendingRadiuses), Diameter);
    }

    public abstract partial class Reinforcement : ModelObject
    {
        /// <summary>The bars as the host computed them, hooks included (set in the current plane).</summary>
        public List<RebarGeometry> Geometries { get; set; } = new List<RebarGeometry>();
        /// <summary>The same bars without their hooks (null: the bars have no hooks).</summary>
        public List<RebarGeometry> GeometriesWithoutHooks { get; set; }
        public RebarHookData StartHook { get; set; } = new RebarHookData();
        public RebarHookData EndHook { get; set; } = new RebarHookData();

        /// <summary>New copies of the bars, in the current plane.</summary>
        public ArrayList GetRebarGeometries(bool withHooks)
        {
            var global = (Reinforcement)Global;
            List<RebarGeometry> bars = withHooks || global.GeometriesWithoutHooks == null ? global.Geometries : global.GeometriesWithoutHooks;
            return new ArrayList(bars.Select(g => g.Transformed(ModelStore.Current.TransformationMatrixToLocal)).ToList());
        }

        internal override void TransformBy(Matrix m)
        {
            Geometries = Geometries.Select(g => g.Transformed(m)).ToList();
            GeometriesWithoutHooks = GeometriesWithoutHooks?.Select(g => g.Transformed(m)).ToList();
            StartHook = StartHook.Copy();
            EndHook = EndHook.Copy();
        }
    }

    public partial class SingleRebar : Reinforcement
    {
        public string Size { get; set; } = "";
    }

    public partial class RebarGroup : Reinforcement
    {
        public string Size { get; set; } = "";
    }

    public partial class RebarMesh : Reinforcement
    {
        public enum RebarMeshCrossBarLocationEnum { LOCATION_ABOVE = 0, LOCATION_BELOW = 1 }
        public RebarMeshCrossBarLocationEnum CrossBarLocation { get; set; }
        public string LongitudinalSize { get; set; } = "";
        public string CrossSize { get; set; } = "";
        public ArrayList LongitudinalDistances { get; set; } = new ArrayList();
        public ArrayList CrossDistances { get; set; } = new ArrayList();
        public double LeftOverhangCross { get; set; }
        internal override void TransformBy(Matrix m)
        {
            base.TransformBy(m);
            LongitudinalDistances = new ArrayList(LongitudinalDistances);
            CrossDistances = new ArrayList(CrossDistances);
        }
    }

    public partial class CircleRebarGroup : Reinforcement
    {
        public enum CircleRebarGroupStirrupTypeEnum { STIRRUP_TYPE_POLYGONAL = 0, STIRRUP_TYPE_SPIRAL = 1 }
        public CircleRebarGroupStirrupTypeEnum StirrupType { get; set; }
        public string Size { get; set; } = "";
        public ArrayList RadiusValues { get; set; } = new ArrayList();
        public ArrayList Spacings { get; set; } = new ArrayList();
        public double StartPointOffsetValue { get; set; }
        public double EndPointOffsetValue { get; set; }
        internal override void TransformBy(Matrix m)
        {
            base.TransformBy(m);
            RadiusValues = new ArrayList(RadiusValues);
            Spacings = new ArrayList(Spacings);
        }
    }
}
