/*
 * Computes saw and bevel angles for the cut faces at the ends of a Tekla part and exposes them as
 * sixteen read-only properties, each reset to 90 degrees per call. GetAllPartCutAngles works in
 * the part's coordinate system: it collects the first loop of every solid face, drops faces lying
 * on the bounding box, merges adjacent coplanar faces, groups them by shared points and keeps some
 * of the resulting polygons. For each kept polygon it begins a work plane on that polygon, picks a
 * flip method that routes results to the Start or End properties, and lets PlaneCalc intersect the
 * face plane with the box limits to derive the angles. On a normal return, each SetPlane begun by
 * a method is ended before that method returns.
 */
using System;
using System.Collections.Generic;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;
using Tekla.Structures.Solid;

namespace pelnovel
{
  /// <summary>
  /// All sixteen angles are instance state overwritten on each GetAllPartCutAngles call; a face
  /// processed later in its loop overwrites values written by an earlier face.
  /// </summary>
  public class CutAngles
  {
    /// <summary>
    /// Returned by GetFlipMethod: FirstFlipMethod makes PlaneCalc mirror the saw angle (180 minus
    /// it) and write the End properties, SecondFlipMethod writes the Start properties. They also
    /// decide which sign of X the normals in PlaneCalc and GetTopSide are turned to.
    /// </summary>
    private const int SecondFlipMethod = 2;
    private const int FirstFlipMethod = 1;
    /// <summary>
    /// Results of GetTopSide: TopSideAbove sends a face's angles to the properties ending in 1,
    /// TopSideBelow to those ending in 2.
    /// </summary>
    private const int TopSideAbove = 1;
    private const int TopSideBelow = 2;

    /// <summary>
    /// Angles come in Start/End, Top/Bottom and 1/2 variants; PlaneCalc writes each Bottom value as
    /// 180 minus the matching Top value, e.g. a top saw of 120 gives a bottom saw of 60.
    /// </summary>
    public double StartTopSaw1
    {
      get;
      private set;
    }

    public double StartTopSaw2
    {
      get;
      private set;
    }

    public double StartTopBevel1
    {
      get;
      private set;
    }

    public double StartTopBevel2
    {
      get;
      private set;
    }

    public double StartBottomSaw1
    {
      get;
      private set;
    }

    public double StartBottomSaw2
    {
      get;
      private set;
    }

    public double StartBottomBevel1
    {
      get;
      private set;
    }

    public double StartBottomBevel2
    {
      get;
      private set;
    }

    public double EndTopSaw1
    {
      get;
      private set;
    }

    public double EndTopSaw2
    {
      get;
      private set;
    }

    public double EndTopBevel1
    {
      get;
      private set;
    }

    public double EndTopBevel2
    {
      get;
      private set;
    }

    public double EndBottomSaw1
    {
      get;
      private set;
    }

    public double EndBottomSaw2
    {
      get;
      private set;
    }

    public double EndBottomBevel1
    {
      get;
      private set;
    }

    public double EndBottomBevel2
    {
      get;
      private set;
    }

    public void GetAllPartCutAngles(Part selectedPart)
    {
      // Every angle resets to 90, so properties no face reaches keep 90 instead of values from an
      // earlier call.
      EndTopSaw1 = 90;
      EndTopBevel1 = 90;
      EndBottomSaw1 = 90;
      EndTopSaw2 = 90;
      EndTopBevel2 = 90;
      EndBottomBevel1 = 90;
      EndBottomSaw2 = 90;
      EndBottomBevel2 = 90;

      StartTopSaw1 = 90;
      StartTopBevel1 = 90;
      StartBottomSaw1 = 90;
      StartBottomBevel1 = 90;
      StartTopSaw2 = 90;
      StartTopBevel2 = 90;
      StartBottomSaw2 = 90;
      StartBottomBevel2 = 90;

      var localPlane = new SetPlane(new Model());
      localPlane.Begin(selectedPart.GetCoordinateSystem());

      // The default solid's bounding box gives loPoint and upPoint, used for the box faces, the X
      // limits in grouping and the Z levels in PlaneCheck.
      var solid = selectedPart.GetSolid();
      var upPoint = new Point(solid.MaximumPoint);
      var loPoint = new Point(solid.MinimumPoint);
      var box = getFaces(loPoint, upPoint);
      // Faces pass through four stages in order: first loops read, box-lying faces dropped,
      // adjacent coplanar faces merged, then grouped into the polygons measured below.
      var faces = getFacePolygons(solid.GetFaceEnumerator(), box);
      var nonOverlapping = findExteriorPolygons(faces, box, selectedPart);
      nonOverlapping = removeNoncutFaces(nonOverlapping);
      var standingPolygons = getStandingPolygons(nonOverlapping, loPoint, upPoint);

      // The RAW solid's limits are the ones handed to PlaneCalc, while the box faces and
      // PlaneCheck keep the limits taken above.
      solid = selectedPart.GetSolid(Solid.SolidCreationTypeEnum.RAW);
      var upTest = solid.MaximumPoint;
      var loTest = solid.MinimumPoint;

      foreach (var standingPolygon in standingPolygons)
      {
        // True when the polygon reaches both the top and bottom Z of the box; PlaneCalc then fills
        // both the 1 and 2 property sets.
        var upwardNormal = PlaneCheck(standingPolygon, upPoint, loPoint);
        var testPlane = new SetPlane(new Model());
        testPlane.Add(new Point[] { upTest, loTest });
        // The face's work plane takes its origin from the second polygon point (see Converter), so
        // PlaneCalc's current work plane is this face.
        testPlane.Begin(Converter(Geo.ConvertPolygon(standingPolygon)));

        // Called while the face's work plane is active, so the choice can differ from face to
        // face.
        var method = GetFlipMethod(selectedPart);
        PlaneCalc(selectedPart, method, upTest, loTest, upwardNormal);
        testPlane.End();
      }

      localPlane.End();
    }

    /// <summary>
    /// Calculates the saw and bevel angles of the cut face lying on the current work plane.
    /// </summary>
    void PlaneCalc(Part part, int flipMethod, Point upPoint, Point loPoint, bool upwardNormal)
    {
      // Points 100 along X and Y of the face's plane are registered with localPlane together with
      // the box limits before the part system is begun, and the face plane is then rebuilt from
      // them.
      var zeroPoint = new Point();
      var xPoint = new Point(100, 0, 0);
      var yPoint = new Point(0, 100, 0);
      var localPlane = new SetPlane(new Model());
      localPlane.Add(new Point[] { zeroPoint, xPoint, yPoint, loPoint, upPoint });
      localPlane.Begin(part.GetCoordinateSystem());
      var xVector = new Vector(xPoint - zeroPoint);
      var yVector = new Vector(yPoint - zeroPoint);
      var plane = new GeometricPlane(zeroPoint, xVector, yVector);
      var normal = plane.Normal;
      normal.Normalize();

      var solid = part.GetSolid();
      // The face plane is shifted one unit along its unit normal to each side; if neither shifted
      // plane meets the solid, no angle changes for this face.
      var frontIntersect = Intersect.IntersectAllFaces(solid, zeroPoint + normal, xPoint + normal, yPoint + normal);
      var backIntersect = Intersect.IntersectAllFaces(solid, zeroPoint - normal, xPoint - normal, yPoint - normal);

      if (frontIntersect.Count <= 0 && backIntersect.Count <= 0)
      {
        localPlane.End();
        return;
      }

      Point topPoint = null;
      Point botPoint = null;
      Point adjustedTopIntersect = null;
      Point adjustedBottomIntersect = null;
      var xAxis = new Vector(100, 0, 0);
      var yAxis = new Vector(0, 100, 0);
      var zAxis = new Vector(0, 0, 100);
      // Planes spanned by X and Z through the lower and upper limits, so at the box's minimum and
      // maximum Y; their intersections with the face plane are loLine and upLine, and parallel
      // planes give null, which skips the face.
      var HZLoWhole = new GeometricPlane(loPoint, xAxis, zAxis);
      var HZUpWhole = new GeometricPlane(upPoint, xAxis, zAxis);
      var upLine = Intersection.PlaneToPlane(plane, HZUpWhole);
      var loLine = Intersection.PlaneToPlane(plane, HZLoWhole);

      if (upLine != null && loLine != null)
      {
        try
        {
          // topPoint and botPoint are where upLine crosses the top and bottom Z levels; the
          // adjusted points are the same for loLine. When a line runs parallel to an XY level and
          // gives null, the planes spanned by Z and Y at the X limits are tried instead.
          var XYUp = new GeometricPlane(upPoint, xAxis, yAxis);
          var XYLo = new GeometricPlane(loPoint, xAxis, yAxis);
          var YZLo = new GeometricPlane(loPoint, zAxis, yAxis);
          var YZUp = new GeometricPlane(upPoint, zAxis, yAxis);
          topPoint = Intersection.LineToPlane(upLine, XYUp);
          botPoint = Intersection.LineToPlane(upLine, XYLo);
          adjustedBottomIntersect = Intersection.LineToPlane(loLine, XYLo);
          adjustedTopIntersect = Intersection.LineToPlane(loLine, XYUp);

          if (topPoint == null)
          {
            topPoint = Intersection.LineToPlane(upLine, YZLo);
          }

          if (botPoint == null)
          {
            botPoint = Intersection.LineToPlane(upLine, YZUp);
          }

          if (adjustedBottomIntersect == null)
          {
            adjustedBottomIntersect = Intersection.LineToPlane(loLine, YZUp);
          }

          if (adjustedTopIntersect == null)
          {
            adjustedTopIntersect = Intersection.LineToPlane(loLine, YZLo);
          }
        }
        catch (System.Exception)
        {
        }
      }

      // Without these three points, whether from parallel lines or a caught failure, nothing is
      // written for this face.
      if (topPoint != null && botPoint != null && adjustedTopIntersect != null)
      {
        // topNormal runs along upLine from the top crossing to the bottom one; nearNormal and
        // xzNormal come from it and feed the orientation angle.
        var topNormal = new Vector(botPoint - topPoint);
        var xzVec = new Vector(100, 0, 100);
        var xzNormal = Geo.GetNormalVectorInPlane(topNormal, xzVec);
        var narrowNormal = new Vector(adjustedTopIntersect - topPoint).GetNormal();
        var nearNormal = Geo.GetNormalVectorInPlane(topNormal, narrowNormal);

        // xzNormal is turned to negative X for FirstFlipMethod and to positive X for
        // SecondFlipMethod before it is compared with nearNormal.
        if (Compare.GT(xzNormal.X, 0) && flipMethod == FirstFlipMethod)
        {
          xzNormal *= -1;
        }
        else if (Compare.LT(xzNormal.X, 0) && flipMethod == SecondFlipMethod)
        {
          xzNormal *= -1;
        }

        // Angle between X and topNormal in degrees, 0 to 180; e.g. a line at 60 degrees to X gives
        // 60, which FirstFlipMethod turns into 120 below.
        var faceAngle = GetAngleDegree(xAxis.GetAngleBetween(topNormal));
        var orientationAngle = GetOrientationAngle(nearNormal, xzNormal);

        // FirstFlipMethod mirrors the face angle and writes the End properties; the else branch
        // writes the Start properties with the angle as is.
        if (flipMethod == FirstFlipMethod)
        {
          faceAngle = 180 - faceAngle;

          // GetTopSide picks whether this face fills set 1 or set 2; a face spanning both Z levels
          // (upwardNormal) fills both sets with the same values.
          if (GetTopSide(topPoint, botPoint, adjustedBottomIntersect, flipMethod) == TopSideAbove)
          {
            EndTopSaw1 = faceAngle;
            EndTopBevel1 = orientationAngle;
            EndBottomSaw1 = 180 - faceAngle;
            EndBottomBevel1 = 180 - orientationAngle;

            if (upwardNormal)
            {
              EndTopSaw2 = faceAngle;
              EndTopBevel2 = orientationAngle;
              EndBottomSaw2 = 180 - faceAngle;
              EndBottomBevel2 = 180 - orientationAngle;
            }
          }
          else
          {
            EndTopSaw2 = faceAngle;
            EndTopBevel2 = orientationAngle;
            EndBottomSaw2 = 180 - faceAngle;
            EndBottomBevel2 = 180 - orientationAngle;

            if (upwardNormal)
            {
              EndTopSaw1 = faceAngle;
              EndTopBevel1 = orientationAngle;
              EndBottomSaw1 = 180 - faceAngle;
              EndBottomBevel1 = 180 - orientationAngle;
            }
          }
        }
        else
        {
          if (GetTopSide(topPoint, botPoint, adjustedBottomIntersect, flipMethod) == TopSideAbove)
          {
            StartTopSaw1 = faceAngle;
            StartTopBevel1 = orientationAngle;
            StartBottomSaw1 = 180 - faceAngle;
            StartBottomBevel1 = 180 - orientationAngle;

            if (upwardNormal)
            {
              StartTopSaw2 = faceAngle;
              StartTopBevel2 = orientationAngle;
              StartBottomSaw2 = 180 - faceAngle;
              StartBottomBevel2 = 180 - orientationAngle;
            }
          }
          else
          {
            StartTopSaw2 = faceAngle;
            StartTopBevel2 = orientationAngle;
            StartBottomSaw2 = 180 - faceAngle;
            StartBottomBevel2 = 180 - orientationAngle;

            if (upwardNormal)
            {
              StartTopSaw1 = faceAngle;
              StartTopBevel1 = orientationAngle;
              StartBottomSaw1 = 180 - faceAngle;
              StartBottomBevel1 = 180 - orientationAngle;
            }
          }
        }
      }

      localPlane.End();
    }

    /// <summary>
    /// Each pass takes the first remaining face and calls ColinearCheck up to twice to pull in
    /// neighbours sharing points strictly inside the box's X range. A face with no such neighbour
    /// is returned; in a group of exactly three, members with any point at the minimum or maximum X
    /// are returned; groups of two and the other members of three-groups are dropped. Each pass
    /// removes at least one face from remaining, so the loop ends.
    /// </summary>
    private List<Polygon> getStandingPolygons(List<Polygon> faces, Point loPoint, Point upPoint)
    {
      var remaining = new List<Polygon>();
      remaining.AddRange(faces);
      var horizontals = new List<Polygon>();

      while (remaining.Count > 0)
      {
        var vertical = new List<Polygon>();
        var firstPoly = remaining[0];
        vertical.Add(firstPoly);
        remaining.RemoveAt(0);
        ColinearCheck(ref vertical, ref remaining, loPoint, upPoint);

        if (vertical.Count > 1)
        {
          ColinearCheck(ref vertical, ref remaining, loPoint, upPoint);

          if (vertical.Count == 3)
          {
            // Removing an entry shifts the rest left, so j steps back; break stops at the first
            // point found at an X limit.
            for (var j = 0; j < vertical.Count; j++)
            {
              var testPoly = vertical[j];

              foreach (Point testPoint in testPoly.Points)
              {
                if (Compare.EQ(testPoint.X, loPoint.X) || Compare.EQ(testPoint.X, upPoint.X))
                {
                  horizontals.Add(testPoly);
                  vertical.RemoveAt(j);
                  j--;
                  break;
                }
              }
            }
          }
        }
        else
        {
          horizontals.AddRange(vertical);
        }
      }

      return horizontals;
    }

    /// <summary>
    /// Moves at most one polygon from remaining into vertical: the first, in remaining's order,
    /// that LeftOrRight links to any vertical member. Returning right after RemoveAt keeps the
    /// index loops from running over the shifted list.
    /// </summary>
    private void ColinearCheck(ref List<Polygon> vertical, ref List<Polygon> remaining, Point loPoint, Point upPoint)
    {
      for (var i = 0; i < remaining.Count; i++)
      {
        for (var j = 0; j < vertical.Count; j++)
        {
          var sameLine = LeftOrRight(vertical[j], remaining[i], loPoint, upPoint);

          if (sameLine)
          {
            vertical.Add(remaining[i]);
            remaining.RemoveAt(i);
            return;
          }
        }
      }
    }

    /// <summary>
    /// Gets the polygons of the first loop of each face of the solid
    /// </summary>
    private List<Polygon> getFacePolygons(FaceEnumerator faces, List<Polygon> box)
    {
      // Hole loops after the first are not read, and faces with fewer than three vertices are
      // skipped, so later code can always take three points.
      var polygons = new List<Polygon>();

      while (faces.MoveNext())
      {
        var face = faces.Current;
        var loops = face.GetLoopEnumerator();

        if (loops.MoveNext())
        {
          var loop = loops.Current;
          var vertices = loop.GetVertexEnumerator();
          var polygon = new Polygon();

          while (vertices.MoveNext())
          {
            polygon.Points.Add(vertices.Current);
          }

          if (polygon.Points.Count > 2)
          {
            polygons.Add(polygon);
          }
        }
      }

      return polygons;
    }

    /// <summary>
    /// A face parallel to any of the six box faces with its first point on that face lies on the
    /// bounding box and is dropped. Others are kept when their plane is not parallel to the X axis,
    /// or when isDrillPoint finds the solid on their plane.
    /// </summary>
    private List<Polygon> findExteriorPolygons(List<Polygon> blocks, List<Polygon> box, Part part)
    {
      var exteriorPolygons = new List<Polygon>();

      foreach (var block in blocks)
      {
        var contained = false;
        var blockPlane = GetPlane(block);

        foreach (var boxPoly in box)
        {
          var boxPlane = GetPlane(boxPoly);

          if (Parallel.PlaneToPlane(blockPlane, boxPlane) && Compare.ZR(Distance.PointToPlane(block.Points[0] as Point, boxPlane)))
          {
            contained = true;
          }
        }

        if (!contained)
        {
          var blockFacePlane = GetPlane(block);
          var line = new Line(new Point(), new Vector(100, 0, 0));

          if (!Parallel.LineToPlane(line, blockFacePlane) || isDrillPoint(block, part))
          {
            exteriorPolygons.Add(block);
          }
        }
      }

      return exteriorPolygons;
    }

    /// <summary>
    /// Plane through the first three points with origin at the third; null for fewer than three
    /// points.
    /// </summary>
    private GeometricPlane GetPlane(Polygon polygon)
    {
      GeometricPlane plane = null;

      if (polygon.Points.Count > 2)
      {
        var point1 = polygon.Points[0] as Point;
        var point2 = polygon.Points[1] as Point;
        var point3 = polygon.Points[2] as Point;
        var v1 = new Vector(point1 - point3);
        var v2 = new Vector(point2 - point3);

        plane = new GeometricPlane(point3, v1, v2);
      }

      return plane;
    }

    /// <summary>
    /// True when Intersect.IntersectAllFaces returns anything for the part's solid on the plane
    /// through the polygon's first three points; the polygon needs at least three points.
    /// </summary>
    private bool isDrillPoint(Polygon polygon, Part part)
    {
      var isOutside = false;
      var p1 = polygon.Points[0] as Point;
      var p2 = polygon.Points[1] as Point;
      var p3 = polygon.Points[2] as Point;
      var interferes = Intersect.IntersectAllFaces(part.GetSolid(), p1, p2, p3);

      if (interferes.Count > 0)
      {
        isOutside = true;
      }

      return isOutside;
    }

    /// <summary>
    /// Compares each polygon with the next, wrapping to the first. A pair in the same plane that
    /// shares a point becomes one polygon holding both point lists minus collinear middle points,
    /// and the partner is skipped. When the last polygon joins the first, the result's first entry
    /// is dropped: with four polygons where only 3 and 0 join, the result is 1, 2 and the merged
    /// pair. A single polygon is compared with nothing and returned unchanged.
    /// </summary>
    private List<Polygon> removeNoncutFaces(List<Polygon> polygons)
    {
      var merged = new List<Polygon>();
      var i = 0;

      while (i < polygons.Count)
      {
        var next = (i + 1) % polygons.Count;
        var joined = next != i && isSamePlane(polygons[next], polygons[i]) && colinearFaces(polygons[i], polygons[next]);

        if (joined)
        {
          var polygon = new Polygon();
          polygon.Points.AddRange(polygons[i].Points);
          polygon.Points.AddRange(polygons[next].Points);
          removeMiddlePoints(polygon);
          merged.Add(polygon);
          i++;

          if (next == 0)
          {
            merged.RemoveAt(0);
          }
        }
        else
        {
          merged.Add(polygons[i]);
        }

        i++;
      }

      return merged;
    }

    /// <summary>
    /// Walks the ring with modulo wrapping; when the point after i lies on the segment from i to
    /// the point two ahead, it is removed and the list shrinks, so the bound is re-read each pass.
    /// </summary>
    private void removeMiddlePoints(Polygon polygon)
    {
      for (var i = 0; i < polygon.Points.Count; i++)
      {
        var middle = (i + 1) % polygon.Points.Count;
        var last = (i + 2) % polygon.Points.Count;
        var firstPoint = polygon.Points[i] as Point;
        var middlePoint = polygon.Points[middle] as Point;
        var lastPoint = polygon.Points[last] as Point;
        var segment = new LineSegment(firstPoint, lastPoint);

        if (Compare.ZR(Distance.PointToLineSegment(middlePoint, segment)))
        {
          polygon.Points.RemoveAt(middle);
        }
      }
    }

    /// <summary>
    /// Six rectangles of the axis-aligned box between the two corners, in order: minimum Z, maximum
    /// Z, minimum Y, maximum Y, minimum X, maximum X; each lists its corners around the rectangle.
    /// </summary>
    private List<Polygon> getFaces(Point zeroPoint, Point targetPoint)
    {
      var polygons = new List<Polygon>();
      var targetX = new Point(zeroPoint.X, targetPoint.Y, zeroPoint.Z);
      var targetXY = new Point(targetPoint.X, targetPoint.Y, zeroPoint.Z);
      var targetY = new Point(targetPoint.X, zeroPoint.Y, zeroPoint.Z);
      var ZZZ = new Point(zeroPoint.X, zeroPoint.Y, targetPoint.Z);
      var ZZTargetZ = new Point(zeroPoint.X, targetPoint.Y, targetPoint.Z);
      var targetZ = new Point(targetPoint.X, targetPoint.Y, targetPoint.Z);
      var targetZZ = new Point(targetPoint.X, zeroPoint.Y, targetPoint.Z);

      var polygon = new Polygon();
      polygon.Points.Add(zeroPoint);
      polygon.Points.Add(targetX);
      polygon.Points.Add(targetXY);
      polygon.Points.Add(targetY);
      polygons.Add(polygon);

      polygon = new Polygon();
      polygon.Points.Add(ZZZ);
      polygon.Points.Add(ZZTargetZ);
      polygon.Points.Add(targetZ);
      polygon.Points.Add(targetZZ);
      polygons.Add(polygon);

      polygon = new Polygon();
      polygon.Points.Add(zeroPoint);
      polygon.Points.Add(targetY);
      polygon.Points.Add(targetZZ);
      polygon.Points.Add(ZZZ);
      polygons.Add(polygon);

      polygon = new Polygon();
      polygon.Points.Add(targetX);
      polygon.Points.Add(targetXY);
      polygon.Points.Add(targetZ);
      polygon.Points.Add(ZZTargetZ);
      polygons.Add(polygon);

      polygon = new Polygon();
      polygon.Points.Add(zeroPoint);
      polygon.Points.Add(targetX);
      polygon.Points.Add(ZZTargetZ);
      polygon.Points.Add(ZZZ);
      polygons.Add(polygon);

      polygon = new Polygon();
      polygon.Points.Add(targetY);
      polygon.Points.Add(targetXY);
      polygon.Points.Add(targetZ);
      polygon.Points.Add(targetZZ);
      polygons.Add(polygon);

      return polygons;
    }

    /// <summary>
    /// True as soon as any point of poly2 is found in poly1's points, so one shared vertex is
    /// enough; matching rests on the equality Contains uses for Point.
    /// </summary>
    private bool colinearFaces(Polygon poly1, Polygon poly2)
    {
      bool sharesPoint = false;

      foreach (Point point in poly2.Points)
      {
        if (poly1.Points.Contains(point))
        {
          sharesPoint = true;
          break;
        }
      }

      return sharesPoint;
    }

    /// <summary>
    /// True only if poly shares at least one point with testPoly and every shared point checked has
    /// X strictly between the box's X limits; the first shared point at or beyond a limit ends the
    /// loop with false.
    /// </summary>
    private bool LeftOrRight(Polygon testPoly, Polygon poly, Point loPoint, Point upPoint)
    {
      bool intersect = false;

      foreach (Point point in poly.Points)
      {
        if (testPoly.Points.Contains(point))
        {
          intersect = Compare.GT(point.X, loPoint.X) && Compare.LT(point.X, upPoint.X);

          if (!intersect)
          {
            break;
          }
        }
      }

      return intersect;
    }

    /// <summary>
    /// Begins a work plane on basePolygon with testPolygon registered through Add, then reads
    /// testPolygon's points; any point more than 1 from Z zero marks the two as not coplanar. The
    /// plane is ended before returning.
    /// </summary>
    private bool isSamePlane(Polygon testPolygon, Polygon basePolygon)
    {
      var samePlane = true;
      var localPlane = new SetPlane(new Model());
      localPlane.Add(new Polygon[] { testPolygon, basePolygon });
      localPlane.Begin(Converter(Geo.ConvertPolygon(basePolygon)));

      foreach (Point point in testPolygon.Points)
      {
        if (Compare.GT(Math.Abs(point.Z), 1))
        {
          samePlane = false;

          break;
        }
      }

      localPlane.End();

      return samePlane;
    }

    /// <summary>
    /// Checks whether the polygon reaches both the upper and the lower level of the part
    /// </summary>
    private bool PlaneCheck(Polygon polygon, Point upPoint, Point loPoint)
    {
      var touchesTop = false;
      var touchesBottom = false;

      foreach (Point point in polygon.Points)
      {
        if (Compare.EQ(point.Z, upPoint.Z))
        {
          touchesTop = true;
        }

        if (Compare.EQ(point.Z, loPoint.Z))
        {
          touchesBottom = true;
        }
      }

      // A face reaching only the top level, or only the bottom one, returns false.
      return touchesTop && touchesBottom;
    }

    /// <summary>
    /// Origin at the second point, first axis toward the first point and second toward the third;
    /// null with fewer than three points.
    /// </summary>
    private CoordinateSystem Converter(List<Point> points)
    {
      CoordinateSystem cs = null;

      if (points.Count > 2)
      {
        var v1 = new Vector(points[0] - points[1]);
        var v2 = new Vector(points[2] - points[1]);
        cs = new CoordinateSystem(points[1], v1, v2);
      }

      return cs;
    }

    /// <summary>
    /// The normal of the plane through the three points is turned to positive X for FirstFlipMethod
    /// and to negative X for SecondFlipMethod; a normal then pointing down (negative Z) gives
    /// TopSideBelow, anything else TopSideAbove.
    /// </summary>
    private int GetTopSide(Point p1, Point p2, Point p3, int method)
    {
      var topSide = TopSideAbove;
      var plane = new GeometricPlane(p1, new Vector(p2 - p1), new Vector(p3 - p1));

      if ((method == FirstFlipMethod && Compare.LT(plane.Normal.X, 0)) || (method == SecondFlipMethod && Compare.GT(plane.Normal.X, 0)))
      {
        plane.Normal *= -1;
      }

      if (Compare.LT(plane.Normal.Z, 0))
      {
        topSide = TopSideBelow;
      }

      return topSide;
    }

    /// <summary>
    /// Unsigned angle between the vectors, 0 to 180, made into a full-turn value by the sign of the
    /// cross product's Y: e.g. 30 with positive Y becomes 330, with zero or negative Y stays 30.
    /// </summary>
    private double GetOrientationAngle(Vector v1, Vector v2)
    {
      var angle = 0.0;
      var degree = GetAngleDegree(v1.GetAngleBetween(v2));
      var crossNormal = v1.GetNormal().Cross(v2.GetNormal()).GetNormal();

      if (Compare.GT(crossNormal.Y, 0))
      {
        angle = 360 - degree;
      }
      else
      {
        angle = degree;
      }

      return angle;
    }

    /// <summary>
    /// e.g. pi/2 radians gives 90.
    /// </summary>
    private double GetAngleDegree(double radian)
    {
      return radian * Constants.RAD_TO_DEG;
    }

    /// <summary>
    /// Takes two box edges from the part's minimum corner, one along Z and one along Y, registered
    /// with localPlane, which is ended before the test. If neither edge meets the XY plane at Z
    /// zero and no endpoint has zero Z, SecondFlipMethod is returned; otherwise FirstFlipMethod.
    /// </summary>
    private int GetFlipMethod(Part part)
    {
      var flipMethod = FirstFlipMethod;
      var xyPlane = new GeometricPlane(new Point(), new Vector(100, 0, 0), new Vector(0, 100, 0));
      var localPlane = new SetPlane(new Model());
      localPlane.Begin(part.GetCoordinateSystem());
      var min = part.GetSolid().MinimumPoint;
      var max = part.GetSolid().MaximumPoint;

      var para = new Point(min.X, min.Y, max.Z);
      var next = new Point(min.X, max.Y, min.Z);
      var stand1 = new LineSegment(new Point(min), para);
      var stand2 = new LineSegment(new Point(min), next);
      localPlane.Add(new Point[] { stand1.Point1, stand1.Point2, stand2.Point1, stand2.Point2 });
      localPlane.End();

      if (Intersection.LineSegmentToPlane(stand2, xyPlane) == null &&
            Intersection.LineSegmentToPlane(stand1, xyPlane) == null &&
             !Compare.ZR(stand1.Point1.Z) && !Compare.ZR(stand1.Point2.Z) && !Compare.ZR(stand2.Point1.Z) &&
             !Compare.ZR(stand2.Point2.Z))
      {
        flipMethod = SecondFlipMethod;
      }

      return flipMethod;
    }
  }
}
