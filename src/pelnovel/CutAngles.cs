using System;
using System.Collections.Generic;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;
using Tekla.Structures.Solid;

namespace pelnovel
{
  public class CutAngles
  {
    private const int SecondFlipMethod = 2;
    private const int FirstFlipMethod = 1;
    private const int TopSideAbove = 1;
    private const int TopSideBelow = 2;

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

      var solid = selectedPart.GetSolid();
      var upPoint = new Point(solid.MaximumPoint);
      var loPoint = new Point(solid.MinimumPoint);
      var box = getFaces(loPoint, upPoint);
      var faces = getFacePolygons(solid.GetFaceEnumerator(), box);
      var nonOverlapping = findExteriorPolygons(faces, box, selectedPart);
      nonOverlapping = removeNoncutFaces(nonOverlapping);
      var standingPolygons = getStandingPolygons(nonOverlapping, loPoint, upPoint);

      solid = selectedPart.GetSolid(Solid.SolidCreationTypeEnum.RAW);
      var upTest = solid.MaximumPoint;
      var loTest = solid.MinimumPoint;

      foreach (var standingPolygon in standingPolygons)
      {
        var upwardNormal = PlaneCheck(standingPolygon, upPoint, loPoint);
        var testPlane = new SetPlane(new Model());
        testPlane.Add(new Point[] { upTest, loTest });
        testPlane.Begin(Converter(Geo.ConvertPolygon(standingPolygon)));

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
      var x0z = new Vector(100, 0, 0);
      var x0y = new Vector(0, 100, 0);
      var xy0 = new Vector(0, 0, 100);
      var HZLoWhole = new GeometricPlane(loPoint, x0z, xy0);
      var HZUpWhole = new GeometricPlane(upPoint, x0z, xy0);
      var intersectionLine = Intersection.PlaneToPlane(plane, HZUpWhole);
      var intersectionLine2 = Intersection.PlaneToPlane(plane, HZLoWhole);

      if (intersectionLine != null && intersectionLine2 != null)
      {
        try
        {
          var XYLo = new GeometricPlane(upPoint, x0z, x0y);
          var XYLoFlip = new GeometricPlane(loPoint, x0z, x0y);
          var XZZero = new GeometricPlane(loPoint, xy0, x0y);
          var XZMax = new GeometricPlane(upPoint, xy0, x0y);
          topPoint = Intersection.LineToPlane(intersectionLine, XYLo);
          botPoint = Intersection.LineToPlane(intersectionLine, XYLoFlip);
          adjustedBottomIntersect = Intersection.LineToPlane(intersectionLine2, XYLoFlip);
          adjustedTopIntersect = Intersection.LineToPlane(intersectionLine2, XYLo);

          if (topPoint == null)
          {
            topPoint = Intersection.LineToPlane(intersectionLine, XZZero);
          }

          if (botPoint == null)
          {
            botPoint = Intersection.LineToPlane(intersectionLine, XZMax);
          }

          if (adjustedBottomIntersect == null)
          {
            adjustedBottomIntersect = Intersection.LineToPlane(intersectionLine2, XZMax);
          }

          if (adjustedTopIntersect == null)
          {
            adjustedTopIntersect = Intersection.LineToPlane(intersectionLine2, XZZero);
          }
        }
        catch (System.Exception)
        {
        }
      }

      if (topPoint != null && botPoint != null && adjustedTopIntersect != null)
      {
        var topNormal = new Vector(botPoint - topPoint);
        var xzVec = new Vector(100, 0, 100);
        var xzNormal = Geo.GetNormalVectorInPlane(topNormal, xzVec);
        var narrowNormal = new Vector(adjustedTopIntersect - topPoint).GetNormal();
        var nearPlane = Geo.GetNormalVectorInPlane(topNormal, narrowNormal);

        if (Compare.GT(xzNormal.X, 0) && flipMethod == 1)
        {
          xzNormal *= -1;
        }
        else if (Compare.LT(xzNormal.X, 0) && flipMethod == 2)
        {
          xzNormal *= -1;
        }

        var faceAngle = GetAngleDegree(x0z.GetAngleBetween(topNormal));
        var orientationAngle = GetOrientationAngle(nearPlane, xzNormal);

        if (flipMethod == 1)
        {
          faceAngle = 180 - faceAngle;

          if (GetTopSide(topPoint, botPoint, adjustedBottomIntersect, flipMethod) == 1)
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
          if (GetTopSide(topPoint, botPoint, adjustedBottomIntersect, flipMethod) == 1)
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

    private List<Polygon> getStandingPolygons(List<Polygon> faces, Point loPoint, Point upPoint)
    {
      var nextSquare = new List<Polygon>();
      nextSquare.AddRange(faces);
      var horizontals = new List<Polygon>();

      while (nextSquare.Count > 0)
      {
        var vertical = new List<Polygon>();
        var firstPoly = nextSquare[0];
        vertical.Add(firstPoly);
        nextSquare.RemoveAt(0);
        ColinearCheck(ref vertical, ref nextSquare, loPoint, upPoint);

        if (vertical.Count > 1)
        {
          ColinearCheck(ref vertical, ref nextSquare, loPoint, upPoint);

          if (vertical.Count == 3)
          {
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

    private void ColinearCheck(ref List<Polygon> vertical, ref List<Polygon> nextSquare, Point loPoint, Point upPoint)
    {
      for (var i = 0; i < nextSquare.Count; i++)
      {
        for (var j = 0; j < vertical.Count; j++)
        {
          var sameLine = LeftOrRight(vertical[j], nextSquare[i], loPoint, upPoint);

          if (sameLine)
          {
            vertical.Add(nextSquare[i]);
            nextSquare.RemoveAt(i);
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
      var nonAligned = new List<Polygon>();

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
            nonAligned.Add(polygon);
          }
        }
      }

      return nonAligned;
    }

    private List<Polygon> findExteriorPolygons(List<Polygon> blocks, List<Polygon> box, Part part)
    {
      var outsidePoints = new List<Polygon>();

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
            outsidePoints.Add(block);
          }
        }
      }

      return outsidePoints;
    }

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

    private bool colinearFaces(Polygon poly1, Polygon poly2)
    {
      bool equal = false;

      foreach (Point point in poly2.Points)
      {
        if (poly1.Points.Contains(point))
        {
          equal = true;
          break;
        }
      }

      return equal;
    }

    private bool LeftOrRight(Polygon testPoly, Polygon poly, Point testPoint, Point testPoi2nt2)
    {
      bool intersect = false;

      foreach (Point point in poly.Points)
      {
        if (testPoly.Points.Contains(point))
        {
          intersect = Compare.GT(point.X, testPoint.X) && Compare.LT(point.X, testPoi2nt2.X);

          if (!intersect)
          {
            break;
          }
        }
      }

      return intersect;
    }

    private bool isSamePlane(Polygon testPolygon, Polygon basePolygon)
    {
      var returnBool = true;
      var localPlane = new SetPlane(new Model());
      localPlane.Add(new Polygon[] { testPolygon, basePolygon });
      localPlane.Begin(Converter(Geo.ConvertPolygon(basePolygon)));

      foreach (Point point in testPolygon.Points)
      {
        if (Compare.GT(Math.Abs(point.Z), 1))
        {
          returnBool = false;

          break;
        }
      }

      localPlane.End();

      return returnBool;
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

      return touchesTop && touchesBottom;
    }

    private CoordinateSystem Converter(List<Point> points)
    {
      CoordinateSystem cs = null;

      if (points.Count > 2)
      {
        var points1 = points[1];
        var v1 = new Vector(points[0] - points[1]);
        var v2 = new Vector((points[2] - points[1]) as Point);
        cs = new CoordinateSystem(points1, v1, v2);
      }

      return cs;
    }

    private int GetTopSide(Point p1, Point p2, Point p3, int method)
    {
      var isAbove = 1;
      var plane = new GeometricPlane(p1, new Vector(p2 - p1), new Vector(p3 - p1));

      if ((method == 1 && Compare.LT(plane.Normal.X, 0)) || (method == 2 && Compare.GT(plane.Normal.X, 0)))
      {
        plane.Normal *= -1;
      }

      if (Compare.LT(plane.Normal.Z, 0))
      {
        isAbove = 2;
      }

      return isAbove;
    }

    private double GetOrientationAngle(Vector v1, Vector v2)
    {
      var angle = 0.0;
      var degree = GetAngleDegree(v1.GetAngleBetween(v2));
      var flipoff = v1.GetNormal().Cross(v2.GetNormal()).GetNormal();

      if (Compare.GT(flipoff.Y, 0))
      {
        angle = 360 - degree;
      }
      else
      {
        angle = degree;
      }

      return angle;
    }

    private double GetAngleDegree(double radian)
    {
      return radian * (180 / System.Math.PI);
    }

    private int GetFlipMethod(Part part)
    {
      var flipMethod = 1;
      var plane1 = new GeometricPlane(new Point(), new Vector(100, 0, 0), new Vector(0, 100, 0));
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

      if (Intersection.LineSegmentToPlane(stand2, plane1) == null &&
            Intersection.LineSegmentToPlane(stand1, plane1) == null &&
             !Compare.ZR(stand1.Point1.Z) && !Compare.ZR(stand1.Point2.Z) && !Compare.ZR(stand2.Point1.Z) &&
             !Compare.ZR(stand2.Point2.Z))
      {
        flipMethod = 2;
      }

      return flipMethod;
    }
  }
}
