using System;
using System.Collections.Generic;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;
using Tekla.Structures.Solid;

namespace pelnovel
{
    /// <summary>
    /// Intersections. The "2D" members work on X and Y only (the current plane's XY).
    /// </summary>
    public static class Intersect
    {
        /// <summary>
        /// The faces of the solid that the plane through the three points passes through: for each such face
        /// the points where the plane crosses the edges of its loops. Faces only touched by the plane are left out.
        /// </summary>
        public static List<List<Point>> IntersectAllFaces(Solid solid, Point point1, Point point2, Point point3)
        {
            List<List<Point>> result = new List<List<Point>>();
            Vector normal = Vector.Cross(new Vector(point2 - point1), new Vector(point3 - point1)).GetNormal();

            FaceEnumerator faceEnumerator = solid.GetFaceEnumerator();
            while (faceEnumerator.MoveNext())
            {
                Face face = faceEnumerator.Current;
                if (face == null) continue;

                List<Point> crossings = new List<Point>();
                bool above = false, below = false;
                LoopEnumerator loopEnumerator = face.GetLoopEnumerator();
                while (loopEnumerator.MoveNext())
                {
                    List<Point> loop = new List<Point>();
                    VertexEnumerator vertexEnumerator = loopEnumerator.Current.GetVertexEnumerator();
                    while (vertexEnumerator.MoveNext()) loop.Add(vertexEnumerator.Current);

                    for (int i = 0; i < loop.Count; i++)
                    {
                        Point a = loop[i], b = loop[(i + 1) % loop.Count];
                        double da = Vector.Dot(new Vector(a - point1), normal), db = Vector.Dot(new Vector(b - point1), normal);
                        above |= Compare.GT(da, 0);
                        below |= Compare.LT(da, 0);
                        if (Compare.ZR(da))
                            crossings.Add(new Point(a));
                        else if (!Compare.ZR(db) && (da > 0) != (db > 0))
                            crossings.Add(a + (b - a) * (da / (da - db)));
                    }
                }

                if (above && below) result.Add(crossings);
            }

            return result;
        }

        /// <summary>
        /// Intersection of two segments in XY. Crossing segments give one point; overlapping collinear ones
        /// give the two ends of the overlap, in the direction of the first segment. A touch at an end point
        /// counts only when includeEnds is set.
        /// </summary>
        public static bool IntersectLineSegmentToLineSegment2D(LineSegment lineSegment1, LineSegment lineSegment2, ref List<Point> intersectionPoints, bool includeEnds)
        {
            intersectionPoints = new List<Point>();
            Point p = lineSegment1.Point1, q = lineSegment2.Point1;
            double rx = lineSegment1.Point2.X - p.X, ry = lineSegment1.Point2.Y - p.Y;
            double sx = lineSegment2.Point2.X - q.X, sy = lineSegment2.Point2.Y - q.Y;
            double length1 = Math.Sqrt(rx * rx + ry * ry), length2 = Math.Sqrt(sx * sx + sy * sy);
            if (Compare.ZR(length1) || Compare.ZR(length2)) return false;

            double denominator = rx * sy - ry * sx;
            double qpx = q.X - p.X, qpy = q.Y - p.Y;
            if (Compare.ZR(denominator / length2))
            {
                // parallel: collinear when q lies on the first line
                if (Compare.NZ((qpx * ry - qpy * rx) / length1)) return false;
                double t0 = (qpx * rx + qpy * ry) / (length1 * length1);
                double t1 = t0 + (sx * rx + sy * ry) / (length1 * length1);
                double from = Math.Max(0, Math.Min(t0, t1)), to = Math.Min(1, Math.Max(t0, t1));
                double overlap = (to - from) * length1;
                if (Compare.LT(overlap, 0)) return false;
                if (Compare.ZR(overlap))
                {
                    if (!includeEnds) return false;
                    intersectionPoints.Add(At(lineSegment1, (from + to) / 2));
                    return true;
                }
                intersectionPoints.Add(At(lineSegment1, from));
                intersectionPoints.Add(At(lineSegment1, to));
                return true;
            }

            double t = (qpx * sy - qpy * sx) / denominator;
            double u = (qpx * ry - qpy * rx) / denominator;
            double tolerance1 = Compare.EPSILON / length1, tolerance2 = Compare.EPSILON / length2;
            if (t < -tolerance1 || t > 1 + tolerance1 || u < -tolerance2 || u > 1 + tolerance2) return false;
            bool atEnd = Math.Abs(t) <= tolerance1 || Math.Abs(t - 1) <= tolerance1 || Math.Abs(u) <= tolerance2 || Math.Abs(u - 1) <= tolerance2;
            if (atEnd && !includeEnds) return false;
            intersectionPoints.Add(At(lineSegment1, Math.Max(0, Math.Min(1, t))));
            return true;
        }

        /// <summary>
        /// Points where the segment point1-point2 meets the circle (XY): none, one (a touch or a single crossing) or two.
        /// </summary>
        public static void IntersectLineToCircle2D(Point point1, Point point2, Point center, double radius, ref List<Point> intersectionPoints)
        {
            intersectionPoints = new List<Point>();
            double dx = point2.X - point1.X, dy = point2.Y - point1.Y;
            double a = dx * dx + dy * dy;
            if (Compare.ZR(Math.Sqrt(a))) return;
            double fx = point1.X - center.X, fy = point1.Y - center.Y;
            double b = 2 * (fx * dx + fy * dy), c = fx * fx + fy * fy - radius * radius;

            // distance of the centre from the line against the radius
            double distance = Math.Abs(fx * dy - fy * dx) / Math.Sqrt(a);
            List<double> parameters = new List<double>();
            if (Compare.EQ(distance, radius))
                parameters.Add(-b / (2 * a));
            else if (distance < radius)
            {
                double root = Math.Sqrt(Math.Max(0, b * b - 4 * a * c));
                parameters.Add((-b - root) / (2 * a));
                parameters.Add((-b + root) / (2 * a));
            }

            double tolerance = Compare.EPSILON / Math.Sqrt(a);
            foreach (double t in parameters)
            {
                if (t < -tolerance || t > 1 + tolerance) continue;
                intersectionPoints.Add(new Point(point1.X + dx * t, point1.Y + dy * t, point1.Z + (point2.Z - point1.Z) * t));
            }
        }

        /// <summary>
        /// The point halfway between the closest points of two segments (of their lines when onSegments is false):
        /// their intersection when they meet.
        /// </summary>
        public static Point IntersectionPointBetweenTwoLinesegments3D(Point start1, Point end1, Point start2, Point end2, bool onSegments)
        {
            Point[] points = Geo.GetClosestPointsBetweenTwoLineSegments3D(start1, end1, start2, end2, onSegments);
            return Geo.GetCenterPoint3D(points[0], points[1]);
        }

        /// <summary>
        /// Where the ray from origin along direction meets the plane (planeNormal, planePoint); null when parallel,
        /// or, with onlyForward, when the plane lies behind the origin.
        /// </summary>
        public static Point RayToPlaneIntersection3D(Point origin, Vector direction, Vector planeNormal, Point planePoint, bool onlyForward)
        {
            double denominator = Vector.Dot(direction, planeNormal);
            if (Math.Abs(denominator) < 1e-12) return null;
            double t = Vector.Dot(new Vector(planePoint - origin), planeNormal) / denominator;
            if (onlyForward && t < 0) return null;
            return origin + direction * t;
        }

        private static Point At(LineSegment lineSegment, double t)
        {
            return lineSegment.Point1 + (lineSegment.Point2 - lineSegment.Point1) * t;
        }
    }
}
