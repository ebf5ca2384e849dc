/*
 * Tekla Structures plugin that has the user pick one part and two points, then adds two
 * clamp-shaped surface treatments on that part's top face and, if requested, pairs of rectangular
 * boolean cuts next to each clamp. DefineInput collects the picks, Run asks the pelnovel security
 * object for permission, re-reads the inputs through ClampSettings, and calls CreateClampingTool
 * only when they are valid. CreateClampingTool switches to the selected part's coordinate system,
 * builds both clamp contours according to ClampsPosition, and always ends the plane in a finally
 * block. In mode 1 the contours are shifted along X away from existing cuts, falling back to
 * contours at the picked points if a shifted contour leaves the top face.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Tekla.Structures;
using Tekla.Structures.Model;
using Tekla.Structures.Model.UI;
using Tekla.Structures.Plugins;
using Tekla.Structures.Geometry3d;
using pelnovel;
using Tekla.Structures.Datatype;

namespace NortaRel
{
    [Plugin("NortaRel")]
    [PluginUserInterface("NortaRel.CSClampingtoolNetm118")]
    [InputObjectDependency(PluginBase.InputObjectDependency.NOT_DEPENDENT)]
    public class CSClampingtoolNetm118Plugin : PluginBase
    {
        #region Fields
        /// <summary>
        /// Built once in the constructor from the dialog data and this plugin; every part, point,
        /// dimension and treatment value used below is read from it after ReadInputs has run.
        /// </summary>
        private readonly ClampSettings settings;
        public pelnovel.CSLocalization CSLocalization { get; set; }
        public Tekla.Structures.Model.Model Model { get; set; }
        #endregion

        #region Constructor
        public CSClampingtoolNetm118Plugin(PluginData data)
        {
            Model = new Tekla.Structures.Model.Model();
            settings = new ClampSettings(this, data);
            // The localization language is fixed to English, whatever the model's language is.
            CSLocalization = new pelnovel.CSLocalization(Tekla.Structures.LanguageEnum.EN);
        }

        #endregion

        #region Overrides
        /// <summary>
        /// Runs interactively: the user picks one part and then exactly two points. The definitions
        /// are added in a fixed order, the part identifier first and the point ArrayList second,
        /// and ReadInputs receives that same list.
        /// </summary>
        public override List<InputDefinition> DefineInput()
        {
            List<InputDefinition> input = new List<InputDefinition>();
            Picker picker = new Picker();

            ModelObject pickedPart = picker.PickObject(Picker.PickObjectEnum.PICK_ONE_PART); // Pick a part
            input.Add(new InputDefinition(pickedPart.Identifier));
            ArrayList picked_points = picker.PickPoints(Picker.PickPointEnum.PICK_TWO_POINTS); // Pick two points (two clamps)
            input.Add(new InputDefinition(picked_points));

            this.settings.ReadInputs(input);

            return input;
        }

        /// <summary>
        /// Returns false only when an exception escapes. It returns true when permission is refused
        /// or the inputs are invalid, even though nothing is created in those cases.
        /// </summary>
        public override bool Run(List<InputDefinition> input)
        {
            try
            {
                pelnovel.Security security = pelnovel.Security.GetInstance();
                security.SecretProgramNameString = "CS_Lifting_" + "clamps_" + "Net_m118";
                security.SecretVersionNumberString = "200.1.2012";
                // Everything below, including the model changes, runs only when this call returns
                // true.
                bool gdp_return = security.ObtainPermission(true);

                if (gdp_return == true)
                {
                    // A temporary beam is inserted at the origin and deleted straight away, before
                    // any clamp object is created, so it leaves nothing in the model.
                    Beam bolt_my_dummy = new Beam();
                    bolt_my_dummy.Class = "4";
                    bolt_my_dummy.StartPoint = new Point(0, 0, 0);
                    bolt_my_dummy.EndPoint = new Point(10, 0, 0);
                    bolt_my_dummy.Profile.ProfileString = "IPE80";
                    bolt_my_dummy.Insert();
                    bolt_my_dummy.Delete();

                    // Reads the settings again from the list passed to Run, so the geometry is
                    // built from the stored input definitions.
                    this.settings.ReadInputs(input);

                    if (this.settings.IsInputValid == true)
                    {
                        this.CreateClampingTool();
                    }
                }
            }
            catch (Exception e)
            {
                // The exception text is thrown away; the only sign of failure is the false return
                // value.
                e.ToString();
                return false;
            }
            return true;
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Works out the two clamp contours for the selected part and inserts them, together with
        /// the optional side cuts. The work plane stays active for the whole calculation so that
        /// contours, picked points and centre of gravity are all in the same system.
        /// </summary>
        private void CreateClampingTool()
        {
            Point element_cog = Tools.GetCOG(this.settings.SelectedPart);

            // Calculate Clamping Tool Points
            SetPlane workPlane = new SetPlane(this.settings.ModelInstance);
            Point[] points = new Point[]
            {
                element_cog,
                this.settings.StartPoint,
                this.settings.EndPoint
            };
            // The centre of gravity and both picked points are registered with the plane handler
            // before Begin, so the handler manages them together with the change of plane.
            workPlane.Add(points);

            // The part's own coordinate system is passed to Begin, so the X comparisons made later
            // are X in that system.
            CoordinateSystem olddcs = this.settings.SelectedPart.GetCoordinateSystem(); //store old coordinate system

            // Set the new work plane
            workPlane.Begin(olddcs);

            try
            {
                //solid of the plate with booleans of other plates on it
                Solid solid = this.settings.SelectedPart.GetSolid();
                List<List<Point>> main_contours = PListOfcontoursOnXZPlane(this.settings.SelectedPart.GetBooleans(), solid.MaximumPoint.Y);

                List<Point> top_contour = Tools.GetTopFace(this.settings.SelectedPart); //Top face contour
                //Clamping
                List<Point> part1, part2;
                // Mode 0 centres one clamp on each picked point, with a zero offset.
                if (this.settings.ClampsPosition == 0) //Clamped big ends to big ends and small ends to small ends
                {
                    part1 = Tools.GetClampContour(top_contour, this.settings.StartPoint, 0, this.settings.ClampingLength, this.settings.ClampingWidth, this.settings.ClampingMidLength);
                    part2 = Tools.GetClampContour(top_contour, this.settings.EndPoint, 0, this.settings.ClampingLength, this.settings.ClampingWidth, this.settings.ClampingMidLength);
                }
                else if (this.settings.ClampsPosition == 1) //Clamping from other side
                {
                    double distanceA, distanceB;
                    distanceA = this.settings.StartPoint.X - element_cog.X;
                    distanceB = this.settings.EndPoint.X - element_cog.X;
                    // Each picked point is mirrored in X about the centre of gravity and given the
                    // other point's Y and Z. For example, with cog.X 1000, Start.X 400 and End.X
                    // 1500, distanceA is -600 and distanceB is 500, so part1p.X is 1600 and
                    // part2p.X is 500.
                    Point part1p = new Point(element_cog.X - distanceA, this.settings.EndPoint.Y, this.settings.EndPoint.Z);
                    Point part2p = new Point(element_cog.X - distanceB, this.settings.StartPoint.Y, this.settings.StartPoint.Z);
                    Point clamp_position_a = Tools.GetMiddlePoint(this.settings.StartPoint, part2p);
                    Point clamp_position_b = Tools.GetMiddlePoint(this.settings.EndPoint, part1p);

                    //Contours of the boolean parts
                    List<List<Point>> boolean_contours = PListOfBooleansOnXZPlane(top_contour);

                    part1 = Tools.GetClampContour(top_contour, clamp_position_a, 0, this.settings.ClampingLength, this.settings.ClampingWidth, this.settings.ClampingMidLength);
                    part2 = Tools.GetClampContour(top_contour, clamp_position_b, 0, this.settings.ClampingLength, this.settings.ClampingWidth, this.settings.ClampingMidLength);
                    AnalyzeSelfintersectionAndBooleans(ref part1, ref part2, boolean_contours, element_cog, top_contour);
                }
                else
                {
                    // Any other mode value centres both clamps on the centre of gravity, with
                    // offsets of plus and minus half the fixed distance. For example, a
                    // FixedDistance of 2000 gives offsets of +1000 and -1000.
                    part1 = Tools.GetClampContour(top_contour, element_cog, this.settings.FixedDistance / 2, this.settings.ClampingLength, this.settings.ClampingWidth, this.settings.ClampingMidLength);
                    part2 = Tools.GetClampContour(top_contour, element_cog, -this.settings.FixedDistance / 2, this.settings.ClampingLength, this.settings.ClampingWidth, this.settings.ClampingMidLength);
                }
                InsertCTPlate(part1);
                InsertCTPlate(part2);

                // The side cuts are built from the final clamp contours, so they follow any shift
                // made in mode 1.
                if (this.settings.SideHoleCreate)
                {
                    InsertSideHoles(part1);
                    InsertSideHoles(part2);
                }
            }
            finally
            {
                // Runs even when an exception is thrown, so the part coordinate system does not
                // stay active; the exception then reaches Run, which returns false.
                workPlane.End(); // End
            }
        }

        /// <summary>
        /// Adds two pairs of rectangular cuts per clamp: one pair starts at contour corner 0 and
        /// the other at corner 5. The method indexes up to points[6], so contours with six or fewer
        /// points are skipped.
        /// </summary>
        private void InsertSideHoles(List<Point> points)
        {
            #region First saddle
            if (points.Count <= 6)
            {
                return;
            }
             
            // point vector
            Vector pointVector = new Vector(points[points.Count - 1] - points[0]);
            // vector for saddle width
            Vector widthVector = new Vector(points[1] - points[0]);
 
            // Normalize rescales the vector in place, so the first corner sits 50 units from
            // points[0] in the direction of the contour's last point.
            pointVector.Normalize(50);
            widthVector.Normalize(this.settings.SideHoleWidth);

            // Saddle (relative to the geometry extends)
            List<Point> listP = new List<Point>();
            listP.Add(points[0] + pointVector);
            // The vector is rescaled after the first corner has been placed, so the 50-unit inset
            // applies only to that corner, and the rectangle is SideHoleLength by SideHoleWidth.
            pointVector.Normalize(this.settings.SideHoleLength);
            listP.Add(listP[0] + widthVector);
            listP.Add(listP[0] + widthVector + pointVector);
            listP.Add(listP[0] + pointVector);
            InsertSaddle(listP);

            // Saddle is copied to the next position
            pointVector.Normalize(this.settings.SideHoleDistance + this.settings.SideHoleLength);
            for (int i = 0; i < listP.Count; i++)
            {
                listP[i] += pointVector;
            }
            InsertSaddle(listP);
            #endregion

            #region Second saddle
            // The second pair runs from corner 5 towards corner 6 and is widened towards corner 4.
            pointVector = new Vector(points[6] - points[5]);
            widthVector = new Vector(points[4] - points[5]);
 
            pointVector.Normalize(50);
            widthVector.Normalize(this.settings.SideHoleWidth);

            listP.Clear();
            listP.Add(points[5] + pointVector);
            pointVector.Normalize(this.settings.SideHoleLength);
            listP.Add(listP[0] + widthVector);
            listP.Add(listP[0] + widthVector + pointVector);
            listP.Add(listP[0] + pointVector);
            // Reversing the list flips the corner order relative to the first pair.
            listP.Reverse();

            InsertSaddle(listP);

            pointVector.Normalize(this.settings.SideHoleDistance + this.settings.SideHoleLength);
            for (int i = 0; i < listP.Count; i++)
            {
                listP[i] += pointVector;
            }
            InsertSaddle(listP);
            #endregion
        }

        /// <summary>
        /// Creates one cut in the selected part from a rectangle, using a temporary contour plate
        /// as the cutting body.
        /// </summary>
        private void InsertSaddle(List<Point> points)
        {
            ContourPlate saddle = new ContourPlate();
            foreach (Point p in points)
            {
                saddle.AddContourPoint(new ContourPoint(p, null));
            }
            // The plate profile string is the depth value, with any comma decimal separator
            // replaced by a dot.
            saddle.Profile.ProfileString = this.settings.SideHoleDepth.ToString().Replace(",", ".");
            saddle.Class = "4";
            saddle.Position.Depth = Position.DepthEnum.FRONT;
            saddle.Insert();

            BooleanPart part = new BooleanPart();
            part.OperativePart = saddle;
            part.Father = settings.SelectedPart;
            part.Insert();
            // The tag value 1 marks this cut as a side cut, so PListOfBooleansOnXZPlane leaves it
            // out of the clamp collision check.
            part.SetUserProperty("SPR_tag", 1);
            // The cutting plate is deleted only after the boolean has been inserted.
            saddle.Delete();
        }

        /// <summary>
        /// Clamping contour offset to avoid intersecctions with other geometry
        /// </summary>
        /// <param name="part1">Saddle 1 contour</param>
        /// <param name="part2">Saddle 2 contour</param>
        /// <param name="booleanContourList">Boolean parts contours (2D!!)</param>
        /// <param name="clampPositionSource">Clamp 1 initial position</param>
        /// <param name="topFace">Top face</param>
        private void AnalyzeSelfintersectionAndBooleans(ref List<Point> part1, ref List<Point> part2, List<List<Point>> booleanContourList, Point clampPositionSource, List<Point> topFace)
        {
            PolygonOperation polygonOperation = new PolygonOperation();
            // The contours and their bounding boxes are captured on entry, so every offset is
            // measured from, and applied to, the contours as they were when this call started.
            List<Point> referencePointListPart1 = part1;

            List<Point> referencePointListPart2 = part2;
            Point minPart2, maxPart2; //Boundary box
            Tools.GetMinMax(referencePointListPart2, out minPart2, out maxPart2);

            Point minPart1, maxPart1;
            Tools.GetMinMax(referencePointListPart1, out minPart1, out maxPart1);

            //Compare points with every boolean contour from booleanContourList
            foreach (List<Point> item in booleanContourList)
            {
                // The two comparisons are made before either contour is moved in this pass.
                PolygonOperation.ComparePolygonTypeEnum resultPart1 = polygonOperation.CsCmpTwoPolygons(item,part1);
                PolygonOperation.ComparePolygonTypeEnum resultPart2 = polygonOperation.CsCmpTwoPolygons(item, part2);

                Point boolMin, boolMax; //Min and max point of the boolean part
                Tools.GetMinMax(item, out boolMin, out boolMax);
                // Picks the side to push towards, based on which X edge of the cut is nearer the
                // source point. For example, a cut spanning X 950 to 1300 with the source at 1000
                // gives 50 < 300, so the clamp is pushed past 1300.
                bool compareByMin = Compare.LT(Math.Abs(boolMin.X - clampPositionSource.X), Math.Abs(boolMax.X - clampPositionSource.X));

                // Cut contours with two points or fewer are ignored, and so are cuts that the
                // comparison reports as fully outside the clamp.
                if (resultPart1 != PolygonOperation.ComparePolygonTypeEnum.POL_OUTSIDE && item.Count > 2)
                {
                    Vector offsetVector;
                    if (compareByMin)
                    {
                        //Intersection on left side of the clamp point
                        offsetVector = new Vector(boolMax.X - minPart1.X + 1, 0, 0);
                    }
                    else
                    {
                        //Intersection on right side of the clamp point
                        offsetVector = new Vector(boolMin.X - maxPart1.X - 1, 0, 0);
                    }
                    if (Compare.NZ(offsetVector.GetLength()))
                    {
                        part1 = Tools.MovePolygon(referencePointListPart1, offsetVector);
                        part2 = Tools.MovePolygon(referencePointListPart2, offsetVector * -1);
                        // The other clamp always moves by the opposite offset. The check then runs
                        // again on the moved pair, and the break stops the loop from going on with
                        // results that no longer match the contours.
                        AnalyzeSelfintersectionAndBooleans(ref part1, ref part2, booleanContourList, clampPositionSource, topFace);
                        break;
                    }
                }
                if (resultPart2 != PolygonOperation.ComparePolygonTypeEnum.POL_OUTSIDE && item.Count > 2)
                {
                    Vector offsetVector;
                    if (compareByMin)
                    {
                        //Intersection on left side of the clamp point
                        offsetVector = new Vector(boolMax.X - minPart2.X + 1, 0, 0);
                    }
                    else
                    {
                        //Intersection on right side of the clamp point
                        offsetVector = new Vector(boolMin.X - maxPart2.X - 1, 0, 0);
                    }
                    if (Compare.NZ(offsetVector.GetLength()))
                    {
                        part1 = Tools.MovePolygon(referencePointListPart1, offsetVector * -1);
                        part2 = Tools.MovePolygon(referencePointListPart2, offsetVector);
                        AnalyzeSelfintersectionAndBooleans(ref part1, ref part2, booleanContourList, clampPositionSource, topFace);
                        break;
                    }
                }
            }
            // This check also runs at every level of the recursion. If either clamp lies fully
            // outside the top face, both clamps go back to mode 0 placement at the picked points.
            if (polygonOperation.CsCmpTwoPolygons(topFace, part1) == PolygonOperation.ComparePolygonTypeEnum.POL_OUTSIDE
                || polygonOperation.CsCmpTwoPolygons(topFace, part2) == PolygonOperation.ComparePolygonTypeEnum.POL_OUTSIDE)
            {
                part1 = Tools.GetClampContour(topFace, this.settings.StartPoint, 0, this.settings.ClampingLength, this.settings.ClampingWidth, this.settings.ClampingMidLength);
                part2 = Tools.GetClampContour(topFace, this.settings.EndPoint, 0, this.settings.ClampingLength, this.settings.ClampingWidth, this.settings.ClampingMidLength);
            }
        }

        /// <summary>
        /// Offsets a closed contour by extendLength, moving each edge sideways and then joining
        /// neighbouring edges at the intersections of their lines. When extendLength is zero, the
        /// input list itself is returned.
        /// </summary>
        private List<Point> ExtendClampContour(List<Point> pointListP, double extendLength, bool selfintersectionPointsAdd)
        {
            List<Point> referencePointList = new List<Point>(pointListP.Count);
            List<LineSegment> referencePlaneList = new List<LineSegment>();

            // The probe distance used to decide which side of an edge counts as outward.
            const double tolerance = 2;
            bool extend = Compare.NZ(extendLength);
            if (!extend)
            {
                referencePointList = pointListP;
            }
            for (int i = 0; i < pointListP.Count && extend; i++)
            {
                int nextIndex = (i + 1) % pointListP.Count;
                Vector extendL = Geo.GetVectorLineSegment(pointListP[nextIndex], pointListP[i]);
                // Swapping X and Z and negating the new Z gives a direction at right angles to the
                // edge within the XZ plane; together with the edge direction, it sets up a local
                // plane for each edge.
                Vector pv = new Vector(extendL.Z, extendL.Y, extendL.X * -1);
                FindSelfintersection(pointListP, selfintersectionPointsAdd, tolerance, ref extendL, ref pv, i, nextIndex);
                SetPlane wp = new SetPlane(new Model());
                wp.Add(new Point[] { pointListP[i], pointListP[nextIndex] });
                wp.Begin(new Point(pointListP[i]), extendL, pv);
                // In the edge's local system both endpoints are moved by -extendLength in Y, which
                // shifts the whole edge sideways.
                Point a = new Point(pointListP[i].X, pointListP[i].Y - extendLength, pointListP[i].Z);
                Point b = new Point(pointListP[nextIndex].X, pointListP[nextIndex].Y - extendLength, pointListP[nextIndex].Z);
                wp.Add(new Point[] { a, b });
                wp.End();
                referencePlaneList.Add(new LineSegment(a, b));
            }
            for (int j = 0; j < referencePlaneList.Count; j++)
            {
                // The index wraps around, so the last offset edge is joined to the first one and
                // the polygon stays closed.
                int nextIndex = (j + 1) % referencePlaneList.Count;
                LineSegment l1 = Intersection.LineToLine(new Line(referencePlaneList[j]), new Line(referencePlaneList[nextIndex]));
                // No corner is added where LineToLine returns null, for example for parallel
                // neighbouring edges, so the result can have fewer points than the input.
                if (l1 != null && Geo.CompareTwoPoints3D(l1.Point1, l1.Point2))
                {
                    referencePointList.Add(new Point(l1.Point1));
                }
            }
            return referencePointList;

        }

        /// <summary>
        /// Flips the edge and perpendicular vectors when a test point just off the edge, on local
        /// -Y, lies inside the polygon. After the flip, the offset in ExtendClampContour moves that
        /// edge to the other side.
        /// </summary>
        private void FindSelfintersection(List<Point> pointListP, bool selfintersectionPointsSide, double tolerance, ref Vector extendV, ref Vector perpendicularV, int i, int nextIndex)
        {
            SetPlane wp1 = new SetPlane(new Model());
            wp1.Add(new Point[] { pointListP[i], pointListP[nextIndex] });
            wp1.Begin(new Point(pointListP[i]), extendV, perpendicularV);

            Point p1 = new Point(pointListP[i].X, pointListP[i].Y - tolerance, pointListP[i].Z);
            Point p2 = new Point(pointListP[nextIndex].X, pointListP[nextIndex].Y - tolerance, pointListP[nextIndex].Z);

            wp1.Add(new Point[] { p1, p2 });
            wp1.End();

            // The probe point is the midpoint of the two test points.
            Point middlePoint = p1 + p2;
            middlePoint.X /= 2;
            middlePoint.Y /= 2;
            middlePoint.Z /= 2;

            bool onLeft = false;
            // ExtendClampContour calls this method with a tolerance of 2 and a side flag of true,
            // so this first branch is the one that applies there.
            if (selfintersectionPointsSide && Compare.GT(tolerance, 0))
                onLeft = Geo.IsPointInsidePolygon2D(pointListP, middlePoint);
            else if (selfintersectionPointsSide && Compare.LT(tolerance, 0))
                onLeft = Geo.IsPointInsidePolygon2D(pointListP, middlePoint) == false;
            else
            if (selfintersectionPointsSide == false)
            {
                if (Compare.LT(tolerance, 0))
                    onLeft = Geo.IsPointInsidePolygon2D(pointListP, middlePoint);
                else if (Compare.GT(tolerance, 0))
                    onLeft = Geo.IsPointInsidePolygon2D(pointListP, middlePoint, true) == false;
            }
            if (onLeft == false)
                return;
            else
            {
                extendV = extendV * -1;
                perpendicularV = perpendicularV * -1;
            }
        }
        /// <summary>
        /// Intersects each cut of the selected part with the plane through the first three points
        /// of the given contour, which therefore needs at least three points. Only the first
        /// contour from each cut is kept.
        /// </summary>
        private List<List<Point>> PListOfBooleansOnXZPlane(List<Point> point3DList)
        {
            PlaneSolidIntersect plsSolidInt = new PlaneSolidIntersect(this.settings.ModelInstance);
            ModelObjectEnumerator booleanEnumerator = this.settings.SelectedPart.GetBooleans();
            List<List<Point>> contourList = new List<List<Point>>();
            while (booleanEnumerator.MoveNext())
            {
                if (booleanEnumerator.Current is BooleanPart)
                {
                    BooleanPart part = booleanEnumerator.Current as BooleanPart;

                    if (part != null)
                    {
                        // The tag starts at -1, so cuts without the property count as untagged and
                        // are included; only the side cuts tagged 1 are left out.
                        int tag = -1;
                        part.GetUserProperty("SPR_tag", ref tag);
                        if (tag != 1)
                        {
                            List <List<Point>> ll = plsSolidInt.PlaneIntersectList(part.OperativePart, point3DList[0], point3DList[1],
                               point3DList[2], Solid.SolidCreationTypeEnum.NORMAL); //Boolean contour on XZ plane
                            if (ll.Count > 0) contourList.Add(ll[0]);
                        }
                    }
                }
            }
            for (int i = 0; i < contourList.Count; i++)
            {
                // Each cut outline is offset by the minimum cut distance, so that clamps pushed
                // clear of it also keep that clearance.
                contourList[i] = ExtendClampContour(contourList[i], this.settings.MinimumDistanceCut, true);  //Contour offset
            }
            return contourList;
        }
        /// <summary>
        /// Get contour list of plate intersected on plane XZ passing by point b Y
        /// </summary>
        /// <param name="aBooleanModelObjects">Plate with booleans</param>
        /// <param name="b">Y coordinate of XZ plane</param>
        /// <returns></returns>
        private List<List<Point>> PListOfcontoursOnXZPlane(ModelObjectEnumerator aBooleanModelObjects, double b)
        {
            // Unlike PListOfBooleansOnXZPlane, this method includes every cut, with no tag filter.
            List<List<Point>> contourList = new List<List<Point>>(); // List of contours
            PlaneSolidIntersect plsSolidInt = new PlaneSolidIntersect(this.settings.ModelInstance);
            // The three points span X and Z at a constant Y of b, which defines the plane Y = b.
            Point planePoint0 = new Point(0, b, 0);
            Point planePoint1 = new Point(100, b, 0);
            Point planePoint2 = new Point(0, b, 100);
            while (aBooleanModelObjects.MoveNext())
            {
                if (aBooleanModelObjects.Current is BooleanPart)
                {
                    BooleanPart part = aBooleanModelObjects.Current as BooleanPart;
                    if (part != null)
                    {
                        List<List<Point>> ll = plsSolidInt.PlaneIntersectList(part.OperativePart, planePoint0, planePoint1, 
                            planePoint2, Solid.SolidCreationTypeEnum.NORMAL); //Boolean contour on XZ plane
                        if (ll.Count > 0) contourList.Add(ll[0]);
                    }
                }
            }
            return contourList;
        }

        /// <summary>
        /// Function to make/insert saddles
        /// </summary>
        /// <param name="contour">List of points to insert into saddle</param>
        private void InsertCTPlate(List<Point> contour)
        {
            Contour p = new Contour();
            foreach (Point point in contour) //Adding points to the contour
            {
                p.AddContourPoint(new ContourPoint(point, null));
            }
            SurfaceTreatment ctPlate = new SurfaceTreatment(); // Making saddle
            ctPlate.Father = this.settings.SelectedPart;
            ctPlate.Polygon = p;
            ctPlate.StartPoint = this.settings.StartPoint;
            ctPlate.EndPoint = this.settings.EndPoint;
            ctPlate.Color = this.settings.TreatmentColor;
            ctPlate.Type = this.settings.TreatmentType;
            ctPlate.TypeName = this.settings.TreatmentSubtype;
            ctPlate.Material.MaterialString = this.settings.TreatmentMaterial;
            ctPlate.CutByFatherBooleans = false;
            ctPlate.Class = "37";
            ctPlate.Name = this.settings.TreatmentName;
            ctPlate.Insert();
        }
        #endregion
    }
}
