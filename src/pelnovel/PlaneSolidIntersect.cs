/*
 * Finds the outline where the plane through three points cuts a part's solid. PlaneIntersectList
 * reads the first loop of every face as a vertex list. If some faces lie wholly in the plane it
 * returns those; otherwise CutFace gives the segments the plane cuts from each face, and Chain
 * joins them end to end into point lists. One Tolerance serves both for distance from the plane
 * and for matching segment ends. Only a face's first loop is read, so its holes play no part.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;
using Tekla.Structures.Solid;

namespace pelnovel
{
    /// <summary>
    /// Contours where a plane cuts a part's solid, in the current work plane.
    /// </summary>
    public class PlaneSolidIntersect
    {
        /// <summary>
        /// Distance under which a point counts as on the plane and two points count as one.
        /// </summary>
        private const double Tolerance = 0.01;
        public PlaneSolidIntersect(Model model)
        {
        }

        /// <summary>
        /// The closed contours where the plane through three points cuts the part's solid.
        /// A face lying in the plane is returned whole.
        /// </summary>
        public List<List<Point>> PlaneIntersectList(Part part, Point point1, Point point2, Point point3, Tekla.Structures.Model.Solid.SolidCreationTypeEnum solidType)
        {
            // The cross product of two edges of the triangle, made unit length so that
            // SignedDistance gives true distances to compare with Tolerance.
            Vector normal = Vector.Cross(new Vector(point2 - point1), new Vector(point3 - point1));
            normal.Normalize();
            List<List<Point>> faces = new List<List<Point>>();
            FaceEnumerator faceEnumerator = part.GetSolid(solidType).GetFaceEnumerator();
            while (faceEnumerator.MoveNext())
            {
                LoopEnumerator loopEnumerator = faceEnumerator.Current.GetLoopEnumerator();
                if (!loopEnumerator.MoveNext()) continue;
                List<Point> loop = new List<Point>();
                VertexEnumerator vertexEnumerator = loopEnumerator.Current.GetVertexEnumerator();
                while (vertexEnumerator.MoveNext()) loop.Add(new Point(vertexEnumerator.Current));
                faces.Add(loop);
            }

            // A face counts as in the plane when every one of its vertices lies within Tolerance
            // of it, as when a box is cut exactly at its top face.
            List<List<Point>> inPlane = faces.Where(f => f.All(p => Math.Abs(SignedDistance(p, point1, normal)) < Tolerance)).ToList();
            if (inPlane.Count > 0) return inPlane;

            List<LineSegment> segments = new List<LineSegment>();
            foreach (List<Point> face in faces) segments.AddRange(CutFace(face, point1, normal));
            return Chain(segments);
        }

        private static double SignedDistance(Point p, Point origin, Vector normal)
        {
            return Vector.Dot(new Vector(p - origin), normal);
        }

        /// <summary>
        /// The pieces of the plane's line that lie inside one face.
        /// </summary>
        private static List<LineSegment> CutFace(List<Point> face, Point origin, Vector normal)
        {
            List<Point> crossings = new List<Point>();
            for (int i = 0; i < face.Count; i++)
            {
                Point a = face[i], b = face[(i + 1) % face.Count];
                double da = SignedDistance(a, origin, normal), db = SignedDistance(b, origin, normal);
                // A vertex on the plane is added unless both of its neighbours lie off the plane
                // on one side, where the boundary only touches it. An edge whose end b is on the
                // plane adds nothing here; that vertex is handled when it becomes a.
                if (Math.Abs(da) < Tolerance)
                {
                    Point previous = face[(i + face.Count - 1) % face.Count];
                    double dp = SignedDistance(previous, origin, normal);
                    // a vertex on the plane counts where the boundary passes through it
                    if (Math.Abs(dp) >= Tolerance && Math.Abs(db) >= Tolerance && Math.Sign(dp) != Math.Sign(db)) crossings.Add(new Point(a));
                    else if (Math.Abs(dp) < Tolerance || Math.Abs(db) < Tolerance) crossings.Add(new Point(a));
                }
                else if (Math.Abs(db) >= Tolerance && Math.Sign(da) != Math.Sign(db))
                {
                    // Linear interpolation between the two distances: da = 2 and db = -6 give 2 /
                    // 8 = 0.25, the point a quarter of the way from a to b.
                    crossings.Add(a + (b - a) * (da / (da - db)));
                }
            }
            List<LineSegment> result = new List<LineSegment>();
            if (crossings.Count < 2) return result;
            // The crossing farthest from the first gives the direction of the cut line, so that
            // all crossings can be ordered along it.
            Vector direction = new Vector(crossings.OrderByDescending(c => Distance.PointToPoint(c, crossings[0])).First() - crossings[0]);
            crossings = crossings.OrderBy(c => Vector.Dot(new Vector(c - crossings[0]), direction)).ToList();
            // Pairing crossings 0–1, 2–3 and so on gives the pieces inside the face, so a
            // non-convex face can yield several pieces; an odd last crossing is dropped.
            for (int i = 0; i + 1 < crossings.Count; i += 2)
            {
                if (Distance.PointToPoint(crossings[i], crossings[i + 1]) > Tolerance) result.Add(new LineSegment(crossings[i], crossings[i + 1]));
            }
            return result;
        }

        /// <summary>
        /// Joins segments end to end into closed contours.
        /// </summary>
        private static List<List<Point>> Chain(List<LineSegment> segments)
        {
            List<List<Point>> contours = new List<List<Point>>();
            List<LineSegment> left = new List<LineSegment>(segments);
            while (left.Count > 0)
            {
                List<Point> contour = new List<Point> { left[0].Point1 };
                Point end = left[0].Point2;
                left.RemoveAt(0);
                // The chain grows until its end returns to its first point or no segment continues
                // it.
                while (Distance.PointToPoint(end, contour[0]) > Tolerance)
                {
                    int next = left.FindIndex(s => Distance.PointToPoint(s.Point1, end) < Tolerance || Distance.PointToPoint(s.Point2, end) < Tolerance);
                    if (next < 0) break;
                    contour.Add(end);
                    // A segment may match by either end, and its other end becomes the new end.
                    end = Distance.PointToPoint(left[next].Point1, end) < Tolerance ? left[next].Point2 : left[next].Point1;
                    left.RemoveAt(next);
                }
                if (contour.Count > 2) contours.Add(contour);
            }
            return contours;
        }
    }
}
