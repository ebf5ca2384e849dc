/*
 * Turns one bar of a Tekla reinforcement into a list of straight segments. Each segment gets a
 * length, plus a rotation angle about X and a bending angle about Y in degrees; the bar also gets
 * a nominal diameter and a mandrel size. The main constructor runs a fixed pipeline: wrap the
 * Tekla geometry, parse the size string, optionally collapse a circular group to a straight line,
 * compute angles frame by frame, cut segments, apply bend deductions, fold hooks into neighbours,
 * correct for diameter, round, add coil data and recompute the longest segments. Each step reads
 * lists filled by earlier ones, so their order matters.
 */
using Tekla.Structures.Model;
using Tekla.Structures.Model.UI;
using Tekla.Structures.Geometry3d;
using System;
using System.Collections.Generic;
using System.Linq;
using T3D = Tekla.Structures.Geometry3d;
using System.Text.RegularExpressions;
using System.Diagnostics;

namespace pelnovel
{
  public partial class RebarInfo : List<RebarInfo.Segment>
  {
    /// <summary>
    /// The single mode, RealTeklaLength, makes the constructor add the bar diameter to segment
    /// lengths and makes circular groups report their developed length instead of their outer
    /// radius.
    /// </summary>
    public enum SummaryType { RealTeklaLength };

    /// <summary>
    /// A list of points that carries its own Length; the length is set by callers and never
    /// recomputed from the points, so after trimming and deductions it can differ from the distance
    /// between them.
    /// </summary>
    [DebuggerDisplay("{Length}, Count = {Count}")]
    public class Segment : List<Point>
    {
      public Segment()
      {
        this.Length = 0;
      }

      public Segment(double length) : this()
      {
        this.Length = length;
      }

      /// <summary>
      /// The points are copied in the given order; Length stays independent of them.
      /// </summary>
      public  Segment(double length, params Point[] points) : this()
      {
        this.Length = length;
        this.AddRange(points);
      }

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      private double length;
      public double Length
      {
        get { return this.length; }
        set { this.length = value; }
      }

      public Point MainPoint1 { get { return GetMainPoint(true); } }

      public Point MainPoint2 { get { return GetMainPoint(false); } }

      /// <summary>
      /// Adds the two lengths but keeps only the first segment's points; the second operand's
      /// points are dropped. A null operand throws.
      /// </summary>
      public static Segment operator +(Segment segment1, Segment segment2)
      {
        if (segment1 == null || segment2 == null)
          throw new ArgumentNullException();

        return new Segment(segment1.Length + segment2.Length, segment1.ToArray());
      }

      /// <summary>
      /// Returns a new segment lengthened by the given amount, in a new list holding the same point
      /// objects; UpdateLengthsWithDeductions uses it to apply a correction.
      /// </summary>
      public static Segment operator +(Segment segment1, double length)
      {
        if (segment1 == null)
          throw new ArgumentNullException();

        return new Segment(segment1.Length + length, segment1.ToArray());
      }

      /// <summary>
      /// Compares only Length, through the tolerant Compare helpers; with a null operand both &lt;
      /// and &gt; return false, so the two operators are not complements of each other.
      /// </summary>
      public static bool operator <(Segment segment1, Segment segment2)
      {
        if (segment1 == null || segment2 == null)
          return false;
        return Compare.LT(segment1.Length, segment2.Length);
      }

      public static bool operator >(Segment segment1, Segment segment2)
      {
        if (segment1 == null || segment2 == null)
          return false;
        return Compare.GT(segment1.Length, segment2.Length);
      }

      /// <summary>
      /// Two segments are similar when their lengths match within tolerance and their main
      /// directions are parallel or opposite. A null argument throws.
      /// </summary>
      public bool AreSimilar(Segment other)
      {
        if (other == null)
          throw new ArgumentNullException();

        var areSimilar = Compare.EQ(this.Length, other.Length);

        if (areSimilar)
        {
          var angleBetweenVectors = Geo.GetVectorLineSegment(this.MainPoint1, this.MainPoint2).GetAngleBetween(Geo.GetVectorLineSegment(other.MainPoint1, other.MainPoint2));
          angleBetweenVectors = angleBetweenVectors * Constants.RAD_TO_DEG;
          // The angle is converted to degrees and tested against 0 and ±180/±360, so a bar stored
          // in either direction still matches.
          areSimilar = Compare.ZR(angleBetweenVectors) || Compare.EQ(angleBetweenVectors, 180) || Compare.EQ(angleBetweenVectors, 360) || Compare.EQ(angleBetweenVectors, -180) || Compare.EQ(angleBetweenVectors, -360);
        }

        return areSimilar;
      }

      /// <summary>
      /// Rounds the stored length in place; the constructor uses one digit, so 1234.56 becomes
      /// 1234.6.
      /// </summary>
      public void Round(int digits)
      {
        this.Length = Math.Round(this.Length, digits);
      }

      /// <summary>
      /// Scans each pair of neighbouring points and keeps the first pair with the strictly greatest
      /// distance, then returns its first or second point; an empty segment gives null. Example:
      /// points (0,0,0), (0,100,0), (300,100,0) have gaps 100 and 300, so MainPoint1 is (0,100,0)
      /// and MainPoint2 is (300,100,0).
      /// </summary>
      private Point GetMainPoint(bool pointOne)
      {
        if (this.Count == 0)
          return null;

        int indexOfLongest = 0;
        double longestDistance = 0;

        for (int i = 0; i < this.Count - 1; i++)
        {
          double distanceOfPoints = Geo.GetDistanceBeetveenTwoPoints3D(this[i], this[i + 1]);
          if (Compare.GT(distanceOfPoints, longestDistance))
          {
            indexOfLongest = i;
            longestDistance = distanceOfPoints;
          }
        }

        if (pointOne)
          return this[indexOfLongest];
        else
          return this[indexOfLongest + 1];
      }
    }

    public partial class RebarGeometry : List<Point>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      private System.Collections.ArrayList bendingRadiuses;
      /// <summary>
      /// Bend radii as boxed doubles; entries are cast to double wherever they are read. The list
      /// is kept aligned with Shape.Points by reversing both together.
      /// </summary>
      public System.Collections.ArrayList BendingRadiuses
      {
          get { return this.bendingRadiuses; }
          private set { this.bendingRadiuses = value; }
      }

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      private double diameter;
      public double Diameter
      {
          get { return this.diameter; }
          private set { this.diameter = value; }
      }

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      private RebarHookData endHook;
      public RebarHookData EndHook
      {
          get { return this.endHook; }
          private set { this.endHook = value; }
      }

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      private double mandrelSize;
      /// <summary>
      /// Twice the common bending radius when every bend has the same radius; stays 0 when radii
      /// differ or there are no bends.
      /// </summary>
      public double MandrelSize
      {
          get { return this.mandrelSize; }
          private set { this.mandrelSize = value; }
      }

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      private string rebarSize;
      /// <summary>
      /// Size string taken from the Tekla object; RebarInfo parses a number out of it.
      /// </summary>
      public string RebarSize
      {
          get { return this.rebarSize; }
          private set { this.rebarSize = value; }
      }

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      private PolyLine shape;
      /// <summary>
      /// Polyline of the bar including hooks; its points are what this list is filled with at the
      /// end of construction.
      /// </summary>
      public PolyLine Shape
      {
          get { return this.shape; }
          private set { this.shape = value; }
      }

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      private RebarHookData startHook;
      public RebarHookData StartHook
      {
          get { return this.startHook; }
          private set { this.startHook = value; }
      }

      /// <summary>
      /// All three arguments are required. The hooked geometry supplies shape, radii and diameter;
      /// the hook-free geometry is used only to detect which ends really carry a hook.
      /// </summary>
      public RebarGeometry(Reinforcement reinforcement, Tekla.Structures.Model.RebarGeometry rebarGeometry, Tekla.Structures.Model.RebarGeometry rebarGeometryNoHooks)
      {
        if (reinforcement == null || rebarGeometry == null || rebarGeometryNoHooks == null)
          throw new ArgumentNullException();

        // iniital parameters from Tekla
        this.Diameter = rebarGeometry.Diameter;
        this.BendingRadiuses = rebarGeometry.BendingRadiuses;
        this.Shape = rebarGeometry.Shape;
        // Both hooks start as NO_HOOK so they are defined even for reinforcement kinds that none
        // of the branches below handle.
        this.StartHook = new RebarHookData();
        this.StartHook.Shape = RebarHookData.RebarHookShapeEnum.NO_HOOK;
        this.EndHook = new RebarHookData();
        this.EndHook.Shape = RebarHookData.RebarHookShapeEnum.NO_HOOK;

        // Mandrel size is set only when all radii are equal within tolerance: radii 40, 40, 40
        // give 80, while 40, 40, 50 leave it at the default 0.
        if (this.BendingRadiuses.Count > 0)
        {
          bool equalBendings = true;
          for (int i = 1; i < this.BendingRadiuses.Count && equalBendings; i++)
            if (Compare.NE((double)this.BendingRadiuses[i - 1], (double)this.BendingRadiuses[i]))
              equalBendings = false;
          if (equalBendings)
            this.MandrelSize = (double)this.BendingRadiuses[0] * 2.0;
        }
        else
          this.MandrelSize = 0;

        // Hook data and size come from whichever of the four reinforcement kinds is given; any
        // other kind keeps the NO_HOOK hooks and a null size.
        if (reinforcement is SingleRebar)
        {
          var singleRebar = reinforcement as SingleRebar;
          this.StartHook = singleRebar.StartHook;
          this.EndHook = singleRebar.EndHook;
          this.RebarSize = singleRebar.Size;
        }
        else if(reinforcement is RebarGroup)
        {
          var rebarGroup = reinforcement as RebarGroup;
          this.StartHook = rebarGroup.StartHook;
          this.EndHook = rebarGroup.EndHook;
          this.RebarSize = rebarGroup.Size;
        }
        else if (reinforcement is RebarMesh)
        {
          var rebarMesh = reinforcement as RebarMesh;
          this.StartHook = rebarMesh.StartHook;
          this.EndHook = rebarMesh.EndHook;
          // For a mesh bar, a two-point shape reads the cross size and any other shape the
          // longitudinal size.
          this.RebarSize = this.Shape.Points.Count == 2 ? rebarMesh.CrossSize : rebarMesh.LongitudinalSize;
        }
        else if (reinforcement is CircleRebarGroup)
        {
          var circleRebarGroup = reinforcement as CircleRebarGroup;
          this.StartHook = circleRebarGroup.StartHook;
          this.EndHook = circleRebarGroup.EndHook;
          this.RebarSize = circleRebarGroup.Size;
        }


        // check hooks, if there are no hook of one point of it's known, set it's hook as NONE
        var noHookPoints = Geo.ConvertPolygon(rebarGeometryNoHooks);
        // When the hooked and unhooked polylines begin or end at the same point, that end carries
        // no hook geometry, so its hook shape is forced to NO_HOOK whatever the reinforcement
        // reported.
        var hookedPoints = Geo.ConvertPolygon(this.Shape);
        if (Geo.CompareTwoPoints3D(noHookPoints.First(), hookedPoints.First()))
          this.StartHook.Shape = RebarHookData.RebarHookShapeEnum.NO_HOOK;
        if (Geo.CompareTwoPoints3D(noHookPoints.Last(), hookedPoints.Last()))
          this.EndHook.Shape = RebarHookData.RebarHookShapeEnum.NO_HOOK;

        this.RemoveStraightBendings(reinforcement);

        // The points are copied after the checks above, so this list mirrors Shape.Points as it
        // stands at the end of construction.
        this.AddRange(this.Shape.Points.ToArray().Cast<Point>().ToList());
      }

      /// <summary>
      /// Hides List.Reverse so that the point list, the hook data, the shape points and the radii
      /// flip together; flipping only some of them would pair hooks and radii with the wrong end.
      /// </summary>
      public virtual new void Reverse()
      {
        base.Reverse();
        var temporaryHookDataHolder = this.StartHook;
        this.StartHook = this.EndHook;
        this.EndHook = temporaryHookDataHolder;
        this.Shape.Points.Reverse();
        this.BendingRadiuses.Reverse();
      }

      /// <summary>
      /// Runs the hook check on the start, then reverses radii and shape so the end becomes the
      /// start, runs the check again, and reverses back. The tuple says for each end whether a
      /// radius was dropped; UpdateStartHook and UpdateEndHook read it.
      /// </summary>
      public Tuple<bool,bool> UpdatePoints()
      {
        bool startHookRemoved = this.RemoveHookPoints(this.StartHook);
        this.BendingRadiuses.Reverse();

        this.Shape.Points.Reverse();
        bool endHookRemoved = this.RemoveHookPoints(this.EndHook);
        this.BendingRadiuses.Reverse();
        this.Shape.Points.Reverse();

        return new Tuple<bool, bool>(startHookRemoved, endHookRemoved);
      }

      /// <summary>
      /// Remove points after hook
      /// </summary>
      /// <param name="rebarHookData"></param>
      /// <returns>true - removed (oposide calculation), false - not removed</returns>
      private bool RemoveHookPoints(RebarHookData rebarHookData)
      {
        bool isRemovePoint = false;
        // A hook qualifies only when it exists, the shape has more than three points and its angle
        // lies in [-180, -90) or (90, 180]. Example: a 135° hook on a five-point shape qualifies,
        // a 90° hook does not. The radius at index 1, counted from the current start, is then
        // removed.
        if (rebarHookData.Shape != RebarHookData.RebarHookShapeEnum.NO_HOOK &&
            this.Shape.Points.Count > 3 && ((Compare.GE(rebarHookData.Angle, -180) && Compare.LT(rebarHookData.Angle, -90)) ||
                                            (Compare.GT(rebarHookData.Angle, 90) && Compare.LE(rebarHookData.Angle, 180))))
        {
          isRemovePoint = true;
          // remove a hook with short segmented edge
          this.BendingRadiuses.RemoveAt(1);
        }

        return isRemovePoint;
      }
    }

    #region Fields
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private List<double> bendingYAngles;
    /// <summary>
    /// One bending angle in degrees per segment, measured in the frame left by the previous
    /// segment; index i goes with segment i, and hook folding removes entries together with their
    /// segments.
    /// </summary>
    public List<double> BendingYAngles
    {
      get { return this.bendingYAngles; }
      private set { this.bendingYAngles = value; }
    }
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private RebarGeometry geometry;
    /// <summary>
    /// The wrapped geometry; it is rebuilt from the hook-free geometry when a circular group is
    /// collapsed to a line.
    /// </summary>
    public RebarGeometry Geometry
    {
      get { return this.geometry; }
      private set { this.geometry = value; }
    }

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int indexOfLongestSegment2D;
    /// <summary>
    /// Index of the segment whose main points are farthest apart in projection; the final value
    /// comes from UpdateLineValue, like the 3D index below.
    /// </summary>
    public int IndexOfLongestSegment2D
    {
      get { return this.indexOfLongestSegment2D; }
      private set { this.indexOfLongestSegment2D = value; }
    }

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int indexOfLongestSegment3D;
    public int IndexOfLongestSegment3D
    {
      get { return this.indexOfLongestSegment3D; }
      private set { this.indexOfLongestSegment3D = value; }
    }

    public RebarInfo.Segment LongestSegment2D
    {
      // Indexes this list directly, so reading it on an empty list throws.
      get { return this[IndexOfLongestSegment2D]; }
    }

    public RebarInfo.Segment LongestSegment3D
    {
      get { return this[IndexOfLongestSegment3D]; }
    }

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private double mandrelSize;
    /// <summary>
    /// Copied from the geometry at construction; reset to 0 when a circular group is turned into a
    /// coil segment.
    /// </summary>
    public double MandrelSize
    {
      get { return this.mandrelSize; }
      private set { this.mandrelSize = value; }
    }

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string nominalDiameter;
    /// <summary>
    /// Raw size string; the constructor parses a numeric copy of it for length corrections.
    /// </summary>
    public string NominalDiameter
    {
      get { return this.nominalDiameter; }
      private set { this.nominalDiameter = value; }
    }

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private Tekla.Structures.Model.Reinforcement parent;
    public Tekla.Structures.Model.Reinforcement Parent
    {
      get { return this.parent; }
      private set { this.parent = value; }
    }

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private List<double> rotationXAngles;
    /// <summary>
    /// One rotation angle in degrees per segment about the local X axis, kept parallel to
    /// BendingYAngles.
    /// </summary>
    public List<double> RotationXAngles
    {
      get { return this.rotationXAngles; }
      private set { this.rotationXAngles = value; }
    }

    /// <summary>
    /// Segments at an index with no bending radius get their length rounded to this many decimals;
    /// others keep full precision until the final one-decimal rounding.
    /// </summary>
    const int numberOfDecimals = 2;
    SummaryType summaryType;
    #endregion

    /// <summary>
    /// Fetches the geometry at geometryIndex with and without hooks and delegates; an index beyond
    /// either list throws, and a null reinforcement fails on the first call.
    /// </summary>
    public RebarInfo(Tekla.Structures.Model.Reinforcement reinforcement, int geometryIndex, SummaryType lengthsType = SummaryType.RealTeklaLength)
       : this(reinforcement, reinforcement.GetRebarGeometries(true)[geometryIndex] as Tekla.Structures.Model.RebarGeometry, reinforcement.GetRebarGeometries(false)[geometryIndex] as Tekla.Structures.Model.RebarGeometry, lengthsType)
    {
    }

    public RebarInfo(Tekla.Structures.Model.Reinforcement reinforcement, Tekla.Structures.Model.RebarGeometry geometryWithHooks, Tekla.Structures.Model.RebarGeometry geometryWithoutHooks, SummaryType lengthsType = SummaryType.RealTeklaLength)
    {
      this.summaryType = lengthsType;

      // save basic parameters
      this.Parent = reinforcement;

      // The geometry must exist before the parse below, since the size string is read from it.
      this.Geometry = new RebarGeometry(this.Parent, geometryWithHooks, geometryWithoutHooks);
      this.NominalDiameter = this.Geometry.RebarSize;
      this.MandrelSize = this.Geometry.MandrelSize;

      // fields init.
      this.RotationXAngles = new List<double>();
      this.BendingYAngles = new List<double>();
      this.IndexOfLongestSegment2D = 0;
      this.IndexOfLongestSegment3D = 0;
      // Working copy of the hooked shape points; the circular-group preparation may replace it
      // with a two-point list.
      var rebarPointsWithHooks = this.Geometry.Shape.Points.Cast<T3D.Point>().ToList();

      // These stay null, false and 0 unless the circular-group path runs, and
      // AddMiddlePointsAndSummaryAngle returns at once when they are null.
      List<Point> middlePoints = null;
      Tekla.Structures.Model.RebarGeometry rebarGeometryForBendingPath = null;
      LineSegment bendingPathLineSegment = null;
      bool flipped = false;
      double summaryAngle = 0;
      double nominalDiameter = 0;

      // diameters characters
        try
        {
            // First try: the whole size string as an invariant-culture number, such as "16" or
            // "16.0".
            nominalDiameter = Double.Parse(this.NominalDiameter, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture);
        }
        catch (Exception err)
        {
            try
            {
                err.ToString();

                // Second try: every character that is not a digit, minus sign or decimal point is
                // removed and the rest parsed again, so "16mm" yields 16. If this fails too, the
                // exception propagates and construction stops.
                string removeUnwantedCharacters = Regex.Replace(this.NominalDiameter, @"[^-.1234567890\" + System.Globalization.CultureInfo.InvariantCulture.NumberFormat.NumberDecimalSeparator + "]", "");
                nominalDiameter = Double.Parse(removeUnwantedCharacters, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (Exception errr)
            {
                 errr.ToString();
                 throw;
            }
        }
      
        // For a circular group without hooks and with uniform spacing, this swaps the point list
        // for two points one unit apart and fills the out values; otherwise everything keeps its
        // default.
        this.PrepareMiddlePointsAndBendingPathToLineConversion(geometryWithoutHooks, ref rebarPointsWithHooks, out middlePoints, out rebarGeometryForBendingPath, out bendingPathLineSegment, out flipped, out summaryAngle);

      // calculate rotation and bending angles
      this.AddRotationAndBendingAngles(rebarPointsWithHooks);
      // Relies on the angles just computed: CutPoints reads BendingYAngles to decide which ends to
      // trim at sharp bends.
      this.CutPoints(rebarPointsWithHooks);

      // update lengths      
      this.UpdateLengthsWithDeductions(this.Geometry, nominalDiameter);
      // Runs after the deductions, so hook segments it rebuilds replace corrected lengths; each
      // folded hook also removes one segment and one angle pair.
      this.UpdateHooks(rebarPointsWithHooks);

      // Adds one diameter to every segment and takes half back at both ends, a net gain of
      // (n−1)·d. Example: three segments with d = 12 gain 12 each and the ends lose 6 each, +24 in
      // total; a single segment gains 12 and loses 6 twice, so it is unchanged.
      if (this.summaryType == SummaryType.RealTeklaLength)
      {
        this.ForEach(f => { f.Length += nominalDiameter; });
        this.First().Length -= (nominalDiameter / 2);
        this.Last().Length -= (nominalDiameter / 2);
      }

      // Rounding happens before the coil data is added, so the developed length of a circular
      // group keeps full precision.
      this.ForEach(s => { s.Round(1); });

      this.AddMiddlePointsAndSummaryAngle(middlePoints, rebarGeometryForBendingPath, bendingPathLineSegment, flipped, summaryAngle);

      // Recomputes both longest-segment indices over the final list, overriding the provisional
      // values set in CutPoints.
      this.UpdateLineValue();
    }

    /// <summary>
    /// Angles, geometry, segment order and each segment's points are reversed together; the longest
    /// indices map i to Count−1−i, so index 1 of 4 becomes 2. Angle values keep their signs.
    /// </summary>
    public virtual new void Reverse()
    {
      this.RotationXAngles.Reverse();
      this.BendingYAngles.Reverse();
      this.Geometry.Reverse();
      this.IndexOfLongestSegment3D = this.Count - 1 - this.IndexOfLongestSegment3D;
      this.IndexOfLongestSegment2D = this.Count - 1 - this.IndexOfLongestSegment2D;
      base.Reverse();
      this.ForEach(f => { f.Reverse(); });
    }

    /// <summary>
    /// Acts only when the circular-group preparation produced middle points; the cast to
    /// CircleRebarGroup holds because that preparation returns early for any other parent. The
    /// straight placeholder segment gives way to one carrying the coil's length, and a rotation and
    /// a bending angle are appended.
    /// </summary>
    private void AddMiddlePointsAndSummaryAngle(List<Point> middlePoints, Tekla.Structures.Model.RebarGeometry rebarGeometryForMiddlePoints, LineSegment longestStraightSegment, bool flipped, double summaryAngle)
    {
      if (middlePoints == null || rebarGeometryForMiddlePoints == null)
        return;

      var circleRebarGroup = (CircleRebarGroup)this.Parent;
      var origin = new Point(0, 0, 0);
      this.MandrelSize = 0;
      // Segment 0 is emptied here; in RealTeklaLength mode it is removed below, otherwise it stays
      // as an empty first segment.
      this[0] = new Segment();

      // The first radius value is taken as the outer radius R, and the circumference is 2πR.
      var outerRadius = circleRebarGroup.RadiusValues.Cast<double>().ToList()[0];
      var radiusPoint = new Point(outerRadius, 0, 0);
      double bendingAngle = 0;
      double rotationAngle = 0;
      var circumference = 2 * Math.PI * outerRadius;
      double fullLength = 0;

      if (circleRebarGroup.StirrupType == CircleRebarGroup.CircleRebarGroupStirrupTypeEnum.STIRRUP_TYPE_POLYGONAL)
      {
        // Polygonal stirrup: the length is the circumference minus both offsets, and the bending
        // angle is that share of 360°. Example: R = 500 gives 3141.59; offsets 100 and 100 leave
        // 2941.59, about 337.1°.
        fullLength = circumference - circleRebarGroup.StartPointOffsetValue - circleRebarGroup.EndPointOffsetValue;
        bendingAngle = 360 * (fullLength / circumference);

        // Only a full turn or more gets a rotation, taken from a point offset by the bar diameter
        // from the radius point.
        if (Compare.GE(bendingAngle, 360))
        {
          var diameterPoint = new Point(outerRadius, rebarGeometryForMiddlePoints.Diameter, 0);
          rotationAngle = Geo.GetAngle3D(origin, radiusPoint, diameterPoint) * Constants.RAD_TO_DEG;
        }
      }
      else
      {
        // Spiral: turns = bending path length / first spacing, length = circumference × turns,
        // rotation = asin(pitch/R). Example: R = 500, pitch 100 and path 1000 give 10 turns,
        // length 31415.9, rotation about 11.54° and bending 3600°.
        var pitch = (double)circleRebarGroup.Spacings[0];
        var numberOfTurns = Geo.GetDistanceBeetveenTwoPoints3D(longestStraightSegment.Point1, longestStraightSegment.Point2) / pitch;
        fullLength = circumference * numberOfTurns;
        var pitchRatio = pitch / outerRadius;
        rotationAngle = Math.Asin(pitchRatio) * Constants.RAD_TO_DEG;

        // asin returns NaN when pitch/R leaves [−1, 1]; the rotation is then set to 90°, and a
        // pitch greater than R also scales the length by pitch/R.
        if (double.IsNaN(rotationAngle))
        {
          rotationAngle = 90;
          if (Compare.GT(pitch, outerRadius))
            fullLength *= pitchRatio;
        }

        bendingAngle = 360 * (fullLength / circumference);
      }

      // The rotation sign follows the flipped flag set when the two middle points were ordered.
      if (!flipped)
        rotationAngle *= -1;

      // The first rotation slot is overwritten with the tilt of the bending path computed during
      // preparation.
      this.RotationXAngles[0] = summaryAngle;
      this.RotationXAngles.Add(rotationAngle);
      this.BendingYAngles.Add(bendingAngle);

      // RealTeklaLength appends the developed length and drops the emptied segment; the other mode
      // appends a segment whose length is the outer radius.
      if (this.summaryType == SummaryType.RealTeklaLength)
      {
        this.Add(new Segment(fullLength, this.Geometry.ToArray()));
        this.RemoveAt(0);
      }
      else
        this.Add(new Segment(outerRadius, this.Geometry.ToArray()));
    }

    /// <summary>
    /// Computes one rotation and one bending angle per segment, each measured in a frame built from
    /// the previous segment's angles, so every pair describes a segment relative to its
    /// predecessor.
    /// </summary>
    private void AddRotationAndBendingAngles(List<T3D.Point> rebarPointsWithHooks)
    {
      SetPlane sp = new SetPlane(new Tekla.Structures.Model.Model());
      sp.Add(rebarPointsWithHooks);

      // The first frame aligns local X with the horizontal projection of the first segment. The
      // angle is the signed angle from global X, positive toward +Y: a first segment along +Y
      // gives 90, and one along −Y gives −90.
      var changeVector = new Vector(rebarPointsWithHooks[1] - rebarPointsWithHooks[0]);
      changeVector.Z = 0;

      // rotate points first transforamation
      var angle = changeVector.GetAngleBetween(new Vector(1, 0, 0)) * Constants.RAD_TO_DEG * (changeVector.Y < 0 ? -1 : 1);
      var rm = T3D.MatrixFactory.Rotate(-angle * Constants.DEG_TO_RAD, new Vector(0, 0, 1000));
      var pTransformed = rm.Transform(new Point(0, 0, 0) + new Vector(0, 1000, 0));
      var pTransformed1 = rm.Transform(new Point(0, 0, 0) + new Vector(1000, 0, 0));
      var newVector1 = new Vector(pTransformed - new Point(0, 0, 0));
      var newVector2 = new Vector(pTransformed1 - new Point(0, 0, 0));

      sp.Begin(new CoordinateSystem(rebarPointsWithHooks[0], newVector2, newVector1));

      // coordintes
      double rotationXAngle = 0, bendingYAngle = 0;
      IndexOfLongestSegment2D = 0;
      IndexOfLongestSegment3D = 0;

      GetAngles(new LineSegment(rebarPointsWithHooks[0], rebarPointsWithHooks[1]), ref rotationXAngle, ref bendingYAngle);
      RotationXAngles.Add(rotationXAngle);
      BendingYAngles.Add(bendingYAngle);

      // For each later segment, two frames are opened at its start: one rotated about X by the
      // previous rotation angle, then one rotated about Y by the previous bending angle. GetAngles
      // then measures the segment in that frame.
      for (int i = 1; i<rebarPointsWithHooks.Count - 1; i++)
      {
        T3D.Point startPoint = rebarPointsWithHooks[i];
        T3D.Point endPoint = rebarPointsWithHooks[i + 1];
        rm = T3D.MatrixFactory.Rotate(-RotationXAngles[i - 1] * Constants.DEG_TO_RAD, new Vector(1000, 0, 0));
        pTransformed = rm.Transform(new Point(0, 0, 0) + new Vector(0, 1000, 0));
        var newY = new Vector(pTransformed - new Point(0, 0, 0));
        sp.Begin(new CoordinateSystem(startPoint, new Vector(1000, 0, 0), newY));

        rm = T3D.MatrixFactory.Rotate(BendingYAngles[i - 1] * Constants.DEG_TO_RAD, new Vector(0, 1000, 0));
        var p2Transformed = rm.Transform(new Point(0, 0, 0) + new Vector(1000, 0, 0));
        var newVectorXY = new Vector(p2Transformed - new Point(0, 0, 0));
        sp.Begin(new CoordinateSystem(startPoint, newVectorXY, new Vector(0, 1000, 0)));

        GetAngles(new LineSegment(startPoint, endPoint), ref rotationXAngle, ref bendingYAngle);
        BendingYAngles.Add(bendingYAngle);
        RotationXAngles.Add(rotationXAngle);
      }

      // clear
      for (int noOfActions = 0; noOfActions < rebarPointsWithHooks.Count * 2 - 2; noOfActions++)
      {
        // Closes the frames opened above; the number of End calls is fixed by the point count.
        sp.End();
      }
    }
    
    /// <summary>
    /// Builds one segment per pair of consecutive points. Where the corner at an end exceeds 90°,
    /// the length is measured to a tangent point of the bend arc instead of to the corner; the
    /// points stored in the segment stay the original corners.
    /// </summary>
    private void CutPoints(List<Point> rebarPointsWithHooks)
    {
      if (rebarPointsWithHooks.Count > 2)
      {
        SetPlane s2 = new SetPlane(new Tekla.Structures.Model.Model());
        s2.Add(rebarPointsWithHooks);
        s2.Begin(Geo.GetCoordinateSystemFromPolygon(rebarPointsWithHooks));

        Segment longestSegment = new Segment();
        double longestSegment2D = double.MinValue;

        for (int i = 1; i < rebarPointsWithHooks.Count; i++)
        {
          var startPoint = new Point(rebarPointsWithHooks[i - 1]);
          var endPoint = new Point(rebarPointsWithHooks[i]);

          // BendingYAngles[i] belongs to the next segment, so it describes the corner at point i.
          // The arc radius is the bending radius plus half the diameter, measured to the bar axis.
          if (i + 1 < rebarPointsWithHooks.Count && Compare.GT(Math.Abs(this.BendingYAngles[i]), 90))
          {
            var bendingPointC = new Point(rebarPointsWithHooks[i + 1]);
            double bendingRadius = (double)this.Geometry.BendingRadiuses[i - 1] + this.Geometry.Diameter / 2;
            var bendingPoints = RebarInfo.GetSafeTangentPointsBetweenTwoLinesWithOneCommonPointInside(endPoint, startPoint, bendingPointC, bendingRadius);

            // Both candidate arc points are projected onto the segment, and the projection of the
            // candidate lying farther from the segment becomes the new end.
            var safeTanPoint1 = Geo.GetClosestPointBetweenPointAndLineSegment3D(bendingPoints[1], startPoint, endPoint, true);
            var safeTanPoint2 = Geo.GetClosestPointBetweenPointAndLineSegment3D(bendingPoints[2], startPoint, endPoint, true);
            if (Compare.GT(Geo.GetDistanceBeetveenTwoPoints3D(safeTanPoint1, bendingPoints[1]), Geo.GetDistanceBeetveenTwoPoints3D(safeTanPoint2, bendingPoints[2])))
              endPoint = safeTanPoint1;
            else
              endPoint = safeTanPoint2;
          }

          // The same trimming at the start uses the corner at point i−1 and the radius before it.
          if (i > 1 && Compare.GT(Math.Abs(this.BendingYAngles[i - 1]), 90))
          {
            var bendingPointC = new Point(rebarPointsWithHooks[i - 2]);
            double bendingRadius = (double)this.Geometry.BendingRadiuses[i - 2] + this.Geometry.Diameter / 2;
            var bendingPoints = RebarInfo.GetSafeTangentPointsBetweenTwoLinesWithOneCommonPointInside(startPoint, endPoint, bendingPointC, bendingRadius);

            var safeTanPoint1 = Geo.GetClosestPointBetweenPointAndLineSegment3D(bendingPoints[1], endPoint, startPoint, true);
            var safeTanPoint2 = Geo.GetClosestPointBetweenPointAndLineSegment3D(bendingPoints[2], endPoint, startPoint, true);
            if (Compare.GT(Geo.GetDistanceBeetveenTwoPoints3D(safeTanPoint1, bendingPoints[1]), Geo.GetDistanceBeetveenTwoPoints3D(safeTanPoint2, bendingPoints[2])))
              startPoint = safeTanPoint1;
            else
              startPoint = safeTanPoint2;
          }

          double distance = Distance.PointToPoint(startPoint, endPoint);
          double distance2D = Geo.GetDistanceBeetveenTwoPoints2D(startPoint, endPoint);

          // With a radius at this index the length keeps full precision; otherwise it is rounded
          // to numberOfDecimals.
          if (this.Geometry.BendingRadiuses != null && this.Geometry.BendingRadiuses.Count > i - 1)
            this.Add(new Segment(distance, rebarPointsWithHooks[i - 1], rebarPointsWithHooks[i]));
          else
            this.Add(new Segment(Math.Round(distance, numberOfDecimals), rebarPointsWithHooks[i - 1], rebarPointsWithHooks[i]));

          // Provisional longest indices: the 3D one uses the tolerant > on Length and the 2D one
          // the projected distance. UpdateLineValue recomputes both later.
          if (this[Count - 1] > longestSegment)
          {
            longestSegment = this[Count - 1];
            this.IndexOfLongestSegment3D = i;
          }
          if (Compare.GT(distance2D, longestSegment2D))
          {
            longestSegment2D = distance2D;
            this.IndexOfLongestSegment2D = i;
          }
        }

        s2.End();
      }
      else
      {
        // Two points give a single straight segment spanning their full distance.
        this.Add(new Segment(Distance.PointToPoint(rebarPointsWithHooks[0], rebarPointsWithHooks[1]), rebarPointsWithHooks[0], rebarPointsWithHooks[1]));
      }
    }

    /// <summary>
    /// Sets each length to its CutPoints length plus the difference between a bend-deduction length
    /// and a cut length. The cut length trims corners over 90° as CutPoints does and pushes ends
    /// past other corners. The correction is applied through Segment's + operator, so the points
    /// are kept.
    /// </summary>
    private void UpdateLengthsWithDeductions(RebarGeometry geometry, double nominalDiameter)
    {
      var deductionLengths = RebarInfo.GetDeductionLengths(geometry);
      var cutLengths = new List<double>();
      var shapePoints = geometry.Shape.Points.Cast<Point>().ToList();

      SetPlane s2 = new SetPlane(new Tekla.Structures.Model.Model());
      s2.Add(shapePoints);
      s2.Begin(Geo.GetCoordinateSystemFromPolygon(shapePoints));

      for (int i = 1; i < shapePoints.Count; i++)
      {
        var startPoint = new Point(shapePoints[i - 1]);
        var endPoint = new Point(shapePoints[i]);
        Vector v2pCut = new Vector(endPoint - startPoint);
        v2pCut.Normalize();

        double changeStartVectorWith, changeEndVectorWith;

        //bending
        double angleV = this.BendingYAngles.Count > i ? this.BendingYAngles[i] : this.BendingYAngles[0];

        double angleVprev = this.BendingYAngles.Count > i - 1 ? this.BendingYAngles[i - 1] : this.BendingYAngles[0];

        // A corner sharper than 90° at the end moves the end to the arc tangent point, as in
        // CutPoints.
        if (i + 1 < shapePoints.Count && Compare.GT(Math.Abs(angleV), 90))
        {
          var bendingPointC = new Point(shapePoints[i + 1]);
          double bendingRadius = (double)geometry.BendingRadiuses[i - 1] + geometry.Diameter / 2;
          var bendingPoints = RebarInfo.GetSafeTangentPointsBetweenTwoLinesWithOneCommonPointInside(endPoint, startPoint, bendingPointC, bendingRadius);

          var safeTanPoint1 = Geo.GetClosestPointBetweenPointAndLineSegment3D(bendingPoints[1], startPoint, endPoint, true);
          var safeTanPoint2 = Geo.GetClosestPointBetweenPointAndLineSegment3D(bendingPoints[2], startPoint, endPoint, true);
          if (Compare.GT(Geo.GetDistanceBeetveenTwoPoints3D(safeTanPoint1, bendingPoints[1]), Geo.GetDistanceBeetveenTwoPoints3D(safeTanPoint2, bendingPoints[2])))
            endPoint = safeTanPoint1;
          else
            endPoint = safeTanPoint2;
        }

        // For a bend strictly between 0° and 90°, the end is pushed along the segment by
        // (d/2)/tan(a). Here a is what Geo.GetAngle3D returns for the end point, a unit step back
        // along the segment and a unit step along the corner bisector. Example: d = 12 and a = 45°
        // give a push of 6.
        if (i + 1 < shapePoints.Count && Compare.LT(Math.Abs(angleV), 90) && Compare.GT(Math.Abs(angleV), 0))
        {
          var bendingPointn = new Point(shapePoints[i + 1]); 
          var v2pBendingN = new Vector(bendingPointn - endPoint);
          v2pBendingN.Normalize();
          var v2pMn1 = new Vector(startPoint - endPoint);
          v2pMn1.Normalize();

          var bisector2vVectorBending = new Vector(v2pBendingN + v2pMn1);
          bisector2vVectorBending.Normalize();

          var pointOnSegment = endPoint + v2pMn1;

          double bendingCutPointAngle = Geo.GetAngle3D(endPoint, pointOnSegment, endPoint + bisector2vVectorBending);

          var bendingDistanceToDisplace = nominalDiameter / 2 / Math.Tan(bendingCutPointAngle);
          changeEndVectorWith = bendingDistanceToDisplace;
          endPoint = endPoint + v2pCut * bendingDistanceToDisplace;
        }
        else if (i < shapePoints.Count - 1)
        {
          changeEndVectorWith = nominalDiameter / 2;
          endPoint = endPoint + v2pCut * changeEndVectorWith;
        }

        // The start receives the mirrored treatment using the previous corner and is pushed
        // backwards along the segment; the first segment's start is never moved.
        if (i > 1 && Compare.GT(Math.Abs(angleVprev), 90))
        {
          var bendingPointC = new Point(shapePoints[i - 2]);
          double bendingRadius = (double)geometry.BendingRadiuses[i - 2] + geometry.Diameter / 2;
          var bendingPoints = RebarInfo.GetSafeTangentPointsBetweenTwoLinesWithOneCommonPointInside(startPoint, endPoint, bendingPointC, bendingRadius);

          var safeTanPoint1 = Geo.GetClosestPointBetweenPointAndLineSegment3D(bendingPoints[1], endPoint, startPoint, true);
          var safeTanPoint2 = Geo.GetClosestPointBetweenPointAndLineSegment3D(bendingPoints[2], endPoint, startPoint, true);
          if (Compare.GT(Geo.GetDistanceBeetveenTwoPoints3D(safeTanPoint1, bendingPoints[1]), Geo.GetDistanceBeetveenTwoPoints3D(safeTanPoint2, bendingPoints[2])))
            startPoint = safeTanPoint1;
          else
            startPoint = safeTanPoint2;
        }

        if (i > 1 && Compare.LT(Math.Abs(angleVprev), 90) && Compare.GT(Math.Abs(angleVprev), 0))
        {
          var bendingPointnp = new Point(shapePoints[i - 2]);
          var v2pBendingNp = new Vector(bendingPointnp - startPoint);
          v2pBendingNp.Normalize();
          var v2pMn1p = new Vector(endPoint - startPoint);
          v2pMn1p.Normalize();

          var bisector2vVectorBendingp = new Vector(v2pBendingNp + v2pMn1p);
          bisector2vVectorBendingp.Normalize();

          var pointOnSegmentp = startPoint + v2pMn1p;

          double bendingCutPointAnglep = Geo.GetAngle3D(startPoint, pointOnSegmentp, startPoint + bisector2vVectorBendingp);

          var bendingDistanceToDisplacep = nominalDiameter / 2 / Math.Tan(bendingCutPointAnglep);
          changeStartVectorWith = bendingDistanceToDisplacep;
          startPoint = startPoint - v2pCut * bendingDistanceToDisplacep;
        }
        else if (i != 1)
        {
          changeStartVectorWith = nominalDiameter / 2;
          startPoint = startPoint - v2pCut * changeStartVectorWith;
        }

        double distance = Distance.PointToPoint(startPoint, endPoint);

        // Uses the same rounding rule as CutPoints.
        if (geometry.BendingRadiuses != null && geometry.BendingRadiuses.Count > i - 1)
          cutLengths.Add(distance);
        else
          cutLengths.Add(Math.Round(distance, numberOfDecimals));
      }

      s2.End();

      // Needs one deduction and one cut length per segment; both lists hold one entry per shape
      // segment. Example: a CutPoints length of 300, a deduction of 306 and a cut of 312 give 294.
      for (int i = 0; i < this.Count; i++)
        this[i] = this[i] + (deductionLengths[i] - cutLengths[i]);
    }

    /// <summary>
    /// Drops radii for qualifying hooks, then folds each such hook's two outer segments into one.
    /// When exactly three segments remain and both ends yielded special points, the middle length
    /// becomes the distance between those points.
    /// </summary>
    private void UpdateHooks(List<Point> rebarPoints)
    {
      var removedHookPoints = this.Geometry.UpdatePoints();
      var startSpecialPoint = this.UpdateStartHook(rebarPoints, removedHookPoints);
      var endSpecialPoint = this.UpdateEndHook(rebarPoints, removedHookPoints);

      if (this.Count - 2 == 1 && startSpecialPoint != null && endSpecialPoint != null)
        this[1].Length = Geo.GetDistanceBeetveenTwoPoints3D(startSpecialPoint, endSpecialPoint);
    }

    /// <summary>
    /// Runs only when the start hook lost its radius and at least two segments exist. Unless the
    /// hook angle is ±180°, the hook and next segments are rebuilt from the corner where the hook
    /// line meets the next straight line.
    /// </summary>
    private Point UpdateStartHook(List<Point> rebarPoints, Tuple<bool, bool> removedHookPoints)
    {
      Point specialPoint = null;
      if (!(removedHookPoints.Item1 && this.Count > 1))
        return specialPoint;

      SetPlane setPlane = new SetPlane(new Tekla.Structures.Model.Model());
      setPlane.Add(rebarPoints);
      setPlane.Begin(Geo.GetCoordinateSystemFromPolygon(rebarPoints));

      if (Compare.NE(Math.Abs(this.Geometry.StartHook.Angle), 180))
      {
        // The first three points form the hook, and point 3 is the far end of the next straight
        // line.
        var hookPoints = new List<Point>() { rebarPoints[0], rebarPoints[1], rebarPoints[2] };
        var hookEnd = rebarPoints[0];
        var nextPoint = rebarPoints[3];

        if (rebarPoints.Count > 4 && Compare.LT(Geo.GetAngle3D(nextPoint, rebarPoints[4], rebarPoints[2]), Constants.PI / 2))
        {
          var nextLine = new LineSegment(rebarPoints[2], nextPoint);
          var bendingRadius = (double)this.Geometry.BendingRadiuses[2];
          var bendingPoints = RebarInfo.GetSafeTangentPointsBetweenTwoLinesWithOneCommonPointInside(nextPoint, rebarPoints[2], rebarPoints[4], bendingRadius);
          var safeTanPoint1 = Geo.GetClosestPointBetweenPointAndLineSegment3D(bendingPoints[1], nextLine, true);
          var safeTanPoint2 = Geo.GetClosestPointBetweenPointAndLineSegment3D(bendingPoints[2], nextLine, true);
          if (Compare.GT(Geo.GetDistanceBeetveenTwoPoints3D(safeTanPoint1, bendingPoints[1]), Geo.GetDistanceBeetveenTwoPoints3D(safeTanPoint2, bendingPoints[2])))
            nextPoint = safeTanPoint1;
          else
            nextPoint = safeTanPoint2;
        }

        var intersection = T3D.Intersection.LineToLine(new T3D.Line(hookEnd, rebarPoints[1]), new T3D.Line(rebarPoints[2], nextPoint));
        RebarInfo.GetSpecialPoint(hookEnd, intersection.Point1, nextPoint, this.Geometry, 0);

        // Hooks over 90° are measured to the tangent points of an arc whose radius is the hook
        // radius plus half the diameter; smaller hooks are measured straight to the corner.
        if (Compare.GT(Math.Abs(this.Geometry.StartHook.Angle), 90))
        {
          double hookRadius = this.Geometry.StartHook.Radius + this.Geometry.Diameter / 2;
          var hookBendingPoints = RebarInfo.GetSafeTangentPointsBetweenTwoLinesWithOneCommonPointInside(intersection.Point1, hookEnd, nextPoint, hookRadius);
          var hookTanPoint1 = Geo.GetClosestPointBetweenPointAndLineSegment3D(hookBendingPoints[1], intersection.Point1, hookEnd, true);
          var hookTanPoint2 = Geo.GetClosestPointBetweenPointAndLineSegment3D(hookBendingPoints[2], intersection.Point1, hookEnd, true);
          var nextTanPoint1 = Geo.GetClosestPointBetweenPointAndLineSegment3D(hookBendingPoints[1], intersection.Point1, nextPoint, true);
          var nextTanPoint2 = Geo.GetClosestPointBetweenPointAndLineSegment3D(hookBendingPoints[2], intersection.Point1, nextPoint, true);

          Segment hookSegment;
          if (Compare.GT(Geo.GetDistanceBeetveenTwoPoints3D(hookTanPoint1, hookBendingPoints[1]), Geo.GetDistanceBeetveenTwoPoints3D(hookTanPoint2, hookBendingPoints[2])))
            hookSegment = new Segment(Geo.GetDistanceBeetveenTwoPoints3D(hookEnd, hookTanPoint1), hookPoints.ToArray());
          else
            hookSegment = new Segment(Geo.GetDistanceBeetveenTwoPoints3D(hookEnd, hookTanPoint2), hookPoints.ToArray());

          Segment nextSegment;
          if (Compare.GT(Geo.GetDistanceBeetveenTwoPoints3D(nextTanPoint1, hookBendingPoints[1]), Geo.GetDistanceBeetveenTwoPoints3D(nextTanPoint2, hookBendingPoints[2])))
            nextSegment = new Segment(Geo.GetDistanceBeetveenTwoPoints3D(nextPoint, nextTanPoint1), hookPoints.ToArray());
          else
            nextSegment = new Segment(Geo.GetDistanceBeetveenTwoPoints3D(nextPoint, nextTanPoint2), hookPoints.ToArray());

          this[0] = hookSegment;
          this[1] = nextSegment;
        }
        else
        {
          this[0] = new Segment(Geo.GetDistanceBeetveenTwoPoints3D(hookEnd, intersection.Point1), hookPoints.ToArray());
          this[1] = new Segment(Geo.GetDistanceBeetveenTwoPoints3D(nextPoint, intersection.Point1), hookPoints.ToArray());
        }

        // The special point handed back to UpdateHooks is computed with the first bending radius.
        specialPoint = new Point(RebarInfo.GetSpecialPoint(nextPoint, intersection.Point1, hookEnd, this.Geometry, 0));
      }

      if (specialPoint != null)
        setPlane.Add(specialPoint);
      setPlane.End();

      // In every branch, segment 1 is folded into segment 0. Its angles are added to those of the
      // following segment, its last point joins segment 0, and the segment and its angles are
      // removed, so each list shrinks by one.
      this.BendingYAngles[2] += this.BendingYAngles[1];
      this.RotationXAngles[2] += this.RotationXAngles[1];
      if (!this[0].Contains(this[1].Last()))
        this[0].Add(this[1].Last());

      this.RemoveAt(1);
      this.BendingYAngles.RemoveAt(1);
      this.RotationXAngles.RemoveAt(1);

      return specialPoint;
    }

    /// <summary>
    /// Mirror of UpdateStartHook for the last three points: the next line runs from lastIndex−2
    /// toward lastIndex−3, and the bend radius is the second-to-last one.
    /// </summary>
    private Point UpdateEndHook(List<Point> rebarPoints, Tuple<bool, bool> removedHookPoints)
    {
      Point specialPoint = null;
      if (!(removedHookPoints.Item2 && this.Count > 1))
        return specialPoint;

      SetPlane setPlane = new SetPlane(new Tekla.Structures.Model.Model());
      setPlane.Add(rebarPoints);
      setPlane.Begin(Geo.GetCoordinateSystemFromPolygon(rebarPoints));

      if (Compare.NE(Math.Abs(this.Geometry.EndHook.Angle), 180))
      {
        var lastIndex = rebarPoints.Count - 1;
        var hookPoints = new List<Point>() { rebarPoints[lastIndex - 2], rebarPoints[lastIndex - 1], rebarPoints[lastIndex] };
        var hookEnd = rebarPoints[lastIndex];
        var nextPoint = rebarPoints[lastIndex - 3];

        // The next point is trimmed to its tangent point only when a fifth point from the end
        // exists and the angle there is under 90°.
        if (lastIndex - 4 >= 0 && Compare.LT(Geo.GetAngle3D(nextPoint, rebarPoints[lastIndex - 4], rebarPoints[lastIndex - 2]), Constants.PI / 2))
        {
          var nextLine = new LineSegment(rebarPoints[lastIndex - 2], nextPoint);
          var bendingRadius = (double)this.Geometry.BendingRadiuses[this.Geometry.BendingRadiuses.Count - 2];
          var bendingPoints = RebarInfo.GetSafeTangentPointsBetweenTwoLinesWithOneCommonPointInside(nextPoint, rebarPoints[lastIndex - 2], rebarPoints[lastIndex - 4], bendingRadius);
          var safeTanPoint1 = Geo.GetClosestPointBetweenPointAndLineSegment3D(bendingPoints[1], nextLine, true);
          var safeTanPoint2 = Geo.GetClosestPointBetweenPointAndLineSegment3D(bendingPoints[2], nextLine, true);
          if (Compare.GT(Geo.GetDistanceBeetveenTwoPoints3D(safeTanPoint1, bendingPoints[1]), Geo.GetDistanceBeetveenTwoPoints3D(safeTanPoint2, bendingPoints[2])))
            nextPoint = safeTanPoint1;
          else
            nextPoint = safeTanPoint2;
        }

        var intersection = T3D.Intersection.LineToLine(new T3D.Line(hookEnd, rebarPoints[lastIndex - 1]), new T3D.Line(rebarPoints[lastIndex - 2], nextPoint));
        RebarInfo.GetSpecialPoint(hookEnd, intersection.Point1, nextPoint, this.Geometry, this.Geometry.BendingRadiuses.Count - 1);

        if (Compare.GT(Math.Abs(this.Geometry.EndHook.Angle), 90))
        {
          double hookRadius = this.Geometry.EndHook.Radius + this.Geometry.Diameter / 2;
          var hookBendingPoints = RebarInfo.GetSafeTangentPointsBetweenTwoLinesWithOneCommonPointInside(intersection.Point1, hookEnd, nextPoint, hookRadius);
          var hookTanPoint1 = Geo.GetClosestPointBetweenPointAndLineSegment3D(hookBendingPoints[1], intersection.Point1, hookEnd, true);
          var hookTanPoint2 = Geo.GetClosestPointBetweenPointAndLineSegment3D(hookBendingPoints[2], intersection.Point1, hookEnd, true);
          var nextTanPoint1 = Geo.GetClosestPointBetweenPointAndLineSegment3D(hookBendingPoints[1], intersection.Point1, nextPoint, true);
          var nextTanPoint2 = Geo.GetClosestPointBetweenPointAndLineSegment3D(hookBendingPoints[2], intersection.Point1, nextPoint, true);

          Segment hookSegment;
          if (Compare.GT(Geo.GetDistanceBeetveenTwoPoints3D(hookTanPoint1, hookBendingPoints[1]), Geo.GetDistanceBeetveenTwoPoints3D(hookTanPoint2, hookBendingPoints[2])))
            hookSegment = new Segment(Geo.GetDistanceBeetveenTwoPoints3D(hookEnd, hookTanPoint1), hookPoints.ToArray());
          else
            hookSegment = new Segment(Geo.GetDistanceBeetveenTwoPoints3D(hookEnd, hookTanPoint2), hookPoints.ToArray());

          Segment nextSegment;
          if (Compare.GT(Geo.GetDistanceBeetveenTwoPoints3D(nextTanPoint1, hookBendingPoints[1]), Geo.GetDistanceBeetveenTwoPoints3D(nextTanPoint2, hookBendingPoints[2])))
            nextSegment = new Segment(Geo.GetDistanceBeetveenTwoPoints3D(nextPoint, nextTanPoint1), hookPoints.ToArray());
          else
            nextSegment = new Segment(Geo.GetDistanceBeetveenTwoPoints3D(nextPoint, nextTanPoint2), hookPoints.ToArray());

          this[this.Count - 1] = hookSegment;
          this[this.Count - 2] = nextSegment;
        }
        else
        {
          this[this.Count - 1] = new Segment(Geo.GetDistanceBeetveenTwoPoints3D(hookEnd, intersection.Point1), hookPoints.ToArray());
          this[this.Count - 2] = new Segment(Geo.GetDistanceBeetveenTwoPoints3D(nextPoint, intersection.Point1), hookPoints.ToArray());
        }

        specialPoint = new Point(RebarInfo.GetSpecialPoint(nextPoint, intersection.Point1, hookEnd, this.Geometry, this.Geometry.BendingRadiuses.Count - 1));
      }

      if (specialPoint != null)
        setPlane.Add(specialPoint);
      setPlane.End();

      // The last angles absorb the second-to-last ones, and the second-to-last segment's first
      // point is inserted at the front of the last segment before that segment and its angles are
      // removed.
      this.BendingYAngles[this.BendingYAngles.Count - 1] += this.BendingYAngles[this.BendingYAngles.Count - 2];
      this.RotationXAngles[this.RotationXAngles.Count - 1] += this.RotationXAngles[this.RotationXAngles.Count - 2];
      if (!this[this.Count - 1].Contains(this[this.Count - 2].First()))
        this[this.Count - 1].Insert(0, this[this.Count - 2].First());

      this.RemoveAt(this.Count - 2);
      this.BendingYAngles.RemoveAt(this.BendingYAngles.Count - 2);
      this.RotationXAngles.RemoveAt(this.RotationXAngles.Count - 2);

      return specialPoint;
    }

    /// <summary>
    /// With strict comparisons, so the first maximum wins, picks the longest segment by stored
    /// Length and the longest by projected distance between its main points.
    /// </summary>
    private void UpdateLineValue()
    {
      var longestLength2D = double.MinValue;
      var longestLength3D = double.MinValue;

      for (int i = 0; i < this.Count; i++)
      {
        var length2D = Geo.GetDistanceBeetveenTwoPoints2D(this[i].MainPoint1, this[i].MainPoint2);
        if (Compare.GT(this[i].Length, longestLength3D))
        {
          longestLength3D = this[i].Length;
          this.IndexOfLongestSegment3D = i;
        }
        if (Compare.GT(length2D, longestLength2D))
        {
          longestLength2D = length2D;
          this.IndexOfLongestSegment2D = i;
        }
      }


    }

    #region Algorithms
    /// <summary>
    /// bendingAngle is the deflection between consecutive directions in radians, 0 for straight on.
    /// Above 90° the result is R + d − (R + d/2)/tan((π − θ)/2), otherwise (d/2)/tan((π − θ)/2).
    /// With d = 12 and R = 48: θ = 90° gives 6, θ = 120° gives 60 − 54/0.577 ≈ −33.5, and θ near 0
    /// gives almost 0.
    /// </summary>
    private static double GetDeductionLengthForBending(double diameter, double bendingRadius, double bendingAngle)
    {
      if (bendingAngle > Math.PI / 2)
      {
        return bendingRadius + diameter - ((bendingRadius + diameter / 2) / Math.Tan((Math.PI - bendingAngle) / 2));
      }
      else
      {
        return diameter / 2 / Math.Tan((Math.PI - bendingAngle) / 2);
      }
    }

    /// <summary>
    /// Calculate the length of every segment together with its bending deductions.
    /// </summary>
    /// <param name="geometry"></param>
    /// <returns></returns>
    private static IList<double> GetDeductionLengths(RebarGeometry geometry)
    {
      // For each shape segment: its raw length, plus a bend term for the corner at its start
      // (radius index i−2) and one for the corner at its end (radius index i−1). A two-point bar
      // returns just its length; one radius per interior corner is expected, in shape order.
      List<double> deductionLengths = new List<double>();
      Vector previousVector = null;
      for (int i = 1; i < geometry.Shape.Points.Count; i++)
      {
        var nextVector = new Vector((Point)geometry.Shape.Points[i] - (Point)geometry.Shape.Points[i - 1]);
        var length = nextVector.GetLength();
        double bendingDeduction = length;

        if (previousVector != null)
        {
          var angle1 = previousVector.GetAngleBetween(nextVector);
          bendingDeduction += RebarInfo.GetDeductionLengthForBending(geometry.Diameter, (double)geometry.BendingRadiuses[i - 2], angle1);
        }

        if (i < geometry.Shape.Points.Count - 1)
        {
          var nextNextVector = new Vector((Point)geometry.Shape.Points[i + 1] - (Point)geometry.Shape.Points[i]);
          var angle2 = nextVector.GetAngleBetween(nextNextVector);
          bendingDeduction += RebarInfo.GetDeductionLengthForBending(geometry.Diameter, (double)geometry.BendingRadiuses[i - 1], angle2);
        }

        deductionLengths.Add(bendingDeduction);

        previousVector = nextVector;
      }

      return deductionLengths;
    }

    /// <summary>
    /// Get values of rotation and bending angles analog from Tekla
    /// </summary>
    /// <param name="lineSegment"></param>
    /// <param name="angleXY"></param>
    /// <param name="angleYZ"></param>
    private static void GetAngles(LineSegment lineSegment, ref double angleXY, ref double angleYZ)
    {
      // Rotation: the X component is dropped and the angle between global Z and the rest is taken.
      // It becomes 180 − a when Z is negative and is negated when the cross product with Z has a
      // negative component; a vector along X alone gives 0.
      var mainVector = new Vector(lineSegment.Point2 - lineSegment.Point1);
      Vector ortoVector = new Vector(0, 0, 1);
      {
        double angle = 0;
        mainVector.X = 0;
        if (Compare.EQ(mainVector.Z, 0) && Compare.EQ(mainVector.Y, 0))
          angle = 0;
        else
        {
          angle = ortoVector.GetAngleBetween(mainVector) * Constants.RAD_TO_DEG;

          if (Compare.LT(mainVector.Z, 0))
            angle = 180 - angle;

          Vector crosV = ortoVector.Cross(mainVector);
          if (Compare.LT(crosV.Z, 0) || Compare.LT(crosV.Y, 0) || Compare.LT(crosV.X, 0))
            angle = -angle;
        }
        angleXY = angle;
      }

      {
        // Bending: the angle to global X is folded into [0, 90], becomes 180 − a for backward
        // vectors and is negated for downward ones; a negative result also flips the rotation.
        // Examples: (1000,0,0) gives 0, (0,0,1000) gives 90, (−1000,0,0) gives 180 and
        // (1000,0,−1000) gives −45, all with rotation 0.
        mainVector = new Vector(lineSegment.Point2 - lineSegment.Point1);
        ortoVector = new Vector(1, 0, 0);
        var angle = mainVector.GetAngleBetween(ortoVector) * Constants.RAD_TO_DEG;

        if (Compare.GT(angle, 90))
          angle = 180 - angle;

        if (Compare.LT(mainVector.X, 0))
          angle = 180 - angle;

        if (Compare.LT(mainVector.Z, 0))
          angle = -angle;

        if (Compare.LT(angle, 0))
          angleXY = -angleXY;

        angleYZ = angle;
      }
    }

    /// <summary>
    ///  Gets a safe tangent points, which are parallel to lines end with given points, bending to the middle.  
    ///  Safe - the tangents are inside two lines made of the points. Return a list of points lying on the bending arc.
    /// </summary>
    /// <param name="pointA"></param>
    /// <param name="pointB"></param>
    /// <param name="pointC"></param>
    /// <param name="bendingRadius">Measure from middle of rebar to middle of bending.</param>
    /// <returns></returns>
    private static List<Point> GetSafeTangentPointsBetweenTwoLinesWithOneCommonPointInside(Point pointA, Point pointB, Point pointC, double bendingRadius)
    {
      // pointA is the corner and B and C are the far ends of its two legs; the work happens in the
      // plane of the three points. Six points on the fitted arc are returned, and callers read
      // indices 1 and 2.
      if (pointA == null || pointB == null || pointC == null)
        throw new ArgumentNullException();

      var setPlane = new SetPlane(new Tekla.Structures.Model.Model());
      setPlane.Add(pointA,pointB,pointC);
      setPlane.Begin(Geo.GetCoordinateSystemFromPolygon(new List<Point>() { pointB, pointA, pointC}));

      var newB = new Point(pointA - pointB);
      var newC = new Point(pointA - pointC);

      // Half the corner angle, taken from the two leg directions; the fillet touches each leg at
      // radius/|tan| from the corner. Example: a right angle with radius 50 gives a tangent
      // distance of 50.
      var angle = (Math.Atan2(newB.Y, newB.X) - Math.Atan2(newC.Y, newC.X)) / 2;

      var tanHAlpha = Math.Abs(Math.Tan(angle));

      var aLength = bendingRadius / tanHAlpha;
      var aRadius = bendingRadius;

      var magnitudeLengthB = Geo.GetVectorLength2D(newB);
      var magnitudeLengthC = Geo.GetVectorLength2D(newC);

      var minMagnitude = Math.Min(magnitudeLengthB, magnitudeLengthC);
      // When a leg is shorter than that distance, the tangents move to the shorter leg's length
      // and the radius shrinks to fit. Example: legs of 30 and 200 at a right angle give a tangent
      // distance of 30 and a radius of 30.
      if (aLength > minMagnitude)
      {
        aLength = minMagnitude;
        aRadius = minMagnitude * tanHAlpha;
      }

      var newBpPoint = RebarInfo.TransformFrom2DLocalPointToGlobalPoint(pointA, aLength, magnitudeLengthB, newB.X, newB.Y); // find a safe point to the point b (two points with end at the given point) 
      var newCpPoint = RebarInfo.TransformFrom2DLocalPointToGlobalPoint(pointA, aLength, magnitudeLengthC, newC.X, newC.Y); // find a safe point to the point c (two points with end at the given point) 

      // pointO1 sums the two vectors from the tangent points to the corner. Subtracting a scaled
      // copy from the corner steps inward along the bisector by Geo.GetVectorLength2D(aLength,
      // aRadius), giving the arc centre getPointO.
      var pointO1 = new Point(pointA.X * 2 - newBpPoint.X - newCpPoint.X, pointA.Y * 2 - newBpPoint.Y - newCpPoint.Y);

      var magnitudeLengthO = Geo.GetVectorLength2D(pointO1); // distance between safe point 1 and point a
      var getMagnitudeLengthAO = Geo.GetVectorLength2D(aLength, aRadius); // path in safe BendingRadiuses

      var getPointO = RebarInfo.TransformFrom2DLocalPointToGlobalPoint(pointA, getMagnitudeLengthAO, magnitudeLengthO, pointO1.X, pointO1.Y); // point of connection two paths

      // Directions, in degrees, of the two tangent points as seen from the centre.
      var angleBetween1 = RebarInfo.GetAngleFrom2DPoints(getPointO, newCpPoint, false);
      var angleBetween2 = RebarInfo.GetAngleFrom2DPoints(getPointO, newBpPoint, false);

      double minAngle = Math.Min(angleBetween1, angleBetween2);
      double maxAngle = Math.Max(angleBetween1, angleBetween2);

      var returnPoints = new List<Point>();
      // Entries 0 and 3 are the smaller and larger direction, 1 and 2 lie 90° outside them and 4
      // and 5 lie 90° inside; the cos/sin below subtract 90° from each angle.
      var angles = new List<double>() { minAngle, // start arc start
                                        minAngle - 90, // point start in safe path
                                        maxAngle + 90, // end in safe path
                                        maxAngle, // end arc end 
                                        minAngle + 90, 
                                        maxAngle - 90};

      foreach (var angle2 in angles)
      {
        var x = getPointO.X + Math.Cos(angle2 * Math.PI / 180 - Math.PI / 2) * aRadius;
        var y = getPointO.Y + Math.Sin(angle2 * Math.PI / 180 - Math.PI / 2) * aRadius;
        var point = new Point(x, y);

        returnPoints.Add(point);
      }

      // check move
      if (Compare.LT(Geo.GetDistanceBeetveenTwoPoints2D(returnPoints[4], pointA), Geo.GetDistanceBeetveenTwoPoints2D(returnPoints[1], pointA)))
      {
        returnPoints[1] = new Point(returnPoints[4]);
        returnPoints[2] = new Point(returnPoints[5]);
      }

      setPlane.Add(returnPoints);
      setPlane.End();

      return returnPoints;
    }

    /// <summary>
    /// Calculate point on extended vector , that lies on circle to the given points , using angle between given vector and the origin.
    /// </summary>
    /// <param name="toWhatPointsLocalOriginIsCalculated"></param>
    /// <param name="globalPoint"></param>
    /// <param name="inRadians"></param>
    /// <returns>return angle in degres if `inRadians` is false </returns>
    private static double GetAngleFrom2DPoints(T3D.Point toWhatPointsLocalOriginIsCalculated, T3D.Point globalPoint, bool inRadians = true)
    {
      // Equal points give 0. Otherwise the direction to the point from
      // Geo.GetPointByAngleDistance2D at π/2 is turned into a polar angle in [0, 360).
      if (Geo.CompareTwoPoints2D(toWhatPointsLocalOriginIsCalculated, globalPoint))
        return 0;

      var crossPoint = Geo.GetPointByAngleDistance2D(toWhatPointsLocalOriginIsCalculated, globalPoint, Math.PI / 2);

      double x = crossPoint.X - toWhatPointsLocalOriginIsCalculated.X;
      double y = crossPoint.Y - toWhatPointsLocalOriginIsCalculated.Y;

      // Quadrant fixes for atan: x = 1, y = −1 gives −45 + 180 − 180 + 360 = 315; x = −1, y = 1
      // gives −45 + 180 = 135.
      double B = Math.Atan(y / x) / Math.PI * 180;
      if (x < 0 || y < 0)
        B += 180;
      if (x > 0 && y < 0)
        B -= 180;
      if (B < 0)
        B += 360;

      double C = 0;
      C = B % 360;

      // A vertical direction leaves the fixes above as 90 either way, because atan(±∞) is ±90 and
      // a negative y adds 180. This test turns the downward case into 270: x = 0, y = −5 gives −90
      // + 180 = 90, corrected to 270.
      if (Compare.EQ(C, 90) && Compare.LT(crossPoint.Y, toWhatPointsLocalOriginIsCalculated.Y))
        C += 180;

      return C * (inRadians ? Constants.DEG_TO_RAD : 1);
    }

    /// <summary>
    /// Returns the point at distance from localCrossPoint, against the direction (ux, uy), when
    /// magnitudeLength is that vector's length; Z is dropped. Example: from (100,0) with vector
    /// (200,0), length 200 and distance 30, the result is (70,0).
    /// </summary>
    private static Point TransformFrom2DLocalPointToGlobalPoint(Point localCrossPoint, double distance, double magnitudeLength, double ux, double uy)
    {
      double ratio = distance / magnitudeLength;
      return new Point(localCrossPoint.X - ux * ratio, localCrossPoint.Y - uy * ratio);
    }

    /// <summary>
    /// Estimates the straight line a coiled bar winds along and returns its start point, a unit
    /// direction, a perpendicular up vector and the line length; the loop needs at least three
    /// points.
    /// </summary>
    private static Tuple<Point, Vector, Vector, double> GetTheLongestStraightSegment(List<Point> rebarPointsWithHooks)
    {
      var minXYZPoint = new Point(double.MaxValue, double.MaxValue, double.MaxValue);
      var maxXYZPoint = new Point(double.MinValue, double.MinValue, double.MinValue);

      var minLocalCoord = new Point(double.MaxValue, double.MaxValue, double.MaxValue);
      var maxLocalCoord = new Point(double.MinValue, double.MinValue, double.MinValue);

      var minPossibleYLocalCoord = new Point(double.MaxValue, double.MaxValue, double.MaxValue);
      var maxPossibleYLocalCoord = new Point(double.MinValue, double.MinValue, double.MinValue);

      // Each consecutive triple grows the points' bounding box, and also the boxes of the bend
      // normal scaled by 100 and of its negative.
      for (var i = 0; i < rebarPointsWithHooks.Count - 2; i++)
      {
        minXYZPoint = Geo.GetSmallest(rebarPointsWithHooks[i], minXYZPoint);
        maxXYZPoint = Geo.GetBiggest(rebarPointsWithHooks[i], maxXYZPoint);

        int j = i + 1;
        minXYZPoint = Geo.GetSmallest(rebarPointsWithHooks[j], minXYZPoint);
        maxXYZPoint = Geo.GetBiggest(rebarPointsWithHooks[j], maxXYZPoint);

        int k = i + 2;
        minXYZPoint = Geo.GetSmallest(rebarPointsWithHooks[k], minXYZPoint);
        maxXYZPoint = Geo.GetBiggest(rebarPointsWithHooks[k], maxXYZPoint);

        var vij = new Vector(rebarPointsWithHooks[j] - rebarPointsWithHooks[i]);
        vij.Normalize();
        var vjk = new Vector(rebarPointsWithHooks[j] - rebarPointsWithHooks[k]);
        vjk.Normalize();

        var cVector = vij.Cross(vjk);
        cVector.Normalize();

        minPossibleYLocalCoord = Geo.GetSmallest(cVector*100, minPossibleYLocalCoord);
        maxPossibleYLocalCoord = Geo.GetBiggest(cVector*100, maxPossibleYLocalCoord);

        minLocalCoord = Geo.GetSmallest(cVector * -100, minLocalCoord);
        maxLocalCoord = Geo.GetBiggest(cVector * -100, maxLocalCoord);
      }

      // The box of negated normals is the mirror of the normals' box through the origin, so p2View
      // points along minus the centre of the normals' box: the direction component the bend
      // normals share.
      var mainP = Geo.GetCenterPoint3D(minPossibleYLocalCoord, maxPossibleYLocalCoord);
      var mainP1 = Geo.GetCenterPoint3D(minLocalCoord, maxLocalCoord);
      var p2View = new Vector(mainP1 - mainP);
      p2View.Normalize();

      var dist = Geo.GetDistanceBeetveenTwoPoints3D(minXYZPoint, maxXYZPoint);
      var centerPoint = Geo.GetCenterPoint3D(minXYZPoint, maxXYZPoint);
           
      // Initial line through the box centre, reaching one box diagonal each way. Its ends are
      // replaced by the hits Intersect.RayToPlaneIntersection3D returns for the first and last
      // points, whenever it returns one.
      var longestStraightLine  = new LineSegment(centerPoint + p2View * dist, centerPoint - p2View * dist);
            
      var intersectPoint1 = Intersect.RayToPlaneIntersection3D(centerPoint + p2View, p2View, p2View, rebarPointsWithHooks.First(), false);
      var intersectPoint2 = Intersect.RayToPlaneIntersection3D(centerPoint + p2View, p2View, p2View, rebarPointsWithHooks.Last(), false);

        if (intersectPoint1 != null)
           longestStraightLine.Point1 = intersectPoint1;
        if (intersectPoint2 != null)
            longestStraightLine.Point2 = intersectPoint2;

      var lineLength = Geo.GetDistanceBeetveenTwoPoints3D(longestStraightLine.Point2, longestStraightLine.Point1);
      // The direction is recomputed from the final ends unless they coincide.
      if (Compare.GT(lineLength, 0))
        p2View = new Vector(longestStraightLine.Point2 - longestStraightLine.Point1).GetNormal();

      var xView = new Vector(p2View);
      xView.Z = 0;
      xView.Normalize();

      Vector zView;
      // Up vector: global Z for a horizontal direction and −X for a vertical one. Otherwise it is
      // the perpendicular to the direction within its vertical plane, with the sign giving the
      // larger Z.
      if (Compare.EQ(xView.Z, p2View.Z))
        zView = new Vector(0, 0, 1);
      else
      {
        if (Geo.CompareTwoPoints3D(xView, new Point(0, 0, 0)))
          zView = new Vector(-1, 0, 0);
        else
        {
          Vector cv = p2View.Cross(xView);
          cv.Normalize();
          Vector znv = cv.Cross(p2View);
          znv.Normalize();
          Vector cvv = znv * -1;
          if (Compare.LT(cvv.Z, znv.Z))
            zView = znv;
          else
            zView = cvv;
        }
      }

      return new Tuple<Point, Vector, Vector, double>(longestStraightLine.Point1, p2View, zView, lineLength);
    }

    /// <summary>
    ///  Gets a special point, which lies on the bending arc between lines connected with given points, and has margin to segments end (which is at 90 degrees from local segment). 
    ///  Returns the middle point when no such point is found.
    /// </summary>
    /// <param name="pointA"></param>
    /// <param name="pointB"></param>
    /// <param name="pointC"></param>
    /// <returns></returns>
    private static Point GetSpecialPoint(Point pointA, Point pointB, Point pointC, RebarGeometry geometry, int index)
    {
      // Bisects leg AB near the bend at B. AB and BC are offset sideways by radius + d/2, with the
      // side chosen from the polygon orientation. The offset lines intersect at an arc centre, and
      // line AB meets that circle at the start point for the search.
      SetPlane s2 = new SetPlane(new Tekla.Structures.Model.Model());
      s2.Add(pointA, pointB, pointC);
      s2.Begin(Geo.GetCoordinateSystemFromPolygon(new List<Point>() { pointA, pointB, pointC }));

      // index selects the bend radius: the hook callers pass 0 at the start and the last index at
      // the end.
      var bendingRadius = (double)geometry.BendingRadiuses[index];
      var bendingDiameter = geometry.Diameter;

      var orientedPoints = new List<Tekla.Structures.Geometry3d.Point>();
      orientedPoints.Add(pointA);
      orientedPoints.Add(pointB);
      orientedPoints.Add(pointC);

      double isCC = PolygonOperation.GetPolygonOrientation(orientedPoints) ? -1 : 1;

      double angleMargin = isCC * (Math.PI / 2);
      var radiusSpecialPoint = bendingRadius + bendingDiameter / 2;

      var pC = Geo.GetPointByAngleDistance2D(pointA, pointB, angleMargin, radiusSpecialPoint);

      var pA = Geo.GetPointByAngleDistance2D(pointB, pointA, -angleMargin, radiusSpecialPoint);

      var pE = Geo.GetPointByAngleDistance2D(pointB, pointC, angleMargin, radiusSpecialPoint);
      var pD = Geo.GetPointByAngleDistance2D(pointC, pointB, -angleMargin, radiusSpecialPoint);

      var intersection = Tekla.Structures.Geometry3d.Intersection.LineToLine(new Tekla.Structures.Geometry3d.Line(pC, pA), new Tekla.Structures.Geometry3d.Line(pE, pD));

      List<Point> returnPoints = new List<Point>();
      Intersect.IntersectLineToCircle2D(pointA, pointB, intersection.Point1, radiusSpecialPoint, ref returnPoints);

      Point specialPoint = null;
      if (returnPoints.Count > 0)
      {
        Point pointA1 = returnPoints[0];
        Point pointB1 = pointB;
        // Each midpoint between the start and B casts a ray 1000 long at ±90° against a circle of
        // radius R + d. One hit accepts the start; two hits move the start to the midpoint,
        // accepting once the hits lie within 5 of each other; no hit moves B to the midpoint. If
        // nothing is accepted, B is returned.
        while (specialPoint == null && Compare.NZ(Geo.GetDistanceBeetveenTwoPoints3D(pointA1, pointB1)))
        {
          Point midPoint = Geo.MovePointOnLine(pointA1, pointB1, Geo.GetDistanceBeetveenTwoPoints3D(pointA1, pointB1) / 2);
          Point hitPoint = Geo.GetPointByAngleDistance2D(midPoint, pointB1, angleMargin, 1000);

          Intersect.IntersectLineToCircle2D(midPoint, hitPoint, intersection.Point1, bendingRadius + bendingDiameter, ref returnPoints);

          if (returnPoints.Count == 1)
          {
            specialPoint = pointA1;
          }
          else if (returnPoints.Count > 0)
          {
            pointA1 = midPoint;
            if (Compare.LE(Geo.GetDistanceBeetveenTwoPoints3D(returnPoints[0], returnPoints[returnPoints.Count - 1]), 5))
            {// small error corection
              specialPoint = pointA1;
            }
          }
          else
          {
            pointB1 = midPoint;
          }
        }
      }

      if (specialPoint == null)
        specialPoint = pointB;

      s2.Add(specialPoint);
      s2.End();
      return specialPoint;
    }
    #endregion

    #region Processes

    /// <summary>
    /// Method of cutting points from arc to real polyline by axis of bending.
    /// </summary>
    /// <param name="listOfPoints">list of point from Tekla Reinforcement Polyline</param>
    private void PrepareMiddlePointsAndBendingPathToLineConversion(Tekla.Structures.Model.RebarGeometry rebarGeometry, ref List<Point> listOfPoints, out List<Point> middlePoints, out Tekla.Structures.Model.RebarGeometry rebarGeometryForBendingPath, out LineSegment bendingPathLineSegment, out bool flipped, out double summaryAngle)
    {
      // Defaults are assigned first, so every early return leaves the caller with null path data
      // and on its normal straight-bar path.
      middlePoints = null;
      rebarGeometryForBendingPath = null;
      bendingPathLineSegment = null;
      flipped = false;
      summaryAngle = 0;

      // preconditions
      if (!(this.Parent is CircleRebarGroup && Geometry.BendingRadiuses.Count > 0))
        return;

      var circleRebarGroup = (CircleRebarGroup)this.Parent;
      bool startHookEnable = circleRebarGroup.StartHook.Shape != RebarHookData.RebarHookShapeEnum.NO_HOOK;
      bool endHookEnable = circleRebarGroup.EndHook.Shape != RebarHookData.RebarHookShapeEnum.NO_HOOK;
      bool enableRelativeSpacing = startHookEnable || endHookEnable;

      if (circleRebarGroup.StirrupType == CircleRebarGroup.CircleRebarGroupStirrupTypeEnum.STIRRUP_TYPE_SPIRAL && !enableRelativeSpacing)
      {
        var spacings = circleRebarGroup.Spacings.Cast<double>().ToList();
        enableRelativeSpacing = spacings.Distinct().Count() > 1;
      }

      if (enableRelativeSpacing)
        return;

      var origin = new Point(0, 0, 0);

      rebarGeometryForBendingPath = rebarGeometry;
      middlePoints = Geo.ConvertPolygon(rebarGeometryForBendingPath);
      // The hook-free geometry serves as both inputs, so the rebuilt Geometry has both hooks set
      // to NO_HOOK.
      this.Geometry = new RebarGeometry(this.Parent, rebarGeometryForBendingPath, rebarGeometryForBendingPath);
      
      // Calculate the longest strigh path passing the points
      var longestStraightSegmentProperty = RebarInfo.GetTheLongestStraightSegment(middlePoints);
      var zView = longestStraightSegmentProperty.Item3;

      bendingPathLineSegment = new LineSegment(longestStraightSegmentProperty.Item1, longestStraightSegmentProperty.Item1 + longestStraightSegmentProperty.Item2 * longestStraightSegmentProperty.Item4);

      // The line is flipped when needed so that Point1 is the end nearer the global origin.
      if (Compare.LT(Geo.GetDistanceBeetveenTwoPoints3D(origin, bendingPathLineSegment.Point2), Geo.GetDistanceBeetveenTwoPoints3D(origin, bendingPathLineSegment.Point1)))
      {
        longestStraightSegmentProperty = new Tuple<Point, Vector, Vector, double>(bendingPathLineSegment.Point2, longestStraightSegmentProperty.Item2 * -1, longestStraightSegmentProperty.Item3, longestStraightSegmentProperty.Item4);
        bendingPathLineSegment = new LineSegment(longestStraightSegmentProperty.Item1, longestStraightSegmentProperty.Item1 + longestStraightSegmentProperty.Item2 * longestStraightSegmentProperty.Item4);
      }

      // For a tilted path, summaryAngle is the angle Geo.GetAngle3D gives between the direction
      // and its horizontal projection. It is 90 when the direction is vertical and negated when
      // the direction points up.
      if (Compare.NE(longestStraightSegmentProperty.Item2.Z, 0))
      {
        var lLine2 = new Point(longestStraightSegmentProperty.Item2);
        var lLine1 = new Point(longestStraightSegmentProperty.Item2);
        lLine1.Z = 0;

        if (Geo.CompareTwoPoints3D(lLine1, origin))
          summaryAngle = 90;
        else
          summaryAngle = Geo.GetAngle3D(origin, lLine2, lLine1) * Constants.RAD_TO_DEG;

        if (Compare.LT(lLine1.Z, lLine2.Z))
          summaryAngle *= -1;
      }

      // Builds a pair of points one unit apart: the first is the start shifted by the first radius
      // against the up vector, and the second is offset from it along direction × up.
      Point middlePoint = longestStraightSegmentProperty.Item1 - zView * (double)circleRebarGroup.RadiusValues[0];
      Vector crossedV = longestStraightSegmentProperty.Item2.Cross(zView);
      crossedV.Normalize();
      var middlePointAdditional = middlePoint + crossedV;
      // The pair is ordered so the first point is the one nearer the origin; a swap sets flipped,
      // and no swap negates summaryAngle instead.
      if (Compare.LT(Geo.GetDistanceBeetveenTwoPoints3D(origin, middlePointAdditional), Geo.GetDistanceBeetveenTwoPoints3D(origin, middlePoint)))
      {
        Point temp = middlePoint;
        middlePoint = middlePointAdditional;
        middlePointAdditional = temp;
        flipped = true;
      }
      else
        summaryAngle = summaryAngle * -1;

      // The caller's point list becomes this pair, so later steps see one short segment until
      // AddMiddlePointsAndSummaryAngle replaces it with the coil's length.
      listOfPoints = new List<Point>() { middlePoint, middlePointAdditional };

      // Outside RealTeklaLength, the geometry's shape is set to the same pair as well.
      if (this.summaryType != SummaryType.RealTeklaLength)
        this.Geometry.Shape.Points = new System.Collections.ArrayList() { middlePoint, middlePointAdditional };
    }
    #endregion

  }
}
