// Stand-in for Tekla Structures: the poly beam and a part's centre line that NortaRel calls.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Tekla.Structures.Geometry3d;

namespace Tekla.Structures.Model
{
    public abstract partial class Part
    {
        /// <summary>The part's reference line in the current plane: a beam's end points, a poly beam's contour points.</summary>
        public ArrayList GetCenterLine(bool withCutsFittings)
        {
            if (this is PolyBeam polyBeam) return new ArrayList(polyBeam.Contour.ContourPoints.Cast<Point>().Select(p => new Point(p)).ToList());
            if (this is Beam beam) return new ArrayList { new Point(beam.StartPoint), new Point(beam.EndPoint) };
            return new ArrayList();
        }
    }

    /// <summary>A beam along its contour points: a box of its "H*W" profile along each straight piece.</summary>
    public partial class PolyBeam : Part
    {
        public Contour Contour { get; set; } = new Contour();
        public PolyBeam() { }

        internal override void TransformBy(Matrix m) { Contour = Contour.Transformed(m); }

        private IEnumerable<Beam> Pieces()
        {
            List<Point> points = Contour.ContourPoints.Cast<Point>().ToList();
            for (int i = 0; i + 1 < points.Count; i++)
                yield return new Beam(new Point(points[i]), new Point(points[i + 1])) { Profile = Profile };
        }

        internal override CoordinateSystem GlobalCoordinateSystem() => Pieces().First().GlobalCoordinateSystem();

        internal override List<List<Point>> GlobalFaces() => Pieces().SelectMany(b => b.GlobalFaces()).ToList();
    }
}
