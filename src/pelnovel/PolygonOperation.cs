using System;
using System.Collections.Generic;
using System.Linq;
using Tekla.Structures.Geometry3d;

namespace pelnovel
{
    public class PolygonOperation
    {
        /// <summary>Where the second polygon lies against the first.</summary>
        public enum ComparePolygonTypeEnum
        {
            /// <summary>No common area (touching at the border at most).</summary>
            POL_OUTSIDE,
            /// <summary>The second polygon lies within the first.</summary>
            POL_INSIDE,
            /// <summary>They share area otherwise: the borders cross, or the first lies within the second.</summary>
            POL_OVERLAP
        }

        /// <summary>
        /// Compares two closed polygons lying in one plane (any plane: the work is done in the plane of the first).
        /// </summary>
        public ComparePolygonTypeEnum CsCmpTwoPolygons(List<Point> polygon1, List<Point> polygon2)
        {
            Matrix toLocal = MatrixFactory.ToCoordinateSystem(Geo.GetCoordinateSystemFromPolygon(polygon1));
            List<Point> a = polygon1.Select(p => toLocal.Transform(p)).ToList();
            List<Point> b = polygon2.Select(p => toLocal.Transform(p)).ToList();

            List<Point> intersection = new List<Point>();
            for (int i = 0; i < a.Count; i++)
                for (int j = 0; j < b.Count; j++)
                    if (Intersect.IntersectLineSegmentToLineSegment2D(new LineSegment(a[i], a[(i + 1) % a.Count]), new LineSegment(b[j], b[(j + 1) % b.Count]), ref intersection, false)
                        && intersection.Count == 1)
                        return ComparePolygonTypeEnum.POL_OVERLAP;

            bool bInside = false, bOutside = false;
            foreach (Point p in TestPoints(b))
            {
                if (!Geo.IsPointInsidePolygon2D(a, p, true)) bOutside = true;
                else if (Geo.IsPointInsidePolygon2D(a, p)) bInside = true;
            }
            if (!bOutside) return ComparePolygonTypeEnum.POL_INSIDE;
            if (bInside) return ComparePolygonTypeEnum.POL_OVERLAP;

            foreach (Point p in TestPoints(a))
                if (Geo.IsPointInsidePolygon2D(b, p)) return ComparePolygonTypeEnum.POL_OVERLAP;
            return ComparePolygonTypeEnum.POL_OUTSIDE;
        }

        /// <summary>
        /// Removes from the closed polygon the points that repeat the one before and the points lying on the straight line between their neighbours.
        /// </summary>
        public static void RemoveUnnecessaryPolygonPoints(Polygon polygon)
        {
            bool removed = true;
            while (removed && polygon.Points.Count > 2)
            {
                removed = false;
                for (int i = 0; i < polygon.Points.Count && polygon.Points.Count > 2; i++)
                {
                    Point previous = (Point)polygon.Points[(i + polygon.Points.Count - 1) % polygon.Points.Count];
                    Point point = (Point)polygon.Points[i];
                    Point next = (Point)polygon.Points[(i + 1) % polygon.Points.Count];
                    if (Geo.CompareTwoPoints3D(previous, point) || Compare.ZR(Distance.PointToLineSegment(point, new LineSegment(previous, next))))
                    {
                        polygon.Points.RemoveAt(i);
                        removed = true;
                        i--;
                    }
                }
            }
        }

        /// <summary>True when the points run clockwise in XY.</summary>
        public static bool GetPolygonOrientation(List<Point> points)
        {
            double area = 0;
            for (int i = 0; i < points.Count; i++)
            {
                Point a = points[i], b = points[(i + 1) % points.Count];
                area += a.X * b.Y - b.X * a.Y;
            }
            return area < 0;
        }

        /// <summary>The vertices and the middles of the edges.</summary>
        private static IEnumerable<Point> TestPoints(List<Point> polygon)
        {
            for (int i = 0; i < polygon.Count; i++)
            {
                yield return polygon[i];
                yield return Geo.GetCenterPoint3D(polygon[i], polygon[(i + 1) % polygon.Count]);
            }
        }
    }
}
