using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Tekla.Structures.Geometry3d;

namespace pelnovel
{
    /// <summary>
    /// Geometry helpers. The "2D" members work on X and Y only (the current plane's XY).
    /// </summary>
    public static class Geo
    {
        #region Points and vectors
        public static bool CompareTwoPoints2D(Point point1, Point point2)
        {
            return Compare.ZR(GetDistanceBeetveenTwoPoints2D(point1, point2));
        }

        public static bool CompareTwoPoints3D(Point point1, Point point2)
        {
            return Compare.ZR(GetDistanceBeetveenTwoPoints3D(point1, point2));
        }

        public static double GetDistanceBeetveenTwoPoints2D(Point point1, Point point2)
        {
            return Math.Sqrt((point2.X - point1.X) * (point2.X - point1.X) + (point2.Y - point1.Y) * (point2.Y - point1.Y));
        }

        public static double GetDistanceBeetveenTwoPoints3D(Point point1, Point point2)
        {
            return Distance.PointToPoint(point1, point2);
        }

        /// <summary>The vector from startPoint to endPoint.</summary>
        public static Vector GetVectorLineSegment(Point startPoint, Point endPoint)
        {
            return new Vector(endPoint.X - startPoint.X, endPoint.Y - startPoint.Y, endPoint.Z - startPoint.Z);
        }

        public static double GetVectorLength2D(Point vector)
        {
            return GetVectorLength2D(vector.X, vector.Y);
        }

        public static double GetVectorLength2D(double x, double y)
        {
            return Math.Sqrt(x * x + y * y);
        }

        /// <summary>The point with the smaller of each coordinate.</summary>
        public static Point GetSmallest(Point point1, Point point2)
        {
            return new Point(Math.Min(point1.X, point2.X), Math.Min(point1.Y, point2.Y), Math.Min(point1.Z, point2.Z));
        }

        /// <summary>The point with the bigger of each coordinate.</summary>
        public static Point GetBiggest(Point point1, Point point2)
        {
            return new Point(Math.Max(point1.X, point2.X), Math.Max(point1.Y, point2.Y), Math.Max(point1.Z, point2.Z));
        }

        public static Point GetCenterPoint3D(Point point1, Point point2)
        {
            return PointAt(point1, point2, 0.5);
        }

        /// <summary>The point at the distance from startPoint towards endPoint.</summary>
        public static Point MovePointOnLine(Point startPoint, Point endPoint, double distance)
        {
            Vector direction = GetVectorLineSegment(startPoint, endPoint);
            direction.Normalize(distance);
            return startPoint + direction;
        }

        /// <summary>The angle at vertex between the directions to point1 and point2, in radians.</summary>
        public static double GetAngle3D(Point vertex, Point point1, Point point2)
        {
            return GetVectorLineSegment(vertex, point1).GetAngleBetween(GetVectorLineSegment(vertex, point2));
        }

        /// <summary>The angle between the vectors start1->end1 and start2->end2, in radians.</summary>
        public static double VectorAngle(Point start1, Point end1, Point start2, Point end2)
        {
            return GetVectorLineSegment(start1, end1).GetAngleBetween(GetVectorLineSegment(start2, end2));
        }

        /// <summary>The part of vector that is normal to baseVector (in the plane of both), unit length.</summary>
        public static Vector GetNormalVectorInPlane(Vector baseVector, Vector vector)
        {
            Vector b = baseVector.GetNormal();
            Vector normal = vector - b * Vector.Dot(vector, b);
            normal.Normalize();
            return normal;
        }

        /// <summary>The point of point turned about origin by the angle (radians, counter-clockwise in XY).</summary>
        public static Point GetPointByAngleDistance2D(Point origin, Point point, double angle)
        {
            return GetPointByAngleDistance2D(origin, point, angle, GetDistanceBeetveenTwoPoints2D(origin, point));
        }

        /// <summary>The point at the distance from origin in the direction origin->point turned by the angle (radians, counter-clockwise in XY).</summary>
        public static Point GetPointByAngleDistance2D(Point origin, Point point, double angle, double distance)
        {
            double direction = Math.Atan2(point.Y - origin.Y, point.X - origin.X) + angle;
            return new Point(origin.X + Math.Cos(direction) * distance, origin.Y + Math.Sin(direction) * distance, origin.Z);
        }
        #endregion

        #region Line segments
        public static bool CompareTwoLinesSegment2D(LineSegment lineSegment1, LineSegment lineSegment2)
        {
            return (CompareTwoPoints2D(lineSegment1.Point1, lineSegment2.Point1) && CompareTwoPoints2D(lineSegment1.Point2, lineSegment2.Point2)) ||
                   (CompareTwoPoints2D(lineSegment1.Point1, lineSegment2.Point2) && CompareTwoPoints2D(lineSegment1.Point2, lineSegment2.Point1));
        }

        /// <summary>
        /// The point on the segment (or on its line when onSegment is false) closest to the point.
        /// </summary>
        public static Point GetClosestPointBetweenPointAndLineSegment3D(Point point, Point segmentPoint1, Point segmentPoint2, bool onSegment)
        {
            Vector d = GetVectorLineSegment(segmentPoint1, segmentPoint2);
            double l2 = Vector.Dot(d, d);
            double t = l2 == 0 ? 0 : Vector.Dot(GetVectorLineSegment(segmentPoint1, point), d) / l2;
            if (onSegment) t = Math.Max(0, Math.Min(1, t));
            return PointAt(segmentPoint1, segmentPoint2, t);
        }

        public static Point GetClosestPointBetweenPointAndLineSegment3D(Point point, LineSegment lineSegment, bool onSegment)
        {
            return GetClosestPointBetweenPointAndLineSegment3D(point, lineSegment.Point1, lineSegment.Point2, onSegment);
        }

        /// <summary>
        /// The closest points of two segments (or of their lines when onSegments is false): [0] on the first, [1] on the second.
        /// </summary>
        public static Point[] GetClosestPointsBetweenTwoLineSegments3D(Point start1, Point end1, Point start2, Point end2, bool onSegments)
        {
            Vector d1 = GetVectorLineSegment(start1, end1), d2 = GetVectorLineSegment(start2, end2), r = GetVectorLineSegment(start2, start1);
            double a = Vector.Dot(d1, d1), e = Vector.Dot(d2, d2), f = Vector.Dot(d2, r), c = Vector.Dot(d1, r), b = Vector.Dot(d1, d2);
            double denominator = a * e - b * b;
            double s = 0, t;
            if (a > 1e-12 && denominator > 1e-12 * a * e)
                s = (b * f - c * e) / denominator;
            if (onSegments) s = Math.Max(0, Math.Min(1, s));
            t = e > 1e-12 ? (b * s + f) / e : 0;
            if (onSegments && (t < 0 || t > 1))
            {
                t = Math.Max(0, Math.Min(1, t));
                s = a > 1e-12 ? Math.Max(0, Math.Min(1, (b * t - c) / a)) : 0;
            }
            return new[] { PointAt(start1, end1, s), PointAt(start2, end2, t) };
        }

        public static double GetDistanceBetweenTwoLineSegments3D(Point start1, Point end1, Point start2, Point end2, bool onSegments)
        {
            Point[] points = GetClosestPointsBetweenTwoLineSegments3D(start1, end1, start2, end2, onSegments);
            return GetDistanceBeetveenTwoPoints3D(points[0], points[1]);
        }
        #endregion

        #region Polygons
        /// <summary>
        /// Coordinate system in the plane of the points: origin at the first point, X axis towards the next
        /// distinct point, Y axis in the plane such that the points run counter-clockwise about Z.
        /// </summary>
        public static CoordinateSystem GetCoordinateSystemFromPolygon(List<Point> polygon)
        {
            Point origin = new Point(polygon[0]);
            Vector axisX = new Vector(1, 0, 0);
            foreach (Point p in polygon)
            {
                if (CompareTwoPoints3D(origin, p)) continue;
                axisX = GetVectorLineSegment(origin, p);
                break;
            }

            // Newell's normal: the polygon's plane and its turning sense
            Vector normal = new Vector();
            for (int i = 0; i < polygon.Count; i++)
            {
                Point a = polygon[i], b = polygon[(i + 1) % polygon.Count];
                normal.X += (a.Y - b.Y) * (a.Z + b.Z);
                normal.Y += (a.Z - b.Z) * (a.X + b.X);
                normal.Z += (a.X - b.X) * (a.Y + b.Y);
            }
            if (normal.GetLength() < 1e-9 * Math.Max(1, axisX.GetLength() * axisX.GetLength()))
            {
                // points on one line: any plane through it
                normal = axisX.Cross(new Vector(0, 0, 1));
                if (normal.GetLength() < 1e-9 * axisX.GetLength()) normal = axisX.Cross(new Vector(0, 1, 0));
                normal = normal.Cross(axisX);
            }
            Vector axisY = normal.Cross(axisX);
            axisX.Normalize();
            axisY.Normalize();
            return new CoordinateSystem(origin, axisX, axisY);
        }

        public static List<Point> ConvertPolygon(Polygon polygon)
        {
            return polygon.Points.Cast<Point>().ToList();
        }

        public static List<Point> ConvertPolygon(PolyLine polyLine)
        {
            return polyLine.Points.Cast<Point>().ToList();
        }

        public static List<Point> ConvertPolygon(Tekla.Structures.Model.RebarGeometry rebarGeometry)
        {
            return ConvertPolygon(rebarGeometry.Shape);
        }

        /// <summary>
        /// Replaces the points by their convex hull in XY (no points on the hull's straight edges),
        /// counter-clockwise or clockwise, starting from the point with the smallest X (then Y).
        /// </summary>
        public static void ConvexHull(ref List<Point> points, bool counterClockwise)
        {
            List<Point> sorted = points.OrderBy(p => p.X).ThenBy(p => p.Y).ToList();
            if (sorted.Count < 3) return;
            List<Point> hull = new List<Point>();
            for (int pass = 0; pass < 2; pass++)
            {
                int start = hull.Count;
                foreach (Point p in sorted)
                {
                    while (hull.Count >= start + 2 && !Compare.GT(Cross2D(hull[hull.Count - 2], hull[hull.Count - 1], p), 0))
                        hull.RemoveAt(hull.Count - 1);
                    hull.Add(p);
                }
                hull.RemoveAt(hull.Count - 1);
                sorted.Reverse();
            }
            if (!counterClockwise)
            {
                hull.Reverse();
                hull.Insert(0, hull[hull.Count - 1]);
                hull.RemoveAt(hull.Count - 1);
            }
            points = hull;
        }

        /// <summary>
        /// The polyline with each inner corner replaced by an arc of the bending radius (the bar's axis:
        /// radius + diameter / 2), from tangent point to tangent point, one point per degree at most.
        /// </summary>
        public static List<Point> RoundPath2D(List<Point> points, ArrayList bendingRadiuses, double diameter)
        {
            List<Point> result = new List<Point> { new Point(points[0]) };
            for (int i = 1; i < points.Count - 1; i++)
            {
                Point corner = points[i];
                Vector toPrevious = GetVectorLineSegment(corner, points[i - 1]).GetNormal();
                Vector toNext = GetVectorLineSegment(corner, points[i + 1]).GetNormal();
                double angle = toPrevious.GetAngleBetween(toNext);
                double radius = bendingRadiuses == null || bendingRadiuses.Count == 0 ? 0 :
                    Convert.ToDouble(bendingRadiuses[Math.Min(i - 1, bendingRadiuses.Count - 1)]) + diameter / 2;
                if (Compare.ZR(radius) || Compare.ZR(Math.PI - angle) || Compare.ZR(angle))
                {
                    result.Add(new Point(corner));
                    continue;
                }

                double tangent = radius / Math.Tan(angle / 2);
                Point start = corner + toPrevious * tangent;
                Vector bisector = (toPrevious + toNext).GetNormal();
                Point center = corner + bisector * (radius / Math.Sin(angle / 2));
                Vector from = GetVectorLineSegment(center, start);
                Vector axis = (toPrevious * -1).Cross(from);
                double sweep = Math.PI - angle;
                int steps = Math.Max(1, (int)Math.Ceiling(sweep * Constants.RAD_TO_DEG));
                for (int k = 0; k <= steps; k++)
                {
                    Matrix rotation = MatrixFactory.Rotate(sweep * k / steps, axis);
                    result.Add(center + rotation.Transform(from));
                }
            }
            result.Add(new Point(points[points.Count - 1]));
            return result;
        }

        public static bool IsPointInsidePolygon2D(Polygon polygon, Point point, bool includeBorder = false)
        {
            return IsPointInsidePolygon2D(polygon.Points.Cast<Point>().ToList(), point, includeBorder);
        }

        /// <summary>
        /// Is the point inside the closed polygon (XY)? A point on the border counts as inside when includeBorder is set.
        /// </summary>
        public static bool IsPointInsidePolygon2D(List<Point> polygon, Point point, bool includeBorder = false)
        {
            if (IsPointOnPolygonBorder2D(polygon, point)) return includeBorder;

            bool inside = false;
            for (int i = 0, j = polygon.Count - 1; i < polygon.Count; j = i++)
            {
                Point a = polygon[i], b = polygon[j];
                if ((a.Y > point.Y) != (b.Y > point.Y) &&
                    point.X < (b.X - a.X) * (point.Y - a.Y) / (b.Y - a.Y) + a.X)
                    inside = !inside;
            }
            return inside;
        }

        /// <summary>
        /// Cuts the segment by the closed polygon (XY) and gives the pieces inside (returnInside) or outside it,
        /// joined where they follow each other. A piece running along the border is given only with includeBorder.
        /// The pieces keep the segment's own Z.
        /// </summary>
        public static List<LineSegment> CutLineByPolygon2D(LineSegment lineSegment, List<Point> polygon, bool returnInside, bool includeBorder)
        {
            Point s1 = lineSegment.Point1, s2 = lineSegment.Point2;
            List<double> cuts = new List<double> { 0, 1 };
            for (int i = 0; i < polygon.Count; i++)
            {
                Point a = polygon[i], b = polygon[(i + 1) % polygon.Count];
                foreach (Point p in new[] { a, b })
                {
                    double t = GetParameterOnSegment2D(p, s1, s2);
                    if (t > 0 && t < 1 && Compare.ZR(GetDistancePointToSegment2D(p, s1, s2))) cuts.Add(t);
                }
                double dx = s2.X - s1.X, dy = s2.Y - s1.Y, ex = b.X - a.X, ey = b.Y - a.Y;
                double den = dx * ey - dy * ex;
                if (Math.Abs(den) < 1e-12) continue;
                double ts = ((a.X - s1.X) * ey - (a.Y - s1.Y) * ex) / den;
                double te = ((a.X - s1.X) * dy - (a.Y - s1.Y) * dx) / den;
                if (ts > 0 && ts < 1 && te >= 0 && te <= 1) cuts.Add(ts);
            }
            cuts.Sort();

            List<LineSegment> result = new List<LineSegment>();
            Point pieceStart = null, pieceEnd = null;
            for (int i = 0; i + 1 < cuts.Count; i++)
            {
                Point p1 = PointAt(s1, s2, cuts[i]), p2 = PointAt(s1, s2, cuts[i + 1]);
                if (CompareTwoPoints3D(p1, p2)) continue;
                Point middle = PointAt(s1, s2, (cuts[i] + cuts[i + 1]) / 2);

                bool take = IsPointOnPolygonBorder2D(polygon, middle) ? includeBorder : IsPointInsidePolygon2D(polygon, middle) == returnInside;

                if (take && pieceEnd != null && CompareTwoPoints3D(pieceEnd, p1))
                    pieceEnd = p2;
                else if (take)
                {
                    if (pieceStart != null) result.Add(new LineSegment(pieceStart, pieceEnd));
                    pieceStart = p1;
                    pieceEnd = p2;
                }
            }
            if (pieceStart != null) result.Add(new LineSegment(pieceStart, pieceEnd));
            return result;
        }
        #endregion

        #region Private
        private static Point PointAt(Point p1, Point p2, double t)
        {
            return new Point(p1.X + (p2.X - p1.X) * t, p1.Y + (p2.Y - p1.Y) * t, p1.Z + (p2.Z - p1.Z) * t);
        }

        private static double Cross2D(Point origin, Point a, Point b)
        {
            return (a.X - origin.X) * (b.Y - origin.Y) - (a.Y - origin.Y) * (b.X - origin.X);
        }

        private static bool IsPointOnPolygonBorder2D(List<Point> polygon, Point point)
        {
            for (int i = 0; i < polygon.Count; i++)
                if (Compare.ZR(GetDistancePointToSegment2D(point, polygon[i], polygon[(i + 1) % polygon.Count]))) return true;
            return false;
        }

        private static double GetParameterOnSegment2D(Point point, Point a, Point b)
        {
            double dx = b.X - a.X, dy = b.Y - a.Y, l2 = dx * dx + dy * dy;
            return l2 == 0 ? 0 : ((point.X - a.X) * dx + (point.Y - a.Y) * dy) / l2;
        }

        private static double GetDistancePointToSegment2D(Point point, Point a, Point b)
        {
            double t = Math.Max(0, Math.Min(1, GetParameterOnSegment2D(point, a, b)));
            return GetDistanceBeetveenTwoPoints2D(point, new Point(a.X + (b.X - a.X) * t, a.Y + (b.Y - a.Y) * t));
        }
        #endregion
    }
}
