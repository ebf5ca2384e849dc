// Stand-in for Tekla Structures: the model (one store for every Model, kept in global coordinates),
// work planes, parts, booleans, surface treatments and solids that NortaRel calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Tekla.Structures.Geometry3d;

namespace Tekla.Structures
{
    /// <summary>
    /// Imitates the Tekla Structures model API over one in-memory store shared by every Model.
    /// Objects are kept in global coordinates and are copied through the current work plane's
    /// matrices on Insert, Modify and Select. Part geometry is built as simple prisms from the
    /// numbers in the profile string.
    /// </summary>
    public enum LanguageEnum { EN, DE }

    public partial class Identifier
    {
        public int ID;
        public Identifier() { }
        public Identifier(int id) { ID = id; }
        public bool IsValid() => ID > 0;
        public override bool Equals(object obj) => obj is Identifier i && i.ID == ID;
        public override int GetHashCode() => ID;
    }
}

namespace Tekla.Structures.Model
{
    /// <summary>The host's model store: objects kept in global coordinates, the current work plane.</summary>
    internal static class ModelStore
    {
        internal static readonly Dictionary<int, ModelObject> Objects = new Dictionary<int, ModelObject>();
        internal static readonly Dictionary<int, Dictionary<string, object>> UserProperties = new Dictionary<int, Dictionary<string, object>>();
        internal static TransformationPlane Current = new TransformationPlane();
        internal static int NextId = 1000;
        /// <summary>Told of every object inserted (the host uses it to record a component's children).</summary>
        internal static Action<ModelObject> Inserted;

        internal static void Clear()
        {
            Objects.Clear();
            UserProperties.Clear();
            Current = new TransformationPlane();
            Inserted = null;
        }
    }

    public partial class Model
    {
        public Model() { }
        public WorkPlaneHandler GetWorkPlaneHandler() => new WorkPlaneHandler();
        /// <summary>
        /// Committing here only increments Commits and returns true, whereas in Tekla Structures
        /// CommitChanges sends the pending changes to the running model.
        /// </summary>
        public bool CommitChanges() { Commits++; return true; }
        /// <summary>How often the model was committed (the host's view of it).</summary>
        public static int Commits { get; private set; }
        /// <summary>Empties the model (the host opening a new one).</summary>
        public static void Reset() { ModelStore.Clear(); Commits = 0; }

        public ModelObject SelectModelObject(Identifier id)
        {
            if (id == null || !ModelStore.Objects.TryGetValue(id.ID, out ModelObject stored)) return null;
            ModelObject o = (ModelObject)Activator.CreateInstance(stored.GetType(), true);
            o.Identifier = new Identifier(id.ID);
            return o.Select() ? o : null;
        }

        /// <summary>All objects of the model (the host's view of it).</summary>
        public static IEnumerable<ModelObject> GetAllObjects() => ModelStore.Objects.Keys.ToList().Select(i => new Model().SelectModelObject(new Identifier(i)));
    }

    public partial class WorkPlaneHandler
    {
        public TransformationPlane GetCurrentTransformationPlane() => ModelStore.Current;
        public bool SetCurrentTransformationPlane(TransformationPlane plane) { ModelStore.Current = plane; return true; }
    }

    public partial class TransformationPlane
    {
        public Matrix TransformationMatrixToLocal { get; }
        public Matrix TransformationMatrixToGlobal { get; }
        public TransformationPlane() : this(new CoordinateSystem()) { }
        /// <summary>A plane whose system is given in global coordinates.</summary>
        public TransformationPlane(CoordinateSystem cs)
        {
            TransformationMatrixToLocal = MatrixFactory.ToCoordinateSystem(cs);
            TransformationMatrixToGlobal = MatrixFactory.FromCoordinateSystem(cs);
        }
    }

    public abstract partial class ModelObject
    {
        public Identifier Identifier { get; set; } = new Identifier();

        /// <summary>Moves every point of this object by the matrix, with new point objects.</summary>
        internal virtual void TransformBy(Matrix m) { }

        internal static Point Tr(Point p, Matrix m) => p == null ? null : p is ContourPoint cp ? new ContourPoint(m.Transform(cp), cp.Chamfer) : m.Transform(p);

        internal ModelObject CopyTransformed(Matrix m)
        {
            var copy = (ModelObject)MemberwiseClone();
            copy.Identifier = new Identifier(Identifier.ID);
            copy.TransformBy(m);
            return copy;
        }

        /// <summary>This object as the store holds it (global), or as it stands (current plane) when not inserted.</summary>
        internal ModelObject Global => ModelStore.Objects.TryGetValue(Identifier.ID, out ModelObject g) ? g : CopyTransformed(ModelStore.Current.TransformationMatrixToGlobal);

        public virtual bool Insert()
        {
            Identifier = new Identifier(++ModelStore.NextId);
            ModelStore.Objects[Identifier.ID] = CopyTransformed(ModelStore.Current.TransformationMatrixToGlobal);
            ModelStore.Inserted?.Invoke(this);
            return true;
        }

        public virtual bool Modify()
        {
            if (!ModelStore.Objects.ContainsKey(Identifier.ID)) return false;
            ModelStore.Objects[Identifier.ID] = CopyTransformed(ModelStore.Current.TransformationMatrixToGlobal);
            return true;
        }

        public virtual bool Delete()
        {
            ModelStore.UserProperties.Remove(Identifier.ID);
            return ModelStore.Objects.Remove(Identifier.ID);
        }

        public virtual bool Select()
        {
            if (!ModelStore.Objects.TryGetValue(Identifier.ID, out ModelObject stored) || stored.GetType() != GetType()) return false;
            ModelObject local = stored.CopyTransformed(ModelStore.Current.TransformationMatrixToLocal);
            for (Type t = GetType(); t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    f.SetValue(this, f.GetValue(local));
            return true;
        }

        private Dictionary<string, object> Properties
        {
            get
            {
                if (!ModelStore.UserProperties.TryGetValue(Identifier.ID, out var p)) ModelStore.UserProperties[Identifier.ID] = p = new Dictionary<string, object>();
                return p;
            }
        }

        public bool SetUserProperty(string name, int value) { Properties[name] = value; return true; }
        public bool GetUserProperty(string name, ref int value) => Get(name, ref value);

        private bool Get<T>(string name, ref T value)
        {
            if (!Properties.TryGetValue(name, out object o) || !(o is T)) return false;
            value = (T)o;
            return true;
        }

        public virtual bool GetReportProperty(string name, ref double value) => false;

        /// <summary>The object's system in the current plane.</summary>
        public CoordinateSystem GetCoordinateSystem()
        {
            CoordinateSystem g = Global.GlobalCoordinateSystem();
            Matrix m = ModelStore.Current.TransformationMatrixToLocal;
            Point o = m.Transform(g.Origin);
            return new CoordinateSystem(o, new Vector(m.Transform(g.Origin + g.AxisX) - o), new Vector(m.Transform(g.Origin + g.AxisY) - o));
        }

        internal virtual CoordinateSystem GlobalCoordinateSystem() => new CoordinateSystem();

        public ModelObjectEnumerator GetChildren() => new ModelObjectEnumerator(ChildrenIds());
        internal virtual IEnumerable<int> ChildrenIds() => Enumerable.Empty<int>();
    }

    public partial class ModelObjectEnumerator : IEnumerator, IEnumerable
    {
        private readonly List<int> ids;
        private int index = -1;
        internal ModelObjectEnumerator(IEnumerable<int> ids) { this.ids = ids.ToList(); }
        public ModelObject Current => new Model().SelectModelObject(new Identifier(ids[index]));
        object IEnumerator.Current => Current;
        public bool MoveNext() => ++index < ids.Count;
        public void Reset() { index = -1; }
        public int GetSize() => ids.Count;
        public IEnumerator GetEnumerator() => this;
    }

    public partial class Profile { public string ProfileString { get; set; } = ""; }
    public partial class Material { public string MaterialString { get; set; } = ""; }

    public partial class Position
    {
        public enum DepthEnum { MIDDLE = 0, FRONT = 1, BEHIND = 2 }
        public DepthEnum Depth { get; set; } = DepthEnum.MIDDLE;
    }

    public partial class Chamfer { }

    public partial class ContourPoint : Point
    {
        public Chamfer Chamfer { get; set; }
        public ContourPoint(Point point, Chamfer chamfer) : base(point) { Chamfer = chamfer; }
    }

    public partial class Contour
    {
        public ArrayList ContourPoints { get; set; } = new ArrayList();
        public void AddContourPoint(ContourPoint p) { ContourPoints.Add(p); }
        internal Contour Transformed(Matrix m) => new Contour { ContourPoints = new ArrayList(ContourPoints.Cast<Point>().Select(p => ModelObject.Tr(p, m)).ToList()) };
    }

    public abstract partial class Part : ModelObject
    {
        public string Name { get; set; } = "";
        public string Class { get; set; } = "";
        public Profile Profile { get; set; } = new Profile();
        public Position Position { get; set; } = new Position();

        /// <summary>The outer loops of the part's faces, in global coordinates, outward normals.</summary>
        internal abstract List<List<Point>> GlobalFaces();

        public Solid GetSolid() => GetSolid(Solid.SolidCreationTypeEnum.NORMAL);
        /// <summary>
        /// The creation type is ignored and booleans never cut the faces, unlike Tekla Structures,
        /// where a NORMAL solid includes cuts and fittings and a RAW one leaves them out.
        /// </summary>
        public Solid GetSolid(Solid.SolidCreationTypeEnum type) => new Solid(((Part)Global).GlobalFaces(), ModelStore.Current.TransformationMatrixToLocal);

        public ModelObjectEnumerator GetBooleans() =>
            new ModelObjectEnumerator(ModelStore.Objects.Where(o => o.Value is BooleanPart b && b.Father != null && b.Father.Identifier.ID == Identifier.ID).Select(o => o.Key));

        /// <summary>The centre of gravity, global coordinates (COG_X, COG_Y, COG_Z).</summary>
        public override bool GetReportProperty(string name, ref double value)
        {
            // Only the three centre-of-gravity names are answered and any other name gives false,
            // unlike Tekla Structures, which reports many more properties. The centre is taken
            // from the uncut faces, or is the bounding-box centre when the volume is near zero.
            int axis = Array.IndexOf(new[] { "COG_X", "COG_Y", "COG_Z" }, name);
            if (axis < 0) return false;
            List<List<Point>> faces = ((Part)Global).GlobalFaces();
            List<Point> all = faces.SelectMany(f => f).ToList();
            Point cog = Solid.Centroid(faces) ?? new Point((all.Min(p => p.X) + all.Max(p => p.X)) / 2, (all.Min(p => p.Y) + all.Max(p => p.Y)) / 2, (all.Min(p => p.Z) + all.Max(p => p.Z)) / 2);
            value = axis == 0 ? cog.X : axis == 1 ? cog.Y : cog.Z;
            return true;
        }

        /// <summary>Height and width of an "H*W" profile, or the thickness of a plate ("100", "PL100").</summary>
        internal double[] ProfileNumbers()
        {
            // The profile is not looked up in a catalogue as Tekla Structures does. Only the
            // numbers after the first digit are read, so "HEA300" gives [300] and a beam with it
            // becomes a 300 by 300 box.
            string digits = new string(Profile.ProfileString.SkipWhile(c => !char.IsDigit(c)).ToArray());
            return digits.Split('*', 'X', 'x').Select(s => double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? d : 0).ToArray();
        }

        /// <summary>A prism: the bottom loop moved by the extrusion vector.</summary>
        internal static List<List<Point>> Prism(List<Point> bottom, Vector extrusion)
        {
            List<Point> top = bottom.Select(p => p + extrusion).ToList();
            var faces = new List<List<Point>>();
            Vector n = Solid.Normal(bottom);
            bool outward = Vector.Dot(n, extrusion) < 0;
            faces.Add(outward ? bottom : Enumerable.Reverse(bottom).ToList());
            faces.Add(outward ? Enumerable.Reverse(top).ToList() : top);
            for (int i = 0; i < bottom.Count; i++)
            {
                int j = (i + 1) % bottom.Count;
                var side = new List<Point> { bottom[i], bottom[j], top[j], top[i] };
                if (outward) side.Reverse();
                faces.Add(side);
            }
            return faces;
        }
    }

    public partial class Beam : Part
    {
        public Point StartPoint { get; set; } = new Point();
        public Point EndPoint { get; set; } = new Point();
        public Beam() { }
        public Beam(Point startPoint, Point endPoint) { StartPoint = startPoint; EndPoint = endPoint; }

        internal override void TransformBy(Matrix m) { StartPoint = Tr(StartPoint, m); EndPoint = Tr(EndPoint, m); }

        /// <summary>Local X along the beam, local Y up (global Z, or global X for a vertical beam), Z = X x Y.</summary>
        internal override CoordinateSystem GlobalCoordinateSystem()
        {
            Vector x = new Vector(EndPoint - StartPoint).GetNormal();
            Vector up = Parallel.VectorToVector(x, new Vector(0, 0, 1)) ? new Vector(-1, 0, 0) : new Vector(0, 0, 1);
            Vector y = (up - x * Vector.Dot(x, up)).GetNormal();
            return new CoordinateSystem(new Point(StartPoint), x, y);
        }

        internal override List<List<Point>> GlobalFaces()
        {
            // The section is always centred on the beam axis and Position is not used, whereas
            // Tekla Structures places the profile by the position's plane, rotation and depth.
            double[] hw = ProfileNumbers();
            double h = hw.Length > 0 ? hw[0] : 100, w = hw.Length > 1 ? hw[1] : h;
            CoordinateSystem cs = GlobalCoordinateSystem();
            Vector z = Vector.Cross(cs.AxisX, cs.AxisY);
            Point o = cs.Origin;
            var bottom = new List<Point>
            {
                o + cs.AxisY * (-h / 2) + z * (-w / 2), o + cs.AxisY * (h / 2) + z * (-w / 2),
                o + cs.AxisY * (h / 2) + z * (w / 2), o + cs.AxisY * (-h / 2) + z * (w / 2)
            };
            return Prism(bottom, new Vector(EndPoint - StartPoint));
        }
    }

    public partial class ContourPlate : Part
    {
        public Contour Contour { get; set; } = new Contour();
        public ContourPlate() { }
        public bool AddContourPoint(ContourPoint p) { Contour.AddContourPoint(p); return true; }

        internal override void TransformBy(Matrix m) { Contour = Contour.Transformed(m); }

        internal override CoordinateSystem GlobalCoordinateSystem()
        {
            List<Point> pts = Contour.ContourPoints.Cast<Point>().ToList();
            Vector x = new Vector(pts[1] - pts[0]);
            return new CoordinateSystem(new Point(pts[0]), x, Vector.Cross(Solid.Normal(pts), x));
        }

        /// <summary>The contour extruded by the thickness: FRONT along its normal, BEHIND against it, MIDDLE about it.</summary>
        internal override List<List<Point>> GlobalFaces()
        {
            List<Point> pts = Contour.ContourPoints.Cast<Point>().Select(p => new Point(p)).ToList();
            double[] t = ProfileNumbers();
            double thickness = t.Length > 0 ? t[0] : 0;
            Vector n = Solid.Normal(pts);
            double start = Position.Depth == Position.DepthEnum.FRONT ? 0 : Position.Depth == Position.DepthEnum.BEHIND ? -thickness : -thickness / 2;
            List<Point> bottom = pts.Select(p => p + n * start).ToList();
            return Prism(bottom, n * thickness);
        }
    }

    public partial class BooleanPart : ModelObject
    {
        public Part OperativePart { get; set; }
        public ModelObject Father { get; set; }

        /// <summary>The boolean keeps its own copy of the operative part (the part itself may be deleted after).</summary>
        internal override void TransformBy(Matrix m)
        {
            if (OperativePart == null) return;
            OperativePart = (Part)OperativePart.CopyTransformed(m);
            OperativePart.Identifier = new Identifier();
        }
    }

    public partial class SurfaceTreatment : ModelObject
    {
        public enum SurfaceTypeEnum { CONCRETE_FINISH = 1, SPECIAL_MIX = 2, TILE_SURFACE = 3, STEEL_FINISH = 4 }
        public enum SurfaceColorEnum { WHITE = 1, RED = 2, GREEN = 3, BLUE = 4, CYAN = 5, YELLOW = 6, MAGENTA = 7 }
        public ModelObject Father { get; set; }
        public Contour Polygon { get; set; } = new Contour();
        public Point StartPoint { get; set; } = new Point();
        public Point EndPoint { get; set; } = new Point();
        public SurfaceColorEnum Color { get; set; }
        public SurfaceTypeEnum Type { get; set; }
        public string TypeName { get; set; } = "";
        public Material Material { get; set; } = new Material();
        public bool CutByFatherBooleans { get; set; }
        public string Class { get; set; } = "";
        public string Name { get; set; } = "";

        internal override void TransformBy(Matrix m)
        {
            Polygon = Polygon.Transformed(m);
            StartPoint = Tr(StartPoint, m);
            EndPoint = Tr(EndPoint, m);
        }
    }

    public partial class Solid : IEnumerable
    {
        public enum SolidCreationTypeEnum { NORMAL = 0, RAW = 1 }
        internal readonly List<Solid.FaceData> Faces;
        public Point MinimumPoint { get; }
        public Point MaximumPoint { get; }

        internal class FaceData
        {
            internal List<Point> Loop;
            internal Vector Normal;
        }

        /// <summary>The faces given in global coordinates, seen in the plane of the matrix.</summary>
        internal Solid(List<List<Point>> globalFaces, Matrix toLocal)
        {
            Faces = globalFaces.Select(f => f.Select(toLocal.Transform).ToList()).Select(l => new FaceData { Loop = l, Normal = Normal(l) }).ToList();
            List<Point> all = Faces.SelectMany(f => f.Loop).ToList();
            MinimumPoint = new Point(all.Min(p => p.X), all.Min(p => p.Y), all.Min(p => p.Z));
            MaximumPoint = new Point(all.Max(p => p.X), all.Max(p => p.Y), all.Max(p => p.Z));
        }

        public Tekla.Structures.Solid.FaceEnumerator GetFaceEnumerator() => new Tekla.Structures.Solid.FaceEnumerator(Faces);
        public IEnumerator GetEnumerator() => GetFaceEnumerator();

        /// <summary>Newell's normal of a loop, unit length.</summary>
        internal static Vector Normal(List<Point> loop)
        {
            var n = new Vector();
            for (int i = 0; i < loop.Count; i++)
            {
                Point a = loop[i], b = loop[(i + 1) % loop.Count];
                n.X += (a.Y - b.Y) * (a.Z + b.Z);
                n.Y += (a.Z - b.Z) * (a.X + b.X);
                n.Z += (a.X - b.X) * (a.Y + b.Y);
            }
            n.Normalize();
            return n;
        }

        /// <summary>Volume centroid of a closed surface of planar faces with outward normals.</summary>
        internal static Point Centroid(List<List<Point>> faces)
        {
            double volume = 0; var c = new Point();
            foreach (List<Point> f in faces)
                for (int i = 1; i + 1 < f.Count; i++)
                {
                    Vector a = new Vector(f[0]), b = new Vector(f[i]), d = new Vector(f[i + 1]);
                    double v = Vector.Dot(a, Vector.Cross(b, d)) / 6;
                    volume += v;
                    c += (a + b + d) * (v / 4);
                }
            return Math.Abs(volume) < 1e-9 ? null : c * (1 / volume);
        }
    }
}

namespace Tekla.Structures.Solid
{
    using Tekla.Structures.Model;

    public partial class Face
    {
        private readonly List<Point> loop;
        public Vector Normal { get; }
        internal Face(List<Point> loop, Vector normal) { this.loop = loop; Normal = normal; }
        /// <summary>
        /// Each face here carries exactly one loop, whereas a Tekla Structures face can also hold
        /// inner loops for holes.
        /// </summary>
        public LoopEnumerator GetLoopEnumerator() => new LoopEnumerator(new List<List<Point>> { loop });
    }

    public partial class Loop
    {
        private readonly List<Point> vertices;
        internal Loop(List<Point> vertices) { this.vertices = vertices; }
        public VertexEnumerator GetVertexEnumerator() => new VertexEnumerator(vertices);
    }

    public partial class FaceEnumerator : IEnumerator
    {
        private readonly List<Tekla.Structures.Model.Solid.FaceData> faces;
        private int index = -1;
        internal FaceEnumerator(List<Tekla.Structures.Model.Solid.FaceData> faces) { this.faces = faces; }
        public Face Current => new Face(faces[index].Loop.Select(p => new Point(p)).ToList(), new Vector(faces[index].Normal));
        object IEnumerator.Current => Current;
        public bool MoveNext() => ++index < faces.Count;
        public void Reset() { index = -1; }
    }

    public partial class LoopEnumerator : IEnumerator
    {
        private readonly List<List<Point>> loops;
        private int index = -1;
        internal LoopEnumerator(List<List<Point>> loops) { this.loops = loops; }
        public Loop Current => new Loop(loops[index]);
        object IEnumerator.Current => Current;
        public bool MoveNext() => ++index < loops.Count;
        public void Reset() { index = -1; }
    }

    public partial class VertexEnumerator : IEnumerator
    {
        private readonly List<Point> vertices;
        private int index = -1;
        internal VertexEnumerator(List<Point> vertices) { this.vertices = vertices; }
        public Point Current => vertices[index];
        object IEnumerator.Current => Current;
        public bool MoveNext() => ++index < vertices.Count;
        public void Reset() { index = -1; }
    }
}
