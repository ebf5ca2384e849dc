/*
 * Converts Tekla reinforcement into straight line segments whose length is the length of the bar's
 * rounded path, laid out as if the bar were unfolded. RebarAuto sends each object by type. Single
 * bars and group members go through RebarGeometryToLineSegment, which measures the path rounded by
 * Geo.RoundPath2D and shifts the segment along X by what CalculateDifferenceInXCoordinates gives
 * up to a chosen leg. Group members pick that leg by how close it lies to segments already made.
 * Meshes go through RebarMesh, which splits wires into bent and two-point ones and places them
 * using the mesh spacing lists. Each SetPlane gets its points through Add before End is called,
 * and Begin comes before End.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using Tekla.Structures.Model;
using Tekla.Structures.Geometry3d;
using Point = Tekla.Structures.Geometry3d.Point;
using T3D = Tekla.Structures.Geometry3d;

namespace pelnovel
{
    /// <summary>
    /// Stateless: every method works only on its arguments and the SetPlane objects it creates, so
    /// calls can be made in any order.
    /// </summary>
    public static class Unfold
    {
        /// <summary>
        /// Throws on an empty list, because First() needs an element; objects that are not
        /// SingleRebar, RebarMesh or RebarGroup add nothing to the result.
        /// </summary>
        public static List<T3D.LineSegment> RebarAuto(List<Reinforcement> reinforcements, bool unfoldByLongest, Model model)
        {
            // A list that starts with a group is first tried as a list of groups only, so that
            // RebarGroupList can chain every bar against segments from earlier groups.
            if (reinforcements.First() is RebarGroup)
            {
                try
                {
                    List<RebarGroup> rebarGroups = new List<RebarGroup>();
                    // The typed foreach casts each element, so the first non-group element throws
                    // InvalidCastException; the empty catch then drops the partial list and falls
                    // through to the per-object loop.
                    foreach (RebarGroup rebargroup in reinforcements)
                    {
                        rebarGroups.Add(rebargroup);
                    }
                    return RebarGroupList(rebarGroups, model);
                }
                catch (InvalidCastException)
                {

                }
            }
            // Per-object path, used for mixed lists or lists that do not start with a group;
            // results are appended in input order.
            List<T3D.LineSegment> rebarList = new List<T3D.LineSegment>();
            foreach (Reinforcement reinfro in reinforcements)
            {
                if (reinfro is SingleRebar)
                {
                    rebarList.AddRange(RebarSingle((SingleRebar)reinfro, unfoldByLongest, model));
                }
                else if (reinfro is RebarMesh)
                {
                    rebarList.AddRange(RebarMesh((RebarMesh)reinfro, unfoldByLongest, model));
                }
                else if (reinfro is RebarGroup)
                {
                    // Here each group is unfolded on its own, so its bars are matched only against
                    // segments of the same group, unlike the all-groups path above.
                    rebarList.AddRange(RebarGroup((RebarGroup)reinfro, model));
                }
            }

            return rebarList;
        }

        /// <summary>
        /// Gets the rebars in the group and calls RebarGroupList() methond.
        /// </summary>
        /// <param name="rebarGroup"></param>
        /// <param name="model"></param>
        /// <returns>Returns a list of line segments for dimensions.</returns>
        public static List<LineSegment> RebarGroup(RebarGroup rebarGroup, Model model)
        {
            // Wrapping the single group lets it share the leg-matching logic of RebarGroupList.
            List<RebarGroup> rebarGroupList = new List<RebarGroup>();
            rebarGroupList.Add(rebarGroup);
            return RebarGroupList(rebarGroupList, model);
        }

        /// <summary>
        /// Creates line segments for RebarGroup. Ends of line segments are placed near each other according to goodness of fit.
        /// </summary>
        /// <param name="rebarGroupList"></param>
        /// <param name="model"></param>
        /// <returns>Returns a list of line segments</returns>
        public static List<LineSegment> RebarGroupList(List<RebarGroup> rebarGroupList, Model model)
        {
            // Shared across all groups, so the first segment ever added becomes the reference that
            // later bars are compared against, and the most recent one is the first match target.
            List<LineSegment> lineSegmentList = new List<LineSegment>();

            foreach (RebarGroup rb in rebarGroupList)
            {
                // The argument true is passed the same way in every GetRebarGeometries call of
                // this class.
                ArrayList geometryList = rb.GetRebarGeometries(true);
                for (int i = 0; i < geometryList.Count; i++)
                {
                    // With no segment yet, the else branch unfolds the first geometry of the first
                    // group by its longest leg; this runs once, when i is 0 for the first group.
                    if (lineSegmentList.Count > 0)
                    {
                        // Each consecutive point pair j, j+1 is a leg; the search keeps the end
                        // index j+1 of the best leg, which is the pointIndex form
                        // RebarGeometryToLineSegment expects.
                        ArrayList pointList = ((RebarGeometry)geometryList[i]).Shape.Points;
                        double closestLength = double.MaxValue;
                        int closestPointIndex = -1;
                        // First pass: the leg nearest to the last added segment, but only legs
                        // whose two ends are equally far from the first segment qualify. Example:
                        // legs at distances 50 and 20, only the second passing the check, give
                        // closestPointIndex 2.
                        for (int j = 0; j < pointList.Count - 1; j++)
                        {
                            double dist = Geo.GetDistanceBetweenTwoLineSegments3D((Point)pointList[j], (Point)pointList[j + 1], lineSegmentList[lineSegmentList.Count - 1].Point1, lineSegmentList[lineSegmentList.Count - 1].Point2, false);
                            if (dist < closestLength && DoPointsHaveTheSameLengthAsIntersectionPointHelper((Point)pointList[j], (Point)pointList[j + 1], lineSegmentList[0].Point1, lineSegmentList[0].Point2))
                            {
                                closestLength = dist;
                                closestPointIndex = j + 1;
                            }
                        }
                        // Second pass, when no leg passed the equal-distance check: the nearest
                        // leg to any segment made so far, with no extra condition.
                        if (closestPointIndex == -1)
                        {
                            for (int j = 0; j < pointList.Count - 1; j++)
                            {
                                foreach (LineSegment seg in lineSegmentList)
                                {
                                    double dist = Geo.GetDistanceBetweenTwoLineSegments3D((Point)pointList[j], (Point)pointList[j + 1], seg.Point1, seg.Point2, false);
                                    if (dist < closestLength)
                                    {
                                        closestLength = dist;
                                        closestPointIndex = j + 1;
                                    }
                                }
                            }
                        }
                        // Still -1 only when no distance beat double.MaxValue, for example a shape
                        // with fewer than two points; the bar then falls back to its longest leg.
                        if (closestPointIndex == -1)
                            lineSegmentList.Add(RebarGeometryToLineSegment((RebarGeometry)geometryList[i], model, true, 1));
                        else
                        {
                            // isItUnfolded false makes the helper keep closestPointIndex instead
                            // of searching for the longest leg.
                            lineSegmentList.Add(RebarGeometryToLineSegment((RebarGeometry)geometryList[i], model, false, closestPointIndex));
                        }
                    }
                    else
                        lineSegmentList.Add(RebarGeometryToLineSegment((RebarGeometry)rebarGroupList[0].GetRebarGeometries(true)[0], model, true, 1));
                }
            }
            return lineSegmentList;
        }

        /// <summary>
        /// Unfolds rebarMesh. Creates a rebar plane on the same plane its rebar geometries are and creates a rebar plane on same plane the limiting rebar is on. 
        /// </summary>
        /// <param name="rebarMesh"></param>
        /// <param name="unfoldByLongest"></param>
        /// <param name="model"></param>
        /// <returns>Returns a list of line segments. </returns>
        public static List<LineSegment> RebarMesh(RebarMesh rebarMesh, bool unfoldByLongest, Model model)
        {
            // Each entry pairs a segment with its index in the geometry list; the pairs are sorted
            // by that index at the end.
            List<object[]> lineSegmentsWithLocation = new List<object[]>();

            // Needs at least two geometries; the first two define the longitudinal plane begun
            // further down.
            RebarGeometry rebarOne = (RebarGeometry)rebarMesh.GetRebarGeometries(false)[0];
            RebarGeometry rebarTwo = (RebarGeometry)rebarMesh.GetRebarGeometries(false)[1];
            int limiterRebarIndex = 1;
            double xPosition = 0;
            double crossOffset = 0;
            double yScaleFactor = 0;
            double firstCrossXLength = 0;
            double firstCrossDistance = 0;
            double lastCrossDistance = 0;
            double longitudinalOffset = 0;
            double leftOverHangCross = rebarMesh.LeftOverhangCross;
            // Index order of this list is the one kept in longitudinalWireIndexes and
            // crossWireIndexes, so later lookups by those indexes refer to the same wires.
            ArrayList crossGeometryList = rebarMesh.GetRebarGeometries(true);
            List<int> longitudinalWireIndexes = new List<int>();
            List<int> crossWireIndexes = new List<int>();
            List<ArrayList> bendingRadiuses = new List<ArrayList>();
            List<double> diameters = new List<double>();
            // Wires with exactly two points go to crossWireIndexes, all others to
            // longitudinalWireIndexes; bending radii and diameters are stored per geometry index.
            List<Point[]> crossGeometries = GetRebarMeshOriginalClosedPolygonsHelper(crossGeometryList, ref longitudinalWireIndexes, ref crossWireIndexes, ref bendingRadiuses, ref diameters);
            // Fewer than two bent wires gives an empty result; code below also reads
            // crossWireIndexes[0], so at least one two-point wire is assumed.
            if (longitudinalWireIndexes.Count < 2)
                return new List<LineSegment>();

            // Geometry 0 is the one whose rounded path sets the length of every longitudinal
            // segment and the reference for cross wire positions.
            RebarGeometry firstLongitudinalWire = (RebarGeometry)crossGeometryList[0];
            SetPlane setPlaneCross = new SetPlane(model);
            List<Point> firstLongitudinalWirePoints = new List<Point>();
            for (int i = 0; i < firstLongitudinalWire.Shape.Points.Count; i++)
            {
                firstLongitudinalWirePoints.Add((Point)firstLongitudinalWire.Shape.Points[i]);
            }
            // Same sequence as in RebarGeometryToLineSegment: the raw points are added and Begin
            // runs with a coordinate system from them, then they are swapped for the rounded path
            // before End.
            setPlaneCross.Add(firstLongitudinalWirePoints);
            setPlaneCross.Begin(Geo.GetCoordinateSystemFromPolygon(firstLongitudinalWirePoints));
            List<Point> roundedPointsOfFirstHooking = Geo.RoundPath2D(firstLongitudinalWirePoints, firstLongitudinalWire.BendingRadiuses, firstLongitudinalWire.Diameter);
            setPlaneCross.RemoveAllPoints();
            setPlaneCross.Add(roundedPointsOfFirstHooking);
            setPlaneCross.End();

            // All longitudinal segments get this same length, taken from wire 0 only.
            double longitudinalLength = GetTotalLengthBetweenPolylinePoints(roundedPointsOfFirstHooking);

            // Sum of the two wire radii, the centre distance of touching wires. Example: diameters
            // 8 and 10 give 4 + 5 = 9; it is also the least path distance accepted below.
            double halfDiameterSum = (diameters[crossWireIndexes[0]] / 2) + (diameters[longitudinalWireIndexes[0]] / 2);


            // Both ends of the cross wire list are measured against the rounded path: the returned
            // value is path length to the nearest qualifying crossing, and the out value is twice
            // the offset found there.
            firstCrossXLength = GetXLengthUsingClosedPolylineHelper(roundedPointsOfFirstHooking.ToArray(), crossGeometries[crossWireIndexes[0]][0], crossGeometries[crossWireIndexes[0]][1], out firstCrossDistance, halfDiameterSum);
            double lastCrossXLength = GetXLengthUsingClosedPolylineHelper(roundedPointsOfFirstHooking.ToArray(), crossGeometries[crossWireIndexes[crossWireIndexes.Count - 1]][0], crossGeometries[crossWireIndexes[crossWireIndexes.Count - 1]][1], out lastCrossDistance, halfDiameterSum);

            // The smaller of the two path lengths becomes the X start added to every cross wire.
            xPosition = Math.Min(firstCrossXLength, lastCrossXLength);
            // Each offset is first raised to at least halfDiameterSum, then the smaller one is
            // kept. Example: offsets 18 and 6 with 9 give max 18 and 9, so 9.
            yScaleFactor = ReturnSmallerByAbsoluteValue(Math.Max(firstCrossDistance, halfDiameterSum), Math.Max(lastCrossDistance, halfDiameterSum));

            // Cross bars above the longitudinal wires put their segments on the negative side of
            // the Z axis.
            if (rebarMesh.CrossBarLocation == Tekla.Structures.Model.RebarMesh.RebarMeshCrossBarLocationEnum.LOCATION_ABOVE)
                yScaleFactor *= -1;

            SetPlane setPlaneLongitudinal = new SetPlane(model);


            SetPlane setPlaneUnfold = new SetPlane(model);
            // The plane is begun from the first leg of geometry 0 and the first point of geometry
            // 1; every longitudinal and cross segment is added to it before End.
            setPlaneLongitudinal.Add(rebarTwo.Shape.Points);
            setPlaneLongitudinal.Begin((Point)rebarOne.Shape.Points[0], (Point)rebarOne.Shape.Points[1], (Point)rebarTwo.Shape.Points[0]);
            crossGeometryList = rebarMesh.GetRebarGeometries(true);
            Point unfoldPointOne = (Point)((RebarGeometry)crossGeometryList[0]).Shape.Points[0];
            Point unfoldPointTwo = (Point)((RebarGeometry)crossGeometryList[0]).Shape.Points[1];
            // With index 1 this returns 0, so without unfoldByLongest segments start at the first
            // point of each wire.
            longitudinalOffset = CalculateDifferenceInXCoordinates((RebarGeometry)crossGeometryList[0], 1);
            // The longest leg of geometry 0 becomes the limiter, and the offset becomes the value
            // CalculateDifferenceInXCoordinates gives up to that leg; geometry 1 supplies the
            // third point for the unfold plane.
            if (unfoldByLongest)
            {
                limiterRebarIndex = GetGreatestLengthBetweenTwoPolylinePoints(((RebarGeometry)crossGeometryList[0]).Shape);
                unfoldPointOne = (Point)((RebarGeometry)crossGeometryList[0]).Shape.Points[limiterRebarIndex - 1];
                unfoldPointTwo = (Point)((RebarGeometry)crossGeometryList[0]).Shape.Points[limiterRebarIndex];
                longitudinalOffset = CalculateDifferenceInXCoordinates((RebarGeometry)crossGeometryList[0], limiterRebarIndex);
                setPlaneUnfold.Begin(unfoldPointOne, unfoldPointTwo, (Point)((RebarGeometry)crossGeometryList[1]).Shape.Points[limiterRebarIndex - 1]);
                // Fetching the geometries again after Begin means the points read below are taken
                // with this plane begun.
                crossGeometryList = rebarMesh.GetRebarGeometries(true);
            }
            // Cleared so the loop below can take the reference line from the first longitudinal
            // segment.
            unfoldPointOne = null;
            unfoldPointTwo = null;

            // Every bent wire starts at its limiter point, is moved back along X by the offset,
            // and runs the rounded length of wire 0 along X.
            foreach (int i in longitudinalWireIndexes)
            {
                LineSegment tempLineSegment = new LineSegment();
                tempLineSegment.Point1 = (Point)((RebarGeometry)crossGeometryList[i]).Shape.Points[limiterRebarIndex - 1];
                tempLineSegment.Point1.X -= longitudinalOffset;
                tempLineSegment.Point2 = new Point(tempLineSegment.Point1.X + longitudinalLength, tempLineSegment.Point1.Y, tempLineSegment.Point1.Z);

                // The first longitudinal segment is the reference line that each cross wire is
                // intersected with below.
                if (unfoldPointOne == null)
                {
                    unfoldPointOne = tempLineSegment.Point1;
                    unfoldPointTwo = tempLineSegment.Point2;
                }
                // Without unfoldByLongest the segments are flattened to Z = 0; with it they go to
                // the unfold plane as well.
                if (unfoldByLongest)
                {
                    setPlaneUnfold.Add(new Point[] { tempLineSegment.Point1, tempLineSegment.Point2 });
                }
                else
                {
                    tempLineSegment.Point1.Z = 0;
                    tempLineSegment.Point2.Z = 0;
                }
                setPlaneLongitudinal.Add(new Point[] { tempLineSegment.Point1, tempLineSegment.Point2 });
                lineSegmentsWithLocation.Add(new object[] { tempLineSegment, i });
            }

            int numberOfSmallestDistanceIteration = 0;
            // Defaults to stepping cross wires by CrossDistances; the checks below may switch to
            // LongitudinalDistances.
            int indexOfSameMeasureList = rebarMesh.CrossDistances.Count - 1;
            ArrayList originalMeasurementsList = rebarMesh.CrossDistances;
            List<double> measurementsList = new List<double>();

            // Starts true when the two spacing lists differ in length; equal lengths leave the
            // decision to the measured spacing check.
            bool isSmallestDistance = indexOfSameMeasureList != rebarMesh.LongitudinalDistances.Count - 1;
            // Measures the spacing of consecutive longitudinal start points; a spacing that
            // differs from the same-position CrossDistances entry sets the flag.
            if (lineSegmentsWithLocation.Count > 1)
            {
                for (int i = 0; i < lineSegmentsWithLocation.Count - 1; i++)
                {
                    Point pointOne = ((LineSegment)lineSegmentsWithLocation[i][0]).Point1;
                    Point pointTwo = ((LineSegment)lineSegmentsWithLocation[i + 1][0]).Point1;
                    measurementsList.Add(Geo.GetDistanceBeetveenTwoPoints3D(pointOne, pointTwo));
                }
                // Example: longitudinal wires measured 150 apart with CrossDistances [150, 150]
                // leave the flag false, so LongitudinalDistances is used to step the cross wires.
                for (int i = 0; i < measurementsList.Count && !isSmallestDistance && i < indexOfSameMeasureList; i++)
                {
                    if (!Compare.EQ(measurementsList[i], (double)rebarMesh.CrossDistances[i]))
                        isSmallestDistance = true;
                }
            }
            // With lists of different lengths the check above is replaced: the flag is true only
            // when LongitudinalDistances has one entry fewer than there are longitudinal segments.
            if (indexOfSameMeasureList != rebarMesh.LongitudinalDistances.Count - 1)
            {
                isSmallestDistance = rebarMesh.LongitudinalDistances.Count + 1==lineSegmentsWithLocation.Count;
            }
            // A false flag means CrossDistances matched the longitudinal wires, so the other list
            // supplies the cross wire steps.
            if (!isSmallestDistance)
            {
                indexOfSameMeasureList = rebarMesh.LongitudinalDistances.Count - 1;
                originalMeasurementsList = rebarMesh.LongitudinalDistances;
            }
            // Each two-point wire is placed along X by where it meets the reference line, shifted
            // by the running offset and xPosition.
            foreach (int i in crossWireIndexes)
            {
                Point pointRebarOne = (Point)((RebarGeometry)crossGeometryList[i]).Shape.Points[0];
                Point pointRebarTwo = (Point)((RebarGeometry)crossGeometryList[i]).Shape.Points[1];
                // The crossing with the reference line is projected back onto the cross wire's own
                // line, and its X distance from the reference start is removed from both ends.
                Point closestPoint = Intersect.IntersectionPointBetweenTwoLinesegments3D(pointRebarOne, pointRebarTwo, unfoldPointOne, unfoldPointTwo, true);
                Point closestPointOnClosedPath = GetClosestPointOnLine(pointRebarOne, pointRebarTwo, closestPoint);
                double xDiffLimiting = closestPointOnClosedPath.X - unfoldPointOne.X;

                LineSegment tempLineSegment = new LineSegment();
                // Example: wire X values 120 and 120, xDiffLimiting 20, crossOffset 100 and
                // xPosition 30 give X = 230 for both ends.
                tempLineSegment.Point1.X = pointRebarOne.X - xDiffLimiting + crossOffset + xPosition;
                tempLineSegment.Point2.X = pointRebarTwo.X - xDiffLimiting + crossOffset + xPosition;
                // Z carries yScaleFactor, keeping each cross segment at the signed offset chosen
                // above.
                tempLineSegment.Point1.Z = yScaleFactor;
                tempLineSegment.Point2.Z = yScaleFactor;
                tempLineSegment.Point1.Y = pointRebarOne.Y;
                tempLineSegment.Point2.Y = pointRebarTwo.Y;
                double dist = Geo.GetDistanceBeetveenTwoPoints3D(pointRebarOne, pointRebarTwo);
                Point[] closestPoints;
                // The closest points between this segment and the reference line, with the
                // segment's second end, give the three points that begin the cut plane.
                closestPoints = Geo.GetClosestPointsBetweenTwoLineSegments3D(tempLineSegment.Point1, tempLineSegment.Point2, unfoldPointOne, unfoldPointTwo, false);

                SetPlane setPlaneCutRebar = new SetPlane(model);
                Point furthestPoint = tempLineSegment.Point2;
                furthestPoint.Y++;

                //Creates unfolding plane for long plank on which hooking is connected
                setPlaneCutRebar.Begin(closestPoints[0], tempLineSegment.Point2, closestPoints[1]);
                // The segment is rebuilt along local X with the cross wire's own length, starting
                // at minus the left overhang. Example: overhang 25 and length 1000 give X from -25
                // to 975.
                Point leftLowerPoint = new Point(-leftOverHangCross, 0, 0);
                Point rightLowerPoint = new Point(dist + leftLowerPoint.X, 0, 0);
                setPlaneCutRebar.Add(new Point[] { leftLowerPoint, rightLowerPoint });
                setPlaneCutRebar.End();

                // These replacement points, not the shifted ones, are what the method returns for
                // this wire.
                tempLineSegment.Point1 = leftLowerPoint;
                tempLineSegment.Point2 = rightLowerPoint;

                // The clamp repeats the last spacing once the list runs out. Example: spacings
                // [100, 200] give offsets 0, 100, 300 and 500 to four cross wires.
                crossOffset += (double)originalMeasurementsList[ReturnIntInBetweenMinMax(0, indexOfSameMeasureList, numberOfSmallestDistanceIteration++)];
                if (unfoldByLongest)
                {
                    setPlaneUnfold.Add(new Point[] { tempLineSegment.Point1, tempLineSegment.Point2 });
                }

                setPlaneLongitudinal.Add(new Point[] { tempLineSegment.Point1, tempLineSegment.Point2 });
                lineSegmentsWithLocation.Add(new object[] { tempLineSegment, i });
            }

            if (unfoldByLongest)
                setPlaneUnfold.End();

            setPlaneLongitudinal.End();

            // Sorting by original geometry index, highest first, sets the order of the returned
            // list no matter whether a wire is longitudinal or cross.
            lineSegmentsWithLocation = lineSegmentsWithLocation.OrderByDescending(x => (int)x[1]).ToList();
            return (lineSegmentsWithLocation).Select(x => (LineSegment)x[0]).ToList();
        }

        /// <summary>
        /// Unfolds rebarSingle.
        /// </summary>
        /// <param name="rebarSingle"></param>
        /// <param name="unfoldByLongest"></param>
        /// <param name="model"></param>
        /// <returns>Returns list of lines constructing the unfolded single rebar.</returns>
        public static List<LineSegment> RebarSingle(SingleRebar rebarSingle, bool unfoldByLongest, Model model)
        {
            // A single bar yields one segment from its first geometry; unfoldByLongest picks the
            // longest leg, otherwise the first leg is used.
            List<LineSegment> returnList = new List<LineSegment>();

            //Add LineSegment to return list
            returnList.Add(RebarGeometryToLineSegment((RebarGeometry)rebarSingle.GetRebarGeometries(true)[0], model, unfoldByLongest, 1));

            return returnList;
        }

        ///<summary>
        ///Calculates the greatest distance between a polyline's points.
        ///</summary>
        ///<param name="polyline"></param>
        ///<returns>Index of the end point of the longest polyline segment.</returns>
        private static int GetGreatestLengthBetweenTwoPolylinePoints(PolyLine polyline)
        {
            // Defaults to 1, the first leg, so a polyline with fewer than two points returns 1.
            int returnValue = 1;
            double greatestLength = double.MinValue;
            for (int i = 1; i < polyline.Points.Count; i++)
            {
                Point onePoint = (Point)polyline.Points[i - 1];
                Point twoPoint = (Point)polyline.Points[i];

                double length = Geo.GetDistanceBeetveenTwoPoints3D(onePoint, twoPoint);

                // Strict comparison keeps the earliest of equal legs. Example: leg lengths 100,
                // 400, 400 return 2.
                if (greatestLength < length)
                {
                    greatestLength = length;
                    returnValue = i;
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Gets length of rebar geometry from first to index point using its radiuses and diameter.
        /// </summary>
        /// <param name="rebarGeometry"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        private static double CalculateDifferenceInXCoordinates(RebarGeometry rebarGeometry, int index)
        {
            // Bending radii are indexed through the clamp, so bends beyond the list reuse the last
            // radius; each radius is increased by half the diameter.
            ArrayList bendingRadiuses = rebarGeometry.BendingRadiuses;
            double diameter = rebarGeometry.Diameter;

            double xModificationValue = 0.0;
            // Covers legs 0 to index-2; with index 1 the loop is skipped and the result is 0.
            for (int i = 0; i < index - 1; i++)
            {

                Point firstPolylinePoint = (Point)rebarGeometry.Shape.Points[i];
                Point secondPolylinePoint = (Point)rebarGeometry.Shape.Points[i + 1];
                xModificationValue += Geo.GetDistanceBeetveenTwoPoints3D(firstPolylinePoint, secondPolylinePoint);

                // The bend at the start of the leg: subtract r / tan(a/2) and add r * (π/2 - a/2),
                // where a is the angle Geo.VectorAngle returns at that corner.
                if (i != 0)
                {
                    Point thirdPolylinePoint = (Point)rebarGeometry.Shape.Points[i - 1];
                    double bendingRadius = (double)bendingRadiuses[ReturnIntInBetweenMinMax(0, bendingRadiuses.Count - 1, i - 1)] + diameter / 2;
                    double firstVectorAngle = Geo.VectorAngle(firstPolylinePoint, thirdPolylinePoint, firstPolylinePoint, secondPolylinePoint);
                    xModificationValue -= bendingRadius / Math.Tan(firstVectorAngle / 2);
                    xModificationValue += 2 * Math.PI * bendingRadius * ((Math.PI / 2 - firstVectorAngle / 2) / (2 * Math.PI));
                }
                // The bend at the end of the leg gets the same correction, when a following point
                // exists.
                if (i + 2 < rebarGeometry.Shape.Points.Count)
                {
                    Point thirdPolylinePoint = (Point)rebarGeometry.Shape.Points[i + 2];
                    double bendingRadius = (double)bendingRadiuses[ReturnIntInBetweenMinMax(0, bendingRadiuses.Count - 1, i)] + diameter / 2;
                    double secondVectorAngle = Geo.VectorAngle(secondPolylinePoint, firstPolylinePoint, secondPolylinePoint, thirdPolylinePoint);
                    xModificationValue -= bendingRadius / Math.Tan(secondVectorAngle / 2);
                    xModificationValue += 2 * Math.PI * bendingRadius * ((Math.PI / 2 - secondVectorAngle / 2) / (2 * Math.PI));
                }
            }
            // The bend between leg index-2 and leg index-1 is corrected again. Example: points
            // (0,0), (500,0), (500,300), a right angle, r 50, index 2: 500 - 50 + 39.27 - 50 +
            // 39.27 = 478.54.
            if (index - 1 > 0)
            {
                double firstBendingRadius = (double)bendingRadiuses[ReturnIntInBetweenMinMax(0, bendingRadiuses.Count - 1, index - 2)] + diameter / 2;
                double firstVectorAngle = Geo.VectorAngle((Point)rebarGeometry.Shape.Points[index - 1], (Point)rebarGeometry.Shape.Points[index - 2], (Point)rebarGeometry.Shape.Points[index - 1], (Point)rebarGeometry.Shape.Points[index]);
                xModificationValue -= firstBendingRadius / Math.Tan(firstVectorAngle / 2);
                xModificationValue += 2 * Math.PI * firstBendingRadius * ((Math.PI / 2 - firstVectorAngle / 2) / (2 * Math.PI));
            }
            return xModificationValue;
        }

        /// <summary>
        /// Returns int in between min and max values. If max value is smaller than min value returns min value.
        /// </summary>
        /// <param name="min"></param>
        /// <param name="max"></param>
        /// <param name="current"></param>
        /// <returns>Returns int in between min and max values.</returns>
        private static int ReturnIntInBetweenMinMax(int min, int max, int current)
        {
            // Clamp. Example: min 0, max 2 turns 5 into 2 and -3 into 0.
            if ((current < min))
                return min;
            else if (current > max)
                return max;

            return current;
        }

        /// <summary>
        /// From two values the one with the smaller absolute value is returned.
        /// </summary>
        /// <param name="first"></param>
        /// <param name="second"></param>
        /// <returns>The double of two with the smaller absolute value.</returns>
        private static double ReturnSmallerByAbsoluteValue(double first, double second)
        {
            // Compare.LT is strict, so equal absolute values return second.
            if (Compare.LT(Math.Abs(first), Math.Abs(second)))
                return first;

            return second;
        }

        ///<summary>
        /// Used to calculate where distance crosses the measured points. Distance is calculated from first point of <paramref name="points"/> array until the distance crosses the two line segments. The line length goes through the polyline length. 
        /// Distance is calculated from the first point of the line towards the second point of the line.
        ///</summary>
        ///<param name="points">Points of polyline</param>
        ///<param name="lineOnePoint"></param>
        ///<param name="lineTwoPoint"></param>
        ///<param name="minimumDistance">Minimum distance a polyline segment must have from the line.</param>
        ///<returns>The returned double is the line segment length measured with the measured polyline.</returns>
        private static double GetXLengthUsingClosedPolylineHelper(Point[] points, Point lineOnePoint, Point lineTwoPoint, out double distance, double minimumDistance)
        {
            // Stays 0 when no leg qualifies, so the first leg is used in that case.
            int lineSegmentIndex = 0;
            double smallestDistance = double.MaxValue;
            for (int i = 0; i < points.Length - 1; i++)
            {
                double tempDistance = Geo.GetDistanceBetweenTwoLineSegments3D(lineOnePoint, lineTwoPoint, points[i], points[i + 1], true);
                // Only legs at least minimumDistance away from the line count, and the nearest of
                // those wins.
                if (Compare.LT(tempDistance, smallestDistance) && Compare.GE(tempDistance, minimumDistance))
                {
                    lineSegmentIndex = i;
                    smallestDistance = tempDistance;
                }
            }
            // The crossing point is projected onto the chosen leg's line; distance is twice the
            // gap between the crossing and its projection.
            Point closestPoint = Intersect.IntersectionPointBetweenTwoLinesegments3D(points[lineSegmentIndex], points[lineSegmentIndex + 1], lineOnePoint, lineTwoPoint, true);
            Point closestPointOnClosedPath = GetClosestPointOnLine(points[lineSegmentIndex], points[lineSegmentIndex + 1], closestPoint);

            distance = Geo.GetDistanceBeetveenTwoPoints3D(closestPoint, closestPointOnClosedPath) * 2;
            double xDistance = 0;
            // Full lengths of the legs before the chosen one, plus the part of that leg up to the
            // projection.
            for (int i = 0; i < lineSegmentIndex; i++)
            {
                xDistance += Geo.GetDistanceBeetveenTwoPoints3D(points[i], points[i + 1]);
            }
            xDistance += Geo.GetDistanceBeetveenTwoPoints3D(points[lineSegmentIndex], closestPointOnClosedPath);
            return xDistance;
        }

        /// <summary>
        /// Transforms ArrayList of RebarGeometries into list of polylines. Saves each instance path's bending radius and diameter to a list of ArrayLists and double. Saves index of instance path that has exactly 2 points into <paramref name="shortPolylines"/> list and saves index of every other instance path into <paramref name="longPolylines"/> list. 
        /// </summary>
        /// <param name="rebarGeometryList"></param>
        /// <param name="longPolylines"></param>
        /// <param name="shortPolylines"></param>
        /// <param name="bendingRadiuses"></param>
        /// <param name="diameters"></param>
        /// <returns>Polylines of RebarGeometries.</returns>
        private static List<Point[]> GetRebarMeshOriginalClosedPolygonsHelper(ArrayList rebarGeometryList, ref List<int> longPolylines, ref List<int> shortPolylines, ref List<ArrayList> bendingRadiuses, ref List<double> diameters)
        {
            // Output lists are appended to, not cleared, so callers pass empty lists to keep
            // indexes aligned with rebarGeometryList.
            List<Point[]> polylines = new List<Point[]>();
            int currentIndex = 0;
            foreach (RebarGeometry c in rebarGeometryList)
            {
                bendingRadiuses.Add(c.BendingRadiuses);
                diameters.Add(c.Diameter);


                // Any count other than 2, including 1, counts as a long polyline.
                if (c.Shape.Points.Count != 2)
                {
                    longPolylines.Add(currentIndex);
                    List<Point> currentPoints = new List<Point>();
                    foreach (Point point in c.Shape.Points)
                    {
                        currentPoints.Add(point);
                    }
                    polylines.Add(currentPoints.ToArray());

                }
                else
                {
                    shortPolylines.Add(currentIndex);
                    polylines.Add(new Point[] { (Point)c.Shape.Points[0], (Point)c.Shape.Points[1] });
                }
                currentIndex++;
            }
            return polylines;
        }

        /// <summary>
        /// Calculates the total length of a polyline.
        /// </summary>
        /// <param name="polylinePointList"></param>
        /// <returns>Returns the sum of distances between consecutive polyline points.</returns>
        private static double GetTotalLengthBetweenPolylinePoints(List<Point> polylinePointList)
        {
            // Zero for an empty or one-point list.
            double totalLength = 0;
            for (int i = 0; i < polylinePointList.Count - 1; i++)
            {
                totalLength += Geo.GetDistanceBeetveenTwoPoints3D(polylinePointList[i], polylinePointList[i + 1]);
            }
            return totalLength;
        }

        /// <summary>
        /// Checks if <paramref name="pointOne"/> and <paramref name="pointTwo"/> are equally distant from the line segment with <paramref name="segmentOne"/> and <paramref name="segmentTwo"/>.
        /// </summary>
        /// <param name="pointOne"></param>
        /// <param name="pointTwo"></param>
        /// <param name="segmentOne"></param>
        /// <param name="segmentTwo"></param>
        /// <returns>True if both points have the same distance to the line segment.</returns>
        private static bool DoPointsHaveTheSameLengthAsIntersectionPointHelper(Point pointOne, Point pointTwo, Point segmentOne, Point segmentTwo)
        {
            // Compares the two endpoints' distances to the closest points Geo returns on the
            // segment with Compare.EQ; equal distances mean the leg runs level with that segment.
            Point firstClosestPoint = Geo.GetClosestPointBetweenPointAndLineSegment3D(pointOne, segmentOne, segmentTwo, true);
            Point secondClosestPoint = Geo.GetClosestPointBetweenPointAndLineSegment3D(pointTwo, segmentOne, segmentTwo, true);
            if (Compare.EQ(Geo.GetDistanceBeetveenTwoPoints3D(firstClosestPoint, pointOne), Geo.GetDistanceBeetveenTwoPoints3D(secondClosestPoint, pointTwo)))
                return true;
            return false;
        }

        /// <summary>
        /// Checks if the closest points from <paramref name="segmentOne"/> and <paramref name="segmentTwo"/> to the line segment with <paramref name="pointOne"/> and <paramref name="pointTwo"/> coincide, or the closest points from <paramref name="pointOne"/> and <paramref name="pointTwo"/> to the other line segment coincide.
        /// </summary>
        /// <param name="segmentOne"></param>
        /// <param name="segmentTwo"></param>
        /// <param name="pointOne"></param>
        /// <param name="pointTwo"></param>
        /// <returns>True if either pair of closest points is the same point.</returns>
        private static bool IsThePolylineOnSameSideAsLimiterRebarHelper(Point segmentOne, Point segmentTwo, Point pointOne, Point pointTwo)
        {
            Point closestPointOne = Geo.GetClosestPointBetweenPointAndLineSegment3D(segmentOne, pointOne, pointTwo, true);
            Point closestPointTwo = Geo.GetClosestPointBetweenPointAndLineSegment3D(segmentTwo, pointOne, pointTwo, true);

            if (Geo.CompareTwoPoints3D(closestPointOne, closestPointTwo) ||
                Geo.CompareTwoPoints3D(Geo.GetClosestPointBetweenPointAndLineSegment3D(pointOne, segmentOne, segmentTwo, true),
                Geo.GetClosestPointBetweenPointAndLineSegment3D(pointTwo, segmentOne, segmentTwo, true)))
                return true;

            return false;
        }

        /// <summary>
        /// Projects <paramref name="closestPoint"/> onto the line through <paramref name="pointOne"/> and <paramref name="pointTwo"/>.
        /// </summary>
        /// <param name="pointOne"></param>
        /// <param name="pointTwo"></param>
        /// <param name="closestPoint"></param>
        /// <returns>Returns the projection of <paramref name="closestPoint"/> on the line.</returns>
        private static Point GetClosestPointOnLine(Point pointOne, Point pointTwo, Point closestPoint)
        {
            // Projection onto the infinite line, not clamped to the segment: t = dot(v, d) /
            // dot(d, d). Example: line (0,0,0)-(10,0,0) and point (4,3,0) give t 0.4 and (4,0,0).
            Vector tempVector = new Vector(closestPoint - pointOne);
            Vector lineSegmentVector = new Vector(pointTwo - pointOne);

            // When pointOne equals pointTwo the divisor is zero, so the result has no finite
            // coordinates.
            return pointOne + Vector.Dot(tempVector, lineSegmentVector) / Vector.Dot(lineSegmentVector, lineSegmentVector) * lineSegmentVector;

        }

        /// <summary>
        /// Converts rebarGeometry to a LineSegment
        /// </summary>
        /// <param name="rebarGeometry"></param>
        /// <param name="model"></param>
        /// <param name="isItUnfolded"></param>
        /// <param name="pointIndex"></param>
        /// <returns>Returns a LineSegment drawn onto setplane.</returns>
        private static LineSegment RebarGeometryToLineSegment(RebarGeometry rebarGeometry, Model model, bool isItUnfolded, int pointIndex = 1)
        {
            // Two-point shapes return their raw endpoints with no unfolding or SetPlane; at least
            // two points are required.
            if (rebarGeometry.Shape.Points.Count < 3)
            {
                return new LineSegment((Point)rebarGeometry.Shape.Points[0], (Point)rebarGeometry.Shape.Points[1]);
            }
            else
            {
                double xPosition = 0;
                double unfoldedLength = 0;
                int segmentEndIndex = pointIndex;
                LineSegment tempLineSegment = new LineSegment();
                // setPlane is begun first and ended last, so the cut plane below is begun and
                // ended inside it.
                SetPlane setPlane = new SetPlane(model);
                #region
                List<Point> pointList = new List<Point>();
                for (int i = 0; i < rebarGeometry.Shape.Points.Count; i++)
                {
                    pointList.Add((Point)rebarGeometry.Shape.Points[i]);
                }

                //Proper set plane
                setPlane.Add(pointList.ToArray());
                // The raw points are only used to begin the plane and are then removed; the
                // returned segment's points are added later.
                setPlane.Begin(Geo.GetCoordinateSystemFromPolygon(pointList));
                setPlane.RemoveAllPoints();

                // Total length of the rounded path becomes the segment length.
                List<Point> roundedPointsOfOriginalHooking = Geo.RoundPath2D(pointList, rebarGeometry.BendingRadiuses, rebarGeometry.Diameter);
                unfoldedLength = GetTotalLengthBetweenPolylinePoints(roundedPointsOfOriginalHooking);
                // When isItUnfolded is true, pointIndex is ignored and the longest leg is used.
                if (isItUnfolded)
                {
                    segmentEndIndex = GetGreatestLengthBetweenTwoPolylinePoints(rebarGeometry.Shape);
                }

                // Distance from the start of the bar to the chosen leg, used to place X = 0 there.
                xPosition = CalculateDifferenceInXCoordinates(rebarGeometry, segmentEndIndex);

                SetPlane setPlaneCutRebar = new SetPlane(model);

                // A point 10 above the leg's start in Z is the third point that, with the leg,
                // begins the cut plane.
                Point genericPointTemp = new Point(pointList[segmentEndIndex - 1]);
                genericPointTemp.Z = genericPointTemp.Z + 10;
                setPlaneCutRebar.Add(new Point[] { pointList[segmentEndIndex - 1], pointList[segmentEndIndex] });
                setPlaneCutRebar.Begin(pointList[segmentEndIndex - 1], pointList[segmentEndIndex], genericPointTemp);

                // Y comes from the leg's start and Z from its end; X starts at minus xPosition.
                // Example: length 1200 and xPosition 478.54 give X from -478.54 to 721.46.
                tempLineSegment.Point1 = new Point(0, pointList[segmentEndIndex - 1].Y, pointList[segmentEndIndex].Z);
                tempLineSegment.Point1.X -= xPosition;
                tempLineSegment.Point2 = new Point(unfoldedLength - xPosition, tempLineSegment.Point1.Y, tempLineSegment.Point1.Z);

                setPlaneCutRebar.RemoveAllPoints();
                setPlaneCutRebar.Add(new Tekla.Structures.Geometry3d.Point[] { tempLineSegment.Point1, tempLineSegment.Point2 });
                setPlaneCutRebar.End();

                // The same two points are added to the outer plane before it ends, and this
                // segment is what is returned.
                setPlane.Add(new Point[] { tempLineSegment.Point1, tempLineSegment.Point2 });
                #endregion

                setPlane.End();
                return tempLineSegment;
            }
        }
    }
}
