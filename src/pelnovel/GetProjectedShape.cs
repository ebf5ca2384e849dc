/*
 * Traces the outer outline of a Tekla part as seen after projecting its solid onto a plane,
 * returning one or more closed polygons. The first loop of each face is projected and split into
 * line segments, and duplicate and zero-length segments are removed. The convex hull of the
 * remaining endpoints then seeds a start edge, and BuildOutline walks the segments, turning at
 * junctions and crossings; segments enclosed by the finished polygon are dropped before the next
 * pass. A ShapeException raised while tracing ends processing with a false result, which for a
 * PolyBeam is replaced by one polygon made from its projected centre line. The overloads taking a
 * coordinate system run this between SetPlane.Begin and SetPlane.End and pass every result
 * polygon's points to SetPlane.Add.
 */
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;
using Tekla.Structures.Solid;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using Tekla.Structures;

namespace pelnovel
{
    /// <summary>
    /// Static entry point with no fields; the nested helper classes hold the projection, segment
    /// cleanup and outline-tracing steps and keep no state between calls.
    /// </summary>
    public static class GetProjectedShape
    {
        /// <summary>
        /// Resolves the identifier through a new Model connection; anything that is not a Part,
        /// including a null selection, yields false and leaves the caller's list untouched.
        /// </summary>
        public static bool GetShape(Tekla.Structures.Identifier partId, ref List<Polygon> resultShapePolygons)
        {
            Model model = new Model();
            var modelObject = model.SelectModelObject(partId);
            if (!(modelObject is Part)) return false;
            return GetShape(modelObject as Part, ref resultShapePolygons);
        }

        /// <summary>
        /// Same lookup as the identifier overload, then delegates to the coordinate-system
        /// overload, so a non-Part object returns false before any SetPlane call is made.
        /// </summary>
        public static bool GetShape(Tekla.Structures.Identifier partId, CoordinateSystem coordinateSystem, ref List<Polygon> resultShapePolygons)
        {
            Model model = new Model();
            var modelObject = model.SelectModelObject(partId);
            if (!(modelObject is Part)) return false;
            return GetShape(modelObject as Part, coordinateSystem, ref resultShapePolygons);
        }

        /// <summary>
        /// Begin is called before the solid is fetched, and End only after every result polygon has
        /// been passed to Add. The returned flag is the tracing result, or true when a PolyBeam
        /// falls back to its centre line.
        /// </summary>
        public static bool GetShape(Part part, CoordinateSystem coordinateSystem, ref List<Polygon> resultShapePolygons)
        {
            SetPlane setPlane = new SetPlane(new Model());

            setPlane.Begin(coordinateSystem);

            Solid solid = part.GetSolid();

            var projectedShapePolygonList = PolygonBuilder.GetPolygonsFromSolid(solid);

            // This replaces resultShapePolygons with a new list; on failure it can still hold
            // polygons finished before the failing pass.
            bool res = processingProjectedShapePolygonList(projectedShapePolygonList, ref resultShapePolygons);

            // A default plane, used only to project the PolyBeam centre-line points below.
            GeometricPlane projectionPlane = new GeometricPlane();

            // When a PolyBeam trace fails, any partial polygons are discarded and replaced by one
            // polygon made of the projected centre-line points, and the method then reports
            // success. Other part types return false together with whatever polygons were
            // finished.
            if (!res && part is PolyBeam)
            {
                resultShapePolygons.Clear();
                resultShapePolygons.Add(new Polygon());
                Point point;
                // Each centre-line point is copied before it is projected onto the default plane.
                foreach (Point point2 in part.GetCenterLine(true))
                {
                    point = Projection.PointToPlane(new Point(point2), projectionPlane);
                    resultShapePolygons[0].Points.Add(point);
                }
                res = true;
            }

            // Every polygon is added before End, including the centre-line fallback and any
            // partial results left by a failure.
            foreach (Polygon shapePolygon in resultShapePolygons)
            {
                setPlane.Add(shapePolygon.Points);
            }

            setPlane.End();
            return res;
        }

        /// <summary>
        /// Same tracing and PolyBeam fallback as the coordinate-system overload, without any
        /// SetPlane calls.
        /// </summary>
        public static bool GetShape(Part part, ref List<Polygon> resultShapePolygons)
        {
            var projectedShapePolygonList = PolygonBuilder.GetPolygonsFromSolid(part.GetSolid());

            bool res = processingProjectedShapePolygonList(projectedShapePolygonList, ref resultShapePolygons);

            GeometricPlane projectionPlane = new GeometricPlane();

            if (!res && part is PolyBeam)
            {
                resultShapePolygons.Clear();
                resultShapePolygons.Add(new Polygon());
                Point point;
                foreach (Point point2 in part.GetCenterLine(true))
                {
                    point = Projection.PointToPlane(new Point(point2), projectionPlane);
                    resultShapePolygons[0].Points.Add(point);
                }
                res = true;
            }

            return res;
        }

        /// <summary>
        /// Peels outlines off the segment set one at a time. Each pass seeds a start edge from the
        /// convex hull and traces an outline with BuildOutline. It then drops the segments whose
        /// first endpoint lies inside that outline and repeats until no segments remain. A
        /// ShapeException stops the loop and makes the result false, and polygons finished in
        /// earlier passes stay in the list.
        /// </summary>
        private static bool processingProjectedShapePolygonList(List<Polygon> projectedShapePolygonList, ref List<Polygon> resultShapePolygons)
        {
            // The ref parameter is reassigned, so the caller receives a fresh list rather than
            // additions to the one it passed in.
            resultShapePolygons = new List<Polygon>();
            Polygon shapePolygon = new Polygon();
            List<LineSegment> polygonLineSegmentList;
            List<Point> pointList;
            Point firstPoint = new Point();
            bool success = true;

            // Edges shared by adjacent faces project to coinciding segments. Duplicates, as judged
            // by Geo.CompareTwoLinesSegment2D, and zero-length segments from edges seen end-on are
            // removed next.
            var projectedPolygonLineSegmentList = PolygonBuilder.ToLineSegments(projectedShapePolygonList);

            var filteredSegmentList = PolygonBuilder.RemoveDuplicateSegments(projectedPolygonLineSegmentList);

            do
            {
                // Hull vertices of all remaining endpoints; consecutive entries, plus the last
                // back to the first, are treated as hull edges.
                pointList = ShapeGeometry.GetConvexHullPoints(filteredSegmentList);
                // Collects segments lying exactly on a hull edge and sets firstPoint to the second
                // vertex of the first matched edge. For example, a hull A,B,C,D where only C–D is
                // matched gives firstPoint D and start segment C–D.
                polygonLineSegmentList = ShapeGeometry.FindMatchingSegments(filteredSegmentList, pointList, ref firstPoint);

                // When no segment spans a whole hull edge, the trace starts from hull vertex 0
                // instead. Of the segments touching that vertex, the one with the largest turn
                // when arriving from vertex 1 is chosen, and tracing starts at its other end. This
                // path needs at least two hull points.
                if (polygonLineSegmentList.Count == 0)
                {
                    var connectedLineSegmentList = PolygonBuilder.GetSegmentsTouchingPoint(pointList[0], filteredSegmentList);
                    var firstLineSegment = ShapeGeometry.SelectNextSegment(pointList[0], pointList[1], connectedLineSegmentList);
                    firstPoint = ShapeGeometry.GetOtherEndPoint(firstLineSegment, pointList[0]);
                    polygonLineSegmentList.Add(firstLineSegment);
                }

                try
                {
                    // BuildOutline consumes polygonLineSegmentList: its first entry becomes the
                    // first outline edge, and the others are taken as the walk reaches their
                    // endpoints.
                    var linkedLineSegmentList = ShapeGeometry.BuildOutline(filteredSegmentList, polygonLineSegmentList, firstPoint);

                    // Points are listed from the start segment's far end, then in the order the
                    // walk first reaches them.
                    var outlinePoints = ShapeGeometry.GetOrderedPointList(firstPoint, linkedLineSegmentList);
                    shapePolygon.Points = outlinePoints;

                    // Only each segment's Point1 is tested, so a segment is dropped when that end
                    // lies inside the polygon according to Geo.IsPointInsidePolygon2D. The
                    // segments left over feed the next pass, and the loop ends once none remain.
                    PolygonBuilder.RemoveSegmentsInsidePolygon(filteredSegmentList, shapePolygon);
                    PolygonOperation.RemoveUnnecessaryPolygonPoints(shapePolygon);

                    resultShapePolygons.Add(shapePolygon);
                    // A new polygon for the next pass, because the finished one is now referenced
                    // from the result list.
                    shapePolygon = new Polygon();
                }
                catch (ShapeException)
                {
                    // The polygon of the failed pass is not added, and the loop condition stops
                    // any further passes.
                    success = false;
                }
            } while (filteredSegmentList.Count != 0 && success);

            return success;
        }

        /// <summary>
        /// Helpers that turn a solid into projected face polygons and maintain the flat segment
        /// list the tracer works on.
        /// </summary>
        private static class PolygonBuilder
        {
            /// <summary>
            /// Iterates backwards so that RemoveAt does not shift entries still to be visited.
            /// </summary>
            public static void RemoveSegmentsInsidePolygon(List<LineSegment> lineSegmentList, Polygon polygon)
            {
                for (int i = lineSegmentList.Count - 1; i > -1; i--)
                {
                    var inside = Geo.IsPointInsidePolygon2D(polygon, lineSegmentList[i].Point1, true);

                    if (!inside) continue;

                    lineSegmentList.RemoveAt(i);
                }
            }

            /// <summary>
            /// Returns every segment with either endpoint equal to the point in 2D, keeping the
            /// input order.
            /// </summary>
            public static List<LineSegment> GetSegmentsTouchingPoint(Point point, List<LineSegment> lineSegmentList)
            {
                List<LineSegment> resultLineSegmentList = new List<LineSegment>();
                foreach (var lineSegment2D in lineSegmentList)
                {
                    if (!Geo.CompareTwoPoints2D(point, lineSegment2D.Point1) && !Geo.CompareTwoPoints2D(point, lineSegment2D.Point2)) continue;

                    resultLineSegmentList.Add(lineSegment2D);
                }
                return resultLineSegmentList;
            }

            /// <summary>
            /// Closes each polygon: n points give n segments, the last joining point n-1 back to
            /// point 0. For example, a rectangle P0..P3 yields P0P1, P1P2, P2P3 and P3P0. A
            /// one-point polygon yields one zero-length segment, and an empty one yields nothing.
            /// </summary>
            public static List<LineSegment> ToLineSegments(List<Polygon> polygonList)
            {
                List<LineSegment> lineSegmentList = new List<LineSegment>();
                foreach (var polygon in polygonList)
                {
                    var pointArrayList = polygon.Points;

                    for (int i = 0; i < pointArrayList.Count; i++)
                    {
                        if (i < pointArrayList.Count - 1)
                        {
                            lineSegmentList.Add(new LineSegment((Point)pointArrayList[i], (Point)pointArrayList[i + 1]));
                        }
                        else
                        {
                            lineSegmentList.Add(new LineSegment((Point)pointArrayList[i], (Point)pointArrayList[0]));
                        }
                    }
                }
                return lineSegmentList;
            }

            /// <summary>
            /// Projects onto a default-constructed GeometricPlane.
            /// </summary>
            public static List<Polygon> GetPolygonsFromSolid(Solid solid)
            {
                return GetPolygonsFromSolidOnPlane(solid, new GeometricPlane());
            }

            /// <summary>
            /// Builds one polygon per face from that face's first non-null loop only; later loops
            /// are skipped. Each vertex is copied and projected onto the plane, so faces seen
            /// edge-on collapse onto a line.
            /// </summary>
            public static List<Polygon> GetPolygonsFromSolidOnPlane(Solid solid, GeometricPlane projectionPlane)
            {
                List<Polygon> polygonList = new List<Polygon>();
                Polygon polygon = new Polygon();
                ArrayList faceNormals = new ArrayList();

                Face face;
                FaceEnumerator faceEnumerator = solid.GetFaceEnumerator();
                while (faceEnumerator.MoveNext())
                {
                    face = faceEnumerator.Current;
                    if (face == null) continue;

                    faceNormals.Add(face.Normal);

                    int loopIndex = 0;
                    LoopEnumerator loopEnumerator = face.GetLoopEnumerator();
                    while (loopEnumerator.MoveNext())
                    {
                        Loop loop = loopEnumerator.Current;
                        if (loop == null) continue;

                        // loopIndex counts only non-null loops, so index 0 is the first loop
                        // actually present.
                        if (loopIndex == 0)
                        {
                            VertexEnumerator vertexEnumerator = loop.GetVertexEnumerator();
                            while (vertexEnumerator.MoveNext())
                            {
                                Point point = vertexEnumerator.Current;
                                if (point == null) continue;

                                var newProjectedPoint = Projection.PointToPlane(new Point(point), projectionPlane);

                                polygon.Points.Add(newProjectedPoint);
                            }
                            // The polygon is added even when no vertex was found; such an empty
                            // polygon yields no segments in ToLineSegments.
                            polygonList.Add(polygon);
                            polygon = new Polygon();
                        }
                        loopIndex++;
                    }
                }

                return polygonList;
            }

            /// <summary>
            /// Mutates and returns the same list, with cost quadratic in the segment count. The
            /// first pass keeps the first of each group of equal segments, and its inner loop runs
            /// backwards so removals above i do not disturb j. The second pass drops segments whose
            /// two endpoints coincide in 2D.
            /// </summary>
            public static List<LineSegment> RemoveDuplicateSegments(List<LineSegment> lineSegmentList2D)
            {
                for (int i = 0; i < lineSegmentList2D.Count; i++)
                {
                    for (int j = lineSegmentList2D.Count - 1; j > i; j--)
                    {
                        bool same = Geo.CompareTwoLinesSegment2D(lineSegmentList2D[i], lineSegmentList2D[j]);
                        if (!same) continue;
                        lineSegmentList2D.RemoveAt(j);
                    }
                }
                for (int i = lineSegmentList2D.Count - 1; i > -1; i--)
                {
                    bool same = Geo.CompareTwoPoints2D(lineSegmentList2D[i].Point1, lineSegmentList2D[i].Point2);
                    if (!same) continue;
                    lineSegmentList2D.RemoveAt(i);
                }
                return lineSegmentList2D;
            }
        }

        /// <summary>
        /// Outline tracing: angle measurement between segments, hull seeding, the BuildOutline walk
        /// and its intersection handling.
        /// </summary>
        private static class ShapeGeometry
        {
            /// <summary>
            /// Signed turn at secondPoint when arriving along firstLineSegment and leaving along
            /// secondLineSegment2D. orth is the arrival direction rotated by -90 degrees in XY, and
            /// a departure within 90 degrees of it gets a negative sign. Arriving along +X, leaving
            /// along -Y gives -90, leaving along +Y gives 90, going straight on gives 0, and
            /// doubling back gives -180, the value BuildOutline tests for.
            /// </summary>
            public static double GetAngleAtPoint(LineSegment firstLineSegment, Point secondPoint, LineSegment secondLineSegment2D)
            {
                var firstPoint = GetOppositePoint(secondPoint, firstLineSegment);
                var vector1 = new Vector(secondPoint - firstPoint);

                var orth = new Vector(vector1.Y, -vector1.X, 0);

                var thirdPoint = GetOppositePoint(secondPoint, secondLineSegment2D);

                var secondVectorLS = new Vector(thirdPoint - secondPoint);

                var orthAngle = GetAngleInDegrees(orth, secondVectorLS);
                var angle = GetAngleInDegrees(vector1, secondVectorLS);

                if (Compare.LE(orthAngle, 90))
                    return angle * -1;
                // Only reached when orthAngle exceeds 90; a 180 degree result is still reported as
                // -180.
                if (Compare.EQ(angle, 180))
                    angle = angle * -1;

                return angle;
            }

            /// <summary>
            /// Applies the same signed-turn rule as GetAngleAtPoint to each segment in turn, so the
            /// returned angles line up index by index with otherLineSegments.
            /// </summary>
            public static List<double> GetAnglesToSegments(LineSegment firstLineSegment, Point secondPoint, List<LineSegment> otherLineSegments)
            {
                var angles = new List<double>();
                var firstPoint = GetOppositePoint(secondPoint, firstLineSegment);
                var vector1 = new Vector(secondPoint - firstPoint);

                var orth = new Vector(vector1.Y, -vector1.X, 0);

                foreach (var otherLineSegment in otherLineSegments)
                {
                    var thirdPoint = GetOppositePoint(secondPoint, otherLineSegment);

                    var secondVectorLS = new Vector(thirdPoint - secondPoint);

                    double orthAngle = GetAngleInDegrees(orth, secondVectorLS);
                    double angle = GetAngleInDegrees(vector1, secondVectorLS);

                    if (Compare.LE(orthAngle, 90))
                    {
                        angles.Add(angle * -1);
                        continue;
                    }
                    if (Compare.EQ(angle, 180))
                        angle *= -1;

                    angles.Add(angle);
                }

                return angles;
            }

            /// <summary>
            /// When the point matches neither end, Point1 is returned.
            /// </summary>
            public static Point GetOtherEndPoint(LineSegment lineSegment, Point point)
            {
                return Geo.CompareTwoPoints2D(point, lineSegment.Point1) ? lineSegment.Point2 : lineSegment.Point1;
            }

            /// <summary>
            /// The reference segment runs from nextPoint to commonPoint, so the angles are turns
            /// made at commonPoint after arriving from nextPoint. The largest turn wins, and ties
            /// go to the longest segment.
            /// </summary>
            public static LineSegment SelectNextSegment(Point commonPoint, Point nextPoint, List<LineSegment> lineSegmentList)
            {
                LineSegment referenceLS = new LineSegment(nextPoint, commonPoint);
                var angleList = GetAnglesToSegments(referenceLS, commonPoint, lineSegmentList);
                var bestLineSegmentList = GetSegmentsWithMaxAngle(lineSegmentList, angleList);
                return GetLongestSegment(bestLineSegmentList);
            }

            /// <summary>
            /// Walks the hull edges in order, the last one closing back to vertex 0, and collects
            /// every segment whose ends match an edge's two vertices in either order. The result is
            /// grouped by hull edge, and firstPoint is left unchanged when nothing matches.
            /// </summary>
            public static List<LineSegment> FindMatchingSegments(List<LineSegment> lineSegmentList, List<Point> hullPoints, ref Point firstPoint)
            {
                List<LineSegment> resultLineSegmentList = new List<LineSegment>();
                List<LineSegment> matchingLineSegmentList = new List<LineSegment>();
                bool isFirstPointSet = false;

                for (int i = 0; i < hullPoints.Count; i++)
                {
                    if (i != hullPoints.Count - 1)
                    {
                        matchingLineSegmentList = lineSegmentList.FindAll(p =>
                            (Geo.CompareTwoPoints2D(p.Point1, hullPoints[i]) && Geo.CompareTwoPoints2D(p.Point2, hullPoints[i + 1])) ||
                            (Geo.CompareTwoPoints2D(p.Point2, hullPoints[i]) && Geo.CompareTwoPoints2D(p.Point1, hullPoints[i + 1])));
                        if (!isFirstPointSet && matchingLineSegmentList.Count != 0)
                        {
                            isFirstPointSet = true;
                            firstPoint = hullPoints[i + 1];
                        }
                    }
                    else
                    {
                        matchingLineSegmentList = lineSegmentList.FindAll(p =>
                            (Geo.CompareTwoPoints2D(p.Point1, hullPoints[i]) && Geo.CompareTwoPoints2D(p.Point2, hullPoints[0])) ||
                            (Geo.CompareTwoPoints2D(p.Point2, hullPoints[i]) && Geo.CompareTwoPoints2D(p.Point1, hullPoints[0])));
                        if (!isFirstPointSet && matchingLineSegmentList.Count != 0)
                        {
                            isFirstPointSet = true;
                            firstPoint = hullPoints[0];
                        }
                    }

                    foreach (LineSegment lineSegment in matchingLineSegmentList)
                    {
                        resultLineSegmentList.Add(lineSegment);
                    }
                }

                return resultLineSegmentList;
            }

            public static List<Point> GetOrderedPoints(List<LineSegment> linkedLineSegmentList, Point firstPoint)
            {
                List<Point> polygonPointList = new List<Point>();
                if (Geo.CompareTwoPoints2D(firstPoint, linkedLineSegmentList[0].Point1))
                {
                    var tempPoint = new Point(linkedLineSegmentList[0].Point1);
                    linkedLineSegmentList[0].Point1 = linkedLineSegmentList[0].Point2;
                    linkedLineSegmentList[0].Point2 = tempPoint;
                }

                foreach (LineSegment lineSegment in linkedLineSegmentList)
                {
                    polygonPointList.Add(lineSegment.Point1);
                    polygonPointList.Add(lineSegment.Point2);
                }

                RemoveDuplicatePoints(polygonPointList);

                return polygonPointList;
            }

            /// <summary>
            /// Produces outline vertices in walk order. If the first segment starts at firstPoint,
            /// its ends are swapped so the list opens with its other end and then firstPoint. Every
            /// segment then contributes both ends, and repeats are dropped, keeping first
            /// occurrences. For example, (B,A) with firstPoint B becomes (A,B), then (B,C) and
            /// (D,C) follow: A,B,B,C,D,C reduces to A,B,C,D.
            /// </summary>
            public static ArrayList GetOrderedPointList(Point firstPoint, List<LineSegment> linkedLineSegmentList)
            {
                ArrayList polygonPointList = new ArrayList();
                // The swap changes the segment object itself, not a copy.
                if (Geo.CompareTwoPoints2D(firstPoint, linkedLineSegmentList[0].Point1))
                {
                    var tempPoint = new Point(linkedLineSegmentList[0].Point1);
                    linkedLineSegmentList[0].Point1 = linkedLineSegmentList[0].Point2;
                    linkedLineSegmentList[0].Point2 = tempPoint;
                }

                foreach (LineSegment lineSegment in linkedLineSegmentList)
                {
                    polygonPointList.Add(lineSegment.Point1);
                    polygonPointList.Add(lineSegment.Point2);
                }

                RemoveDuplicatePoints(polygonPointList);

                return polygonPointList;
            }

            /// <summary>
            /// Walks from startPoint along the segments until it reaches endPoint, the far end of
            /// the first hull segment, so that segment closes the outline. Each step takes a
            /// remaining hull segment touching the current point, or stretches the last edge onto
            /// the closing segment. Otherwise it picks a candidate by largest turn, which is then
            /// cut at the nearest usable crossing or extended through a collinear overlap.
            /// searchMode sets how the next candidate is found: 0 from all segments at the point, 1
            /// from lastStep, 2 from GetCandidateSegments.
            /// </summary>
            public static List<LineSegment> BuildOutline(List<LineSegment> segmentList, List<LineSegment> hullSegments, Point startPoint)
            {
                List<LineSegment> resultLinedSegmentList = new List<LineSegment>();
                LineSegment candidateSegment = new LineSegment();
                Point commonPoint = new Point(startPoint);
                LineSegment lastStep = new LineSegment();
                List<Point> intersectionPoints = new List<Point>();
                List<double> angles;
                List<LineSegment> bestSegments;
                List<LineSegment> candidates = new List<LineSegment>();
                ClipResult intersections;
                ClipResult nearest;
                ClipResult overlaps = new ClipResult();
                int searchMode = 2;
                bool found = false;
                int iteration = 0;

                // hullSegments is mutated: the seed and every hull segment taken later are removed
                // from the caller's list.
                resultLinedSegmentList.Add(hullSegments[0]);
                LineSegment lineSegment = hullSegments[0];
                hullSegments.RemoveAt(0);
                Point endPoint = GetOppositePoint(commonPoint, lineSegment);
                // Covers the same two points as the first segment; once the current segment meets
                // it, the outline can be closed.
                LineSegment closingSegment = new LineSegment(endPoint, startPoint);

                bool goOn;
                do
                {
                    // Hull segments take priority; the first one in list order that touches the
                    // current point is taken.
                    if (TakeSegmentAtPoint(hullSegments, commonPoint, ref lineSegment))
                    {
                        double angle = GetAngleAtPoint(resultLinedSegmentList[resultLinedSegmentList.Count - 1], commonPoint, lineSegment);
                        // A -180 turn means the hull segment would lead straight back along the
                        // last edge. It is not added, the point does not advance, and the last
                        // edge stays the current segment.
                        if (Compare.EQ(-180, angle))
                        {
                            lineSegment = resultLinedSegmentList[resultLinedSegmentList.Count - 1];
                        }
                        else
                        {
                            resultLinedSegmentList.Add(lineSegment);
                            commonPoint = GetOtherEndPoint(lineSegment, commonPoint);
                            searchMode = 2;
                        }
                    }
                    else if (Intersect.IntersectLineSegmentToLineSegment2D(closingSegment, lineSegment, ref intersectionPoints, true) && iteration > 2)
                    {
                        // Reached when the current segment meets the closing segment after the
                        // first few steps. The last outline edge is rewritten to run from the
                        // current segment's end away from the current point to endPoint. The walk
                        // stops because commonPoint becomes endPoint.
                        commonPoint = GetOppositePoint(commonPoint, lineSegment);
                        resultLinedSegmentList[resultLinedSegmentList.Count - 1].Point2 = endPoint;
                        resultLinedSegmentList[resultLinedSegmentList.Count - 1].Point1 = commonPoint;
                        commonPoint = endPoint;
                    }
                    else
                    {
                        // Mode 0 considers every segment touching the point, and mode 1 reuses
                        // lastStep from an earlier crossing or overlap. Mode 2, the default after
                        // a hull step, uses GetCandidateSegments relative to the current segment.
                        // Modes 0 and 2 take the largest turn and the longest segment on ties.
                        switch (searchMode)
                        {
                            case 0:
                                candidates = GetSegmentsAtPoint(commonPoint, segmentList);
                                angles = GetAnglesToSegments(lineSegment, commonPoint, candidates);
                                bestSegments = GetSegmentsWithMaxAngle(candidates, angles);
                                candidateSegment = GetLongestSegment(bestSegments);
                                break;

                            case 1:
                                candidateSegment = lastStep;
                                break;

                            case 2:
                            default:
                                candidates = GetCandidateSegments(segmentList, lineSegment, commonPoint);
                                angles = GetAnglesToSegments(lineSegment, commonPoint, candidates);
                                bestSegments = GetSegmentsWithMaxAngle(candidates, angles);
                                candidateSegment = GetLongestSegment(bestSegments);
                                break;
                        }

                        // Finds crossings between the current point and the candidate's end, and
                        // through overlaps, collinear segments in whose interior that end lands.
                        intersections = GetIntersections(segmentList, candidateSegment, commonPoint, ref overlaps);

                        if (intersections.Segments.Count > 0)
                        {
                            // Handles crossings nearest first. ExtractByDistance removes each
                            // group from intersections, so the loop ends when a group yields a
                            // usable branch or none remain.
                            do
                            {
                                double minDistance = GetMinDistance(intersections);
                                nearest = ExtractByDistance(intersections, minDistance);

                                angles = GetAnglesToSegments(new LineSegment(commonPoint, nearest.Points[0]), nearest.Points[0], nearest.Segments);

                                // Branches that continue straight on with zero turn are dropped,
                                // keeping the four lists aligned; the backward loop keeps the
                                // indices valid.
                                for (int j = angles.Count - 1; j > -1; j--)
                                {
                                    if (!Compare.ZR(angles[j])) continue;
                                    nearest.Points.RemoveAt(j);
                                    nearest.Segments.RemoveAt(j);
                                    nearest.Distances.RemoveAt(j);
                                    angles.RemoveAt(j);
                                }

                                // Needs a branch with a non-negative turn; lastStep receives the
                                // longest such branch and becomes the next candidate in mode 1.
                                if (TrySelectSegmentAtMaxAngle(angles, nearest, ref lastStep))
                                {
                                    // If the crossing point lies 90 degrees or more off the
                                    // candidate as seen from its far end, the step goes to that
                                    // far end instead.
                                    if (!IsWithinRightAngle(candidateSegment, nearest.Points[0], commonPoint))
                                    {
                                        nearest.Points[0] = GetOppositePoint(commonPoint, candidateSegment);
                                    }
                                    searchMode = 1;
                                    lineSegment = new LineSegment(commonPoint, nearest.Points[0]);
                                    resultLinedSegmentList.Add(lineSegment);
                                    commonPoint = nearest.Points[0];
                                    found = true;
                                }
                            } while (intersections.Segments.Count > 0 && !found);
                        }

                        // Only collinear continuations are kept here, because angles that are not
                        // zero are removed, so lastStep becomes the longest straight extension. It
                        // is redrawn from the current point to that extension's far end, and
                        // nothing is added to the outline. iteration is decremented, so this pass
                        // does not count toward the limit.
                        if (!found && overlaps.Segments.Count > 0)
                        {
                            var overlapSegment = new LineSegment(commonPoint, overlaps.Points[0]);
                            angles = GetAnglesToSegments(overlapSegment, overlaps.Points[0], overlaps.Segments);

                            for (int j = angles.Count - 1; j > -1; j--)
                            {
                                if (!Compare.NZ(angles[j])) continue;
                                overlaps.Points.RemoveAt(j);
                                overlaps.Segments.RemoveAt(j);
                                angles.RemoveAt(j);
                            }

                            if (TrySelectSegmentAtMaxAngle(angles, overlaps, ref lastStep))
                            {
                                searchMode = 1;
                                var lastStepEnd = GetOppositePoint(overlaps.Points[0], lastStep);
                                lastStep = new LineSegment(commonPoint, lastStepEnd);
                                iteration--;
                                found = true;
                            }
                        }

                        // Neither a crossing nor an overlap applied, so the whole candidate
                        // becomes the next edge.
                        if (!found)
                        {
                            searchMode = 0;
                            lineSegment = candidateSegment;
                            resultLinedSegmentList.Add(lineSegment);
                            commonPoint = GetOtherEndPoint(lineSegment, commonPoint);
                        }

                        // Cleared for the next pass.
                        found = false;
                    }

                    // Guards against an endless walk: with 10 segments, for example, the exception
                    // is thrown once iteration reaches 21.
                    iteration++;
                    if (iteration > 2 * segmentList.Count) throw new ShapeException(StringResolver.LookupString(84252));

                    // Reaching endPoint closes the outline. Returning to startPoint is tolerated
                    // only while iteration is at most 2 after its increment, that is during the
                    // first two passes; later it ends the walk without reaching endPoint.
                    if (Geo.CompareTwoPoints2D(commonPoint, endPoint))
                        goOn = false;
                    else if (Geo.CompareTwoPoints2D(commonPoint, startPoint))
                        goOn = iteration <= 2;
                    else
                        goOn = true;
                } while (goOn);

                return resultLinedSegmentList;
            }

            /// <summary>
            /// Collects all endpoints, drops 2D duplicates, and lets Geo.ConvexHull reduce the list
            /// in place to the hull vertices; callers treat the resulting order as the hull's edge
            /// order.
            /// </summary>
            public static List<Point> GetConvexHullPoints(List<LineSegment> lineSegmentList)
            {
                List<Point> pointList = new List<Point>();
                foreach (LineSegment lineSegment in lineSegmentList)
                {
                    pointList.Add(lineSegment.Point1);
                    pointList.Add(lineSegment.Point2);
                }

                RemoveDuplicatePoints(pointList);
                Geo.ConvexHull(ref pointList, false);

                return pointList;
            }

            /// <summary>
            /// maxLength starts at 0 and only a strictly greater length replaces it, so the first
            /// of equally long segments is kept. Callers pass lists that GetSegmentsWithMaxAngle or
            /// TrySelectSegmentAtMaxAngle have filled with at least one entry.
            /// </summary>
            private static LineSegment GetLongestSegment(List<LineSegment> lineSegmentList)
            {
                double maxLength = 0;
                int indexOfMaxLength = -1;

                for (int i = 0; i < lineSegmentList.Count; i++)
                {
                    double actualDistance = Geo.GetDistanceBeetveenTwoPoints2D(lineSegmentList[i].Point1, lineSegmentList[i].Point2);

                    if (!Compare.GT(actualDistance, maxLength)) continue;
                    maxLength = actualDistance;
                    indexOfMaxLength = i;
                }

                return lineSegmentList[indexOfMaxLength];
            }

            /// <summary>
            /// maxAngle starts at -1, so a branch can be chosen only if some angle is at least 0;
            /// otherwise the method returns false. The ref segment is replaced by an empty
            /// LineSegment before the search, even when false is returned. Among the angles equal
            /// to the maximum, the longest segment is returned.
            /// </summary>
            private static bool TrySelectSegmentAtMaxAngle(List<double> angles, ClipResult clipResult, ref LineSegment lineSegment)
            {
                List<LineSegment> tempMaxAngleLineSegments = new List<LineSegment>();

                lineSegment = new LineSegment();
                double maxAngle = -1;
                int indexOfMaxAngle = -1;

                for (int i = 0; i < angles.Count; i++)
                {
                    if (!Compare.GT(angles[i], maxAngle)) continue;
                    maxAngle = angles[i];
                    indexOfMaxAngle = i;
                }

                if (Compare.LT(maxAngle, 0)) return false;

                for (int i = indexOfMaxAngle; i < clipResult.Segments.Count; i++)
                {
                    if (Compare.EQ(angles[i], maxAngle))
                    {
                        tempMaxAngleLineSegments.Add(clipResult.Segments[i]);
                    }
                }

                lineSegment = GetLongestSegment(tempMaxAngleLineSegments);
                return true;
            }

            /// <summary>
            /// For segments in the XY plane the turn helpers return values from -180 to 180, so any
            /// angle exceeds -181. It stays at -181 only when angles is empty, which raises
            /// ShapeException. Earlier indices are all smaller, so ties are gathered from the first
            /// maximum onward; angles -90, 45, 45, for example, select the second and third
            /// segments.
            /// </summary>
            private static List<LineSegment> GetSegmentsWithMaxAngle(List<LineSegment> lineSegmentList, List<double> angles)
            {
                List<LineSegment> maxAngleLineSegmentList = new List<LineSegment>();
                double maxAngle = -181;
                int indexOfMaxAngle = -1;
                for (int i = 0; i < angles.Count; i++)
                {
                    if (Compare.GT(angles[i], maxAngle))
                    {
                        maxAngle = angles[i];
                        indexOfMaxAngle = i;
                    }
                }

                if (Compare.EQ(maxAngle, -181))
                {
                    throw new ShapeException(StringResolver.LookupString(84270));
                }

                for (int i = indexOfMaxAngle; i < lineSegmentList.Count; i++)
                {
                    if (!Compare.EQ(angles[i], maxAngle)) continue;
                    maxAngleLineSegmentList.Add(lineSegmentList[i]);
                }

                return maxAngleLineSegmentList;
            }

            /// <summary>
            /// Moves every entry whose distance equals the given one from clipResult into a new
            /// result, keeping the three lists parallel. i is decremented after each removal so the
            /// next entry is not skipped.
            /// </summary>
            private static ClipResult ExtractByDistance(ClipResult clipResult, double distance)
            {
                ClipResult result = new ClipResult();

                for (int i = 0; i < clipResult.Distances.Count; i++)
                {
                    if (!Compare.EQ(clipResult.Distances[i], distance)) continue;
                    result.Distances.Add(clipResult.Distances[i]);
                    result.Points.Add(clipResult.Points[i]);
                    result.Segments.Add(clipResult.Segments[i]);
                    clipResult.Distances.RemoveAt(i);
                    clipResult.Points.RemoveAt(i);
                    clipResult.Segments.RemoveAt(i);
                    i--;
                }

                return result;
            }

            /// <summary>
            /// Expects at least one distance. BuildOutline calls it only while intersections has
            /// segments, and GetIntersections fills all three lists together.
            /// </summary>
            private static double GetMinDistance(ClipResult clipResult)
            {
                double min = clipResult.Distances[0];
                foreach (var distance in clipResult.Distances)
                {
                    if (!Compare.LT(distance, min)) continue;
                    min = distance;
                }

                return min;
            }

            /// <summary>
            /// Returns right after removing the found segment, so the foreach never continues over
            /// the changed list.
            /// </summary>
            private static bool TakeSegmentAtPoint(List<LineSegment> lineSegmentList, Point point, ref LineSegment lineSegment)
            {
                foreach (LineSegment segment in lineSegmentList)
                {
                    if (Geo.CompareTwoPoints2D(point, segment.Point1) || Geo.CompareTwoPoints2D(point, segment.Point2))
                    {
                        lineSegment = segment;
                        lineSegmentList.Remove(segment);
                        return true;
                    }
                }

                return false;
            }

            /// <summary>
            /// Unlike GetSegmentsTouchingPoint, an empty result is an error here: the
            /// ShapeException message includes the point's X and Y.
            /// </summary>
            private static List<LineSegment> GetSegmentsAtPoint(Point commonPoint, List<LineSegment> lineSegmentList)
            {
                List<LineSegment> linesConnectedToCommonPoint = new List<LineSegment>();

                for (int i = 0; i < lineSegmentList.Count; i++)
                {
                    if (Geo.CompareTwoPoints2D(commonPoint, lineSegmentList[i].Point1) ||
                        Geo.CompareTwoPoints2D(commonPoint, lineSegmentList[i].Point2))
                    {
                        linesConnectedToCommonPoint.Add(lineSegmentList[i]);
                    }
                }

                if (linesConnectedToCommonPoint.Count == 0)
                {
                    throw new ShapeException(StringResolver.LookupString(84291) + commonPoint.X.ToString() + StringResolver.LookupString(84333) + commonPoint.Y.ToString());
                }

                return linesConnectedToCommonPoint;
            }

            /// <summary>
            /// Same rule as GetOtherEndPoint: Point1 is returned when the point matches neither
            /// end.
            /// </summary>
            private static Point GetOppositePoint(Point point, LineSegment lineSegment)
            {
                return Geo.CompareTwoPoints2D(lineSegment.Point1, point) ? lineSegment.Point2 : lineSegment.Point1;
            }

            /// <summary>
            /// Tests the segment from commonPoint to the candidate's far end against every segment.
            /// A two-point result is reduced or adjusted first. If the test segment ends strictly
            /// inside a collinear segment, the two halves from that end go into overlaps. A single
            /// hit on a segment that has neither commonPoint nor the far end as an endpoint, and
            /// that passes IsValidTurn, is recorded with its distance from commonPoint.
            /// </summary>
            private static ClipResult GetIntersections(List<LineSegment> lineSegmentList, LineSegment candidateSegment, Point commonPoint, ref ClipResult overlaps)
            {
                List<Point> resultPoint = new List<Point>();
                ClipResult result = new ClipResult();
                // overlaps is replaced on every call, so entries from an earlier call never carry
                // over; its Distances list is left empty.
                overlaps = new ClipResult();
                Point otherPoint = GetOppositePoint(commonPoint, candidateSegment);
                LineSegment testSegment = new LineSegment(commonPoint, otherPoint);

                foreach (LineSegment lineSegment in lineSegmentList)
                {
                    if (!Intersect.IntersectLineSegmentToLineSegment2D(testSegment, lineSegment, ref resultPoint, true)) continue;

                    if (resultPoint.Count > 1)
                    {
                        double angle = GetAngleInDegrees(new Vector(testSegment.Point2 - testSegment.Point1),
                                                         new Vector(lineSegment.Point2 - lineSegment.Point1));
                        // For directions that are not parallel, only one of the two points is
                        // kept, preferring an endpoint of either segment: the second point if it
                        // is one, otherwise the first if that is one.
                        if (IsOblique(angle))
                        {
                            if (Geo.CompareTwoPoints2D(resultPoint[1], testSegment.Point1) || Geo.CompareTwoPoints2D(resultPoint[1], testSegment.Point2)
                                || Geo.CompareTwoPoints2D(resultPoint[1], lineSegment.Point1) || Geo.CompareTwoPoints2D(resultPoint[1], lineSegment.Point2))
                            {
                                resultPoint.Remove(resultPoint[0]);
                            }
                            else if (Geo.CompareTwoPoints2D(resultPoint[0], testSegment.Point1) || Geo.CompareTwoPoints2D(resultPoint[0], testSegment.Point2)
                                || Geo.CompareTwoPoints2D(resultPoint[0], lineSegment.Point1) || Geo.CompareTwoPoints2D(resultPoint[0], lineSegment.Point2))
                            {
                                resultPoint.Remove(resultPoint[1]);
                            }
                        }
                        else if (Geo.CompareTwoPoints2D(resultPoint[1], otherPoint) && (!Geo.CompareTwoPoints2D(resultPoint[1], lineSegment.Point1) && !Geo.CompareTwoPoints2D(resultPoint[1], lineSegment.Point2)))
                        {
                            // Parallel case where the second point is the far end but not an end
                            // of the other segment. p is the other segment's end lying in the test
                            // direction, which is Point2 when the directions agree. p replaces the
                            // second point when it is nearer to the first point than the far end
                            // is.
                            var length1 = Geo.GetDistanceBeetveenTwoPoints2D(resultPoint[0], testSegment.Point2);
                            var p = Compare.ZR(angle) ? lineSegment.Point2 : lineSegment.Point1;
                            var length2 = Geo.GetDistanceBeetveenTwoPoints2D(resultPoint[0], p);
                            if (Compare.LT(length2, length1))
                            {
                                resultPoint[1] = p;
                            }
                        }

                        // If the far end still lies strictly inside the other segment after that
                        // adjustment, two overlap entries are made at the far end, one toward each
                        // end of the segment.
                        if (resultPoint.Count != 1 && (Geo.CompareTwoPoints2D(resultPoint[1], otherPoint) && (!Geo.CompareTwoPoints2D(resultPoint[1], lineSegment.Point1) && !Geo.CompareTwoPoints2D(resultPoint[1], lineSegment.Point2))))
                        {
                            overlaps.Points.Add(otherPoint);
                            overlaps.Segments.Add(new LineSegment(otherPoint, lineSegment.Point1));
                            overlaps.Points.Add(otherPoint);
                            overlaps.Segments.Add(new LineSegment(otherPoint, lineSegment.Point2));
                        }
                    }

                    if (resultPoint.Count == 1 && IsNotEndPoint(lineSegment, commonPoint) && IsNotEndPoint(lineSegment, otherPoint) &&
                        IsValidTurn(testSegment, resultPoint[0], lineSegment))
                    {
                        // A hit at an end of the crossed segment keeps the segment whole;
                        // otherwise both halves from the hit point are recorded, each with the
                        // same point and distance.
                        if (Geo.CompareTwoPoints2D(resultPoint[0], lineSegment.Point1) || Geo.CompareTwoPoints2D(resultPoint[0], lineSegment.Point2))
                        {
                            result.Segments.Add(lineSegment);
                            result.Points.Add(resultPoint[0]);
                            result.Distances.Add(Geo.GetDistanceBeetveenTwoPoints2D(commonPoint, resultPoint[0]));
                        }
                        else
                        {
                            result.Segments.Add(new LineSegment(resultPoint[0], lineSegment.Point1));
                            result.Points.Add(resultPoint[0]);
                            result.Distances.Add(Geo.GetDistanceBeetveenTwoPoints2D(commonPoint, resultPoint[0]));
                            result.Segments.Add(new LineSegment(resultPoint[0], lineSegment.Point2));
                            result.Points.Add(resultPoint[0]);
                            result.Distances.Add(Geo.GetDistanceBeetveenTwoPoints2D(commonPoint, resultPoint[0]));
                        }
                    }
                }

                return result;
            }

            /// <summary>
            /// Lists the segments that can follow the current segment at commonPoint. A segment
            /// meeting the current segment in one point qualifies if it touches commonPoint. An
            /// overlap whose second point is commonPoint, lying strictly inside the other segment,
            /// contributes both halves from commonPoint. A segment with no reported intersection
            /// still qualifies when exactly one of its ends is commonPoint.
            /// </summary>
            private static List<LineSegment> GetCandidateSegments(List<LineSegment> lineSegmentList, LineSegment lineSegment, Point commonPoint)
            {
                List<Point> resultPoint = new List<Point>();
                List<LineSegment> candidates = new List<LineSegment>();
                Point otherPoint = GetOppositePoint(commonPoint, lineSegment);
                LineSegment testSegment = new LineSegment(otherPoint, commonPoint);

                foreach (LineSegment segment in lineSegmentList)
                {
                    if (Intersect.IntersectLineSegmentToLineSegment2D(testSegment, segment, ref resultPoint, true))
                    {
                        if (!IsNotEndPoint(segment, commonPoint) && resultPoint.Count == 1)
                        {
                            candidates.Add(segment);
                        }
                        else if (resultPoint.Count > 1 && (Geo.CompareTwoPoints2D(resultPoint[1], commonPoint) && (!Geo.CompareTwoPoints2D(resultPoint[1], segment.Point1) && !Geo.CompareTwoPoints2D(resultPoint[1], segment.Point2))))
                        {
                            candidates.Add(new LineSegment(commonPoint, segment.Point1));
                            candidates.Add(new LineSegment(commonPoint, segment.Point2));
                        }
                        continue;
                    }

                    if ((Geo.CompareTwoPoints2D(commonPoint, segment.Point1) && !Geo.CompareTwoPoints2D(commonPoint, segment.Point2)) ||
                        (Geo.CompareTwoPoints2D(commonPoint, segment.Point2) && !Geo.CompareTwoPoints2D(commonPoint, segment.Point1)))
                    {
                        candidates.Add(segment);
                    }
                }

                return candidates;
            }

            /// <summary>
            /// Takes the unsigned angle from Vector.GetAngleBetween in degrees and maps it to 360
            /// minus itself when the normalised cross product has a positive Y. For vectors in the
            /// XY plane the cross product lies along Z, so the angle is returned unchanged, between
            /// 0 and 180.
            /// </summary>
            private static double GetAngleInDegrees(Vector vector1, Vector vector2)
            {
                var angle = vector1.GetAngleBetween(vector2) * Constants.RAD_TO_DEG;
                var normal = vector1.GetNormal().Cross(vector2.GetNormal()).GetNormal();
                if (!Compare.GT(normal.Y, 0)) return angle;
                angle = 360 - angle;
                return angle;
            }

            /// <summary>
            /// True unless Compare judges the angle equal to 0 or 180, that is unless the
            /// directions are parallel.
            /// </summary>
            private static bool IsOblique(double angle)
            {
                return Compare.NZ(angle) && Compare.NE(angle, 180);
            }

            /// <summary>
            /// Measures, at the candidate's far end, the angle between the directions to
            /// commonPoint and to point. A point on the segment gives 0 and true; a point beyond
            /// the far end on its extension gives 180 and false.
            /// </summary>
            private static bool IsWithinRightAngle(LineSegment lineSegment, Point point, Point commonPoint)
            {
                bool result = true;
                var otherPoint = GetOppositePoint(commonPoint, lineSegment);
                var vector1 = new Vector(commonPoint - otherPoint);
                var vector2 = new Vector(point - otherPoint);
                var angle = GetAngleInDegrees(vector1, vector2);
                if (Compare.GE(angle, 90))
                    result = false;
                return result;
            }

            /// <summary>
            /// Returns true at once when crossPoint lies in the main segment's direction from its
            /// start, giving angle 0. Otherwise the signed turn from the main direction to the
            /// crossing segment's end away from crossPoint must lie strictly between 0 and 90
            /// degrees.
            /// </summary>
            private static bool IsValidTurn(LineSegment mainSegment, Point crossPoint, LineSegment crossingSegment)
            {
                var isValid = true;
                var vector1 = new Vector(mainSegment.Point2 - mainSegment.Point1);
                var vector2 = new Vector(crossPoint - mainSegment.Point1);
                var angle = GetAngleInDegrees(vector1, vector2);
                var point = GetOppositePoint(crossPoint, crossingSegment);
                var orth = new Vector(vector1.Y, -vector1.X, 0);
                if (!Compare.GT(angle, 0)) return isValid;

                vector2 = new Vector(point - crossPoint);
                var orthAngle = GetAngleInDegrees(orth, vector2);
                var angle2 = GetAngleInDegrees(vector1, vector2);
                angle = Compare.LE(orthAngle, 90) ? angle2 * -1 : angle2;

                if (Compare.LE(angle, 0) || Compare.GE(angle, 90))
                {
                    isValid = false;
                }
                return isValid;
            }

            private static bool IsNotEndPoint(LineSegment lineSegment, Point point)
            {
                return !Geo.CompareTwoPoints2D(point, lineSegment.Point1) && !Geo.CompareTwoPoints2D(point, lineSegment.Point2);
            }

            /// <summary>
            /// Keeps the first occurrence of each 2D-equal point; taking IList lets it serve both
            /// List&lt;Point&gt; and ArrayList.
            /// </summary>
            private static void RemoveDuplicatePoints(IList list)
            {
                for (int i = 0; i < list.Count; i++)
                {
                    for (int j = list.Count - 1; j > i; j--)
                    {
                        if (Geo.CompareTwoPoints2D((Point)list[i], (Point)list[j]))
                        {
                            list.RemoveAt(j);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Three parallel lists, where entry i of Points, Segments and Distances describes one hit.
        /// Overlap results fill only Points and Segments.
        /// </summary>
        private class ClipResult
        {
            public ClipResult()
            {
                Points = new List<Point>();
                Segments = new List<LineSegment>();
                Distances = new List<double>();
            }

            public List<double> Distances { get; set; }
            public List<Point> Points { get; set; }
            public List<LineSegment> Segments { get; set; }
        }

        /// <summary>
        /// Signals that tracing cannot continue; processingProjectedShapePolygonList turns it into
        /// a false result.
        /// </summary>
        private class ShapeException : Exception
        {
            public ShapeException(string message)
                : base(message)
            {

            }
        }
    }
}
