/*
 * Geometry helpers for Tekla model parts, built around one pipeline: GetTopFace intersects a
 * part's solid with a plane at its maximum local Y to get a polygon, and GetClampContour cuts that
 * polygon with two lines parallel to Z (through CutPlane and GetExtremePoints) and walks a
 * twelve-point outline from the two resulting spans. The cutting steps run between SetPlane Begin
 * and End calls, using a coordinate system taken from the polygon or the part. GetCOG depends on
 * whichever work plane is current in the model when it is called. The remaining methods are plain
 * point and range arithmetic.
 */
using System;
using System.Collections.Generic;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;
using pelnovel;
using Tekla.Structures.Solid;



namespace NortaRel
{
    public static class Tools
    {
        #region CONST
        /// <summary>
        /// Half-length of the Z-parallel construction lines in CutPlane, so a polygon must lie
        /// within plus or minus this value in Z to be crossed fully.
        /// </summary>
        public const double BigDistance = 500000;
        #endregion


        #region GEOMETRY
        /// <summary>
        /// get the center of gravity of the given part.
        /// </summary>
        /// <param name="selectedPart"></param>
        /// <returns></returns>
        public static Point GetCOG(Part selectedPart)
        {
            double cogX = 0;
            double cogY = 0;
            double cogZ = 0;
            // Three report properties, named through StringResolver, fill X, Y and Z; the
            // resulting point is then converted from global to the current work plane's local
            // coordinates.
            selectedPart.GetReportProperty(StringResolver.LookupString(96975), ref cogX);
            selectedPart.GetReportProperty(StringResolver.LookupString(96961), ref cogY);
            selectedPart.GetReportProperty(StringResolver.LookupString(96987), ref cogZ);
            Point cog = new Point(cogX, cogY, cogZ);
            GetGCS2LCS(cog, out Point cogInPartCoS);
            return cogInPartCoS;
        }
        /// <summary>
        /// get the middle point between two points.
        /// </summary>
        /// <param name="point1"></param>
        /// <param name="point2"></param>
        /// <returns></returns>
        public static Point GetMiddlePoint(Point point1, Point point2)
        {
            // Sums both points, then halves each coordinate, e.g. (0,0,0) and (10,4,2) give
            // (5,2,1).
            Point middle = point1 + point2;
            middle.X /= 2;
            middle.Y /= 2;
            middle.Z /= 2;

            return middle;
        }
        /// <summary>
        /// get the middle point of List of points.
        /// </summary>
        /// <param name="polygon"></param>
        /// <returns></returns>
        public static Point GetMiddlePoint(List<Point> polygon)
        {
            // Averages the coordinates; an empty list divides 0 by 0 and gives NaN in every
            // coordinate.
            int count = 0;
            Point Sum = new Point();
            foreach (var item in polygon)
            {
                Sum += item;
                count++;
            }
            Sum.X /= count;
            Sum.Y /= count;
            Sum.Z /= count;

            return Sum;
        }

        /// <summary>
        /// Return the bounding box of the point list.
        /// </summary>
        /// <param name="selectedPoints"></param>
        /// <param name="minimum"></param>
        /// <param name="maximum"></param>
        public static void GetMinMax(List<Point> selectedPoints, out Point minimum, out Point maximum)
        {


            // Maxima start at double.MinValue and minima at double.MaxValue, so any first point
            // replaces them all; an empty list returns minimum (MaxValue, MaxValue, MaxValue) and
            // maximum (MinValue, MinValue, MinValue).
            double maxX = double.MinValue,
                 maxY = double.MinValue,
                 maxZ = double.MinValue;
            double minX = double.MaxValue,
                   minY = double.MaxValue,
                   minZ = double.MaxValue;

            foreach (var item in selectedPoints)
            {
                if (Compare.GT(item.X, maxX))
                {
                    maxX = item.X;
                }
                if (Compare.GT(item.Y, maxY))
                {
                    maxY = item.Y;
                }
                if (Compare.GT(item.Z, maxZ))
                {
                    maxZ = item.Z;
                }
                if (Compare.LT(item.X, minX))
                {
                    minX = item.X;
                }
                if (Compare.LT(item.Y, minY))
                {
                    minY = item.Y;
                }
                if (Compare.LT(item.Z, minZ))
                {
                    minZ = item.Z;
                }
            }

            minimum = new Point(minX, minY, minZ);
            maximum = new Point(maxX, maxY, maxZ);
        }

        public static bool PartContainPoint2D(Point testPoint, Point partMin, Point partMax)
        {
            // Only X and Y are tested, so Z is ignored and the box edges count as inside.
            if (IsBetween(testPoint.X, partMin.X, partMax.X) &&
                IsBetween(testPoint.Y, partMin.Y, partMax.Y))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public static bool IsBetween(double x, double a, double b)
        {
            // Bounds may come in either order: IsBetween(5, 10, 0) passes this first branch (10 >=
            // 5 and 0 <= 5), and IsBetween(5, 0, 10) passes the second.
            if (Compare.GE(a, x) && Compare.LE(b, x))
            {
                return true;
            }
            else if (Compare.GE(b, x) && Compare.LE(a, x))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        public static List<Point> MovePolygon(List<Point> polygon, Vector moveVector)
        {
            // Builds a new list, so the input polygon is left unchanged.
            List<Point> newPolygon = new List<Point>();

            for (int i = 0; i < polygon.Count; i++)
            {
                newPolygon.Add(new Point(polygon[i] + moveVector));
            }

            return newPolygon;
        }

        public static List<LineSegment> CutLineByPolygon(LineSegment lineSegment, List<Point> polygon, bool returnInside)
        {
            SetPlane workPlane = new SetPlane(new Tekla.Structures.Model.Model());
            workPlane.Add(lineSegment);
            workPlane.Add(polygon);

            // The cut runs in 2D inside the coordinate system derived from the polygon, between
            // Begin and End; returnInside chooses whether the pieces inside or outside the polygon
            // are returned.
            workPlane.Begin(pelnovel.Geo.GetCoordinateSystemFromPolygon(polygon));
            var returnPoints = pelnovel.Geo.CutLineByPolygon2D(lineSegment, polygon, returnInside, false);
            workPlane.Add(returnPoints);

            workPlane.End();
            return returnPoints;
        }

        public static List<Point> GetClampContour(List<Point> topFace, Point positionPoint, double distantToPositionPoint, double clampLength, double clampWidth, double clampMidLength)
        {
            List<Point> clampContour = new List<Point>();

            // The cut lines lie at the height of the first top-face point, so topFace must not be
            // empty; clampLine sits at X offset +clampLength/2 and clampLine2 at -clampLength/2
            // from the shifted position.
            CutPlane(topFace, positionPoint, topFace[0].Y, distantToPositionPoint, clampLength, out LineSegment clampLine, out LineSegment clampLine2);
            // The second line's span length sets the long runs on both sides of the outline.
            double clampLength2 = clampLine2.Length();

            Vector lineVector = new Vector(clampLine.Point2 - clampLine.Point1);
            // Points from clampLine toward clampLine2; after Normalize its length is the notch
            // depth.
            Vector line2Vector = new Vector(clampLine2.Point1 - clampLine.Point1);

            clampContour.Add(clampLine.Point1);

            // lineVector and line2Vector are re-normalized in place before each step, so every
            // step uses the length set just before it and the order of these calls matters.
            lineVector.Normalize(clampWidth);
            clampContour.Add(clampContour[clampContour.Count - 1] + lineVector);

            // Notch depth, e.g. clampLength 400 and clampMidLength 200 give 100 toward the other
            // line.
            line2Vector.Normalize((clampLength - clampMidLength) / 2);
            clampContour.Add(clampContour[clampContour.Count - 1] + line2Vector);

            // Middle run along the line, e.g. clampLength2 1000 and clampWidth 50 give 900.
            lineVector.Normalize(clampLength2 - 2 * clampWidth);
            clampContour.Add(clampContour[clampContour.Count - 1] + lineVector);

            // line2Vector still has the notch depth here, so this step returns to the first line.
            clampContour.Add(clampContour[clampContour.Count - 1] - line2Vector);

            clampContour.Add(clampLine.Point2);

            // The second side starts at the far end of clampLine2 and retraces the same steps in
            // reverse, with its notch pointing back toward clampLine.
            clampContour.Add(clampLine2.Point2);

            lineVector.Normalize(clampWidth);
            clampContour.Add(clampContour[clampContour.Count - 1]
            - lineVector);

            clampContour.Add(clampContour[clampContour.Count - 1] - line2Vector);

            lineVector.Normalize(clampLength2 - 2 * clampWidth);
            clampContour.Add(clampContour[clampContour.Count - 1] - lineVector);

            clampContour.Add(clampContour[clampContour.Count - 1] + line2Vector);

            // The outline ends at the start of clampLine2; no closing point back to
            // clampLine.Point1 is added.
            clampContour.Add(clampLine2.Point1);

            return clampContour;
        }

        public static List<Point> GetTopFace(Part hollowCore)
        {
            SetPlane workPlane = new SetPlane(new Tekla.Structures.Model.Model());
            workPlane.Add(hollowCore);
            // The plane points below are given in the part's own coordinate system, which is
            // active from here until End.
            workPlane.Begin(hollowCore.GetCoordinateSystem());

            Tekla.Structures.Model.Solid solid = hollowCore.GetSolid();
            PlaneSolidIntersect psi = new PlaneSolidIntersect(new Tekla.Structures.Model.Model());

            // Three points at the solid's maximum Y, spread in X and Z, define a cutting plane
            // parallel to local XZ at the top of the solid.
            Point p1 = new Point(0, solid.MaximumPoint.Y, 0);
            Point p2 = new Point(100, solid.MaximumPoint.Y, 0);
            Point p3 = new Point(0, solid.MaximumPoint.Y, 100);

            var result = psi.PlaneIntersectList(hollowCore, p1, p2, p3, Tekla.Structures.Model.Solid.SolidCreationTypeEnum.NORMAL);

            workPlane.Add(result);
            workPlane.End();

            // Only the first intersection polygon is returned, and the result must hold at least
            // one.
            return result[0];
        }
        public static LineSegment GetExtremePoints(List<LineSegment> lineList)
        {
            var outputSegment = new LineSegment();
            if (lineList.Count > 0)
            {
                var pointList = new List<Point>();

                {
                    foreach (var item in lineList)
                    {
                        pointList.Add(item.Point1);
                        pointList.Add(item.Point2);
                    }
                    // Sorting all endpoints by Z makes the first the lowest and the last the
                    // highest, e.g. segments spanning Z 0 to 100 and 300 to 500 give one segment
                    // from 0 to 500 that also covers the gap.
                    pointList.Sort((a, b) => a.Z.CompareTo(b.Z));
                }


                return new LineSegment(pointList[0], pointList[pointList.Count - 1]);
            }
            else
            {
                // An empty list returns a default LineSegment.
                return outputSegment;
            }
        }

        #endregion
        #region OTHERS
        public static List<string> GetTreatmentSubTypes(SurfaceTreatment.SurfaceTypeEnum type)
        {
            // The surface type is not read; the same single-entry list is returned for every
            // value.
            List<string> surfaceSubTypes = new List<string>();

            surfaceSubTypes.Add(string.Empty);

            return surfaceSubTypes;
        }

        #endregion
        #region PRIVATE METHODS
        private static void GetGCS2LCS(Point inPoint, out Point outPoint)
        {
            // Uses the work plane current at call time, so results change with any SetPlane Begin
            // still in effect.
            TransformationPlane transformationPlane = new Model().GetWorkPlaneHandler().GetCurrentTransformationPlane();
            Matrix matrix = transformationPlane.TransformationMatrixToLocal;

            outPoint = matrix.Transform(inPoint);
        }
        private static void CutPlane(List<Point> polygon, Point positionPoint, double offsetCogHeight, double distantToPositionPoint, double clampLength, out LineSegment out1, out LineSegment out2)
        {
            // Both lines run along Z from -BigDistance to BigDistance at fixed X and Y; e.g.
            // position X 1000, distance 200 and clampLength 400 give lines at X 1000 and 600.
            Point line1Start = new Point(positionPoint.X - distantToPositionPoint + clampLength / 2, offsetCogHeight, -BigDistance);
            Point line1End = new Point(positionPoint.X - distantToPositionPoint + clampLength / 2, offsetCogHeight, BigDistance);

            Point line2Start = new Point(positionPoint.X - distantToPositionPoint - clampLength / 2, offsetCogHeight, -BigDistance);
            Point line2End = new Point(positionPoint.X - distantToPositionPoint - clampLength / 2, offsetCogHeight, BigDistance);

            LineSegment line1 = new LineSegment(line1Start, line1End);
            LineSegment line2 = new LineSegment(line2Start, line2End);


            {
                SetPlane workPlane = new SetPlane(new Model());
                workPlane.Add(line1, line2);
                workPlane.Add(polygon);

                workPlane.Begin(pelnovel.Geo.GetCoordinateSystemFromPolygon(polygon));

                // Each line keeps only its pieces inside the polygon, which GetExtremePoints then
                // merges into one span from lowest to highest Z.
                var returnedList = pelnovel.Geo.CutLineByPolygon2D(line1, polygon, true, false);
                var returnedList2 = pelnovel.Geo.CutLineByPolygon2D(line2, polygon, true, false);
                workPlane.Add(returnedList);
                workPlane.Add(returnedList2);
                workPlane.End();

                out1 = GetExtremePoints(returnedList);
                out2 = GetExtremePoints(returnedList2);
            }
        }

        #endregion
    }

}
