/*
 * Collects the settings a clamp plugin works from. The constructor copies values from PluginData,
 * converting enum indexes and resolving the fixed distance, then replaces any value the plugin
 * still reports as default with a built-in fallback. ReadInputs is called separately with the
 * picked inputs to fetch the selected part from the model and the two picked points. IsInputValid
 * starts true and is cleared when those inputs are missing or malformed, so callers should check
 * it before using SelectedPart, StartPoint or EndPoint.
 */
using System.Collections;
using System.Collections.Generic;
using Tekla.Structures;
using Tekla.Structures.Model;
using Tekla.Structures.Model.UI;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Plugins;
using NortaRel;

internal class ClampSettings
{
    /// <summary>
    /// Holds the last list passed to ReadInputs.
    /// </summary>
    private List<PluginBase.InputDefinition> input;
    private readonly PluginBase _plugin;

    public ClampSettings(PluginBase plugin, PluginData data)
    {
        IsInputValid = true;
        _plugin = plugin;
        ModelInstance = new Model();
        // FillPluginVariables must run after this call because it tests the values copied here;
        // reversing the order would let the data overwrite the fallbacks.
        FillDataVariables(data);
        FillPluginVariables(data);
    }

    public double FixedDistance { get; private set; }
    public double ClampingLength { get; private set; }
    public double ClampingWidth { get; private set; }
    public double ClampingMidLength { get; private set; }
    public int ClampsPosition { get; private set; }
    public double MinimumDistanceCut { get; private set; }
    public string TreatmentName { get; private set; }
    public SurfaceTreatment.SurfaceTypeEnum TreatmentType { get; private set; }
    public string TreatmentSubtype { get; private set; }
    public string TreatmentMaterial { get; private set; }
    public SurfaceTreatment.SurfaceColorEnum TreatmentColor { get; private set; }
    public bool IsInputValid { get; private set; }
    public Model ModelInstance { get; private set; }
    public Part SelectedPart { get; private set; }
    public Point StartPoint { get; private set; }
    public Point EndPoint { get; private set; }
    public double SideHoleDepth { get; private set; }
    public double SideHoleWidth { get; private set; }
    public double SideHoleLength { get; private set; }
    public double SideHoleDistance { get; private set; }
    public bool SideHoleCreate { get; private set; }


    /// <summary>
    /// Gets selected inputs and fills variables accordingly.
    /// </summary>
    /// <param name="Input">Dialog inputs.</param>
    public void ReadInputs(List<PluginBase.InputDefinition> Input)
    {
        try
        {
            input = Input;
            // A null or empty list marks the input invalid without throwing; a list with a single
            // item fails at input[1] and is caught below.
            if (input == null || input.Count == 0) { IsInputValid = false; return; }
            Identifier id = input[0].GetInput() as Identifier;
            SelectedPart = ModelInstance.SelectModelObject(id) as Part;
            // If the second item is not an ArrayList, or has fewer than two entries, the indexing
            // throws and is caught; an entry that is not a Point leaves the matching property
            // null.
            ArrayList points = input[1].GetInput() as ArrayList;
            StartPoint = points[0] as Point;
            EndPoint = points[1] as Point;
            IsInputValid = true;
        }
        catch
        {
            IsInputValid = false;
        }
    }

    private void FillDataVariables(PluginData data)
    {
        // FixDistance is a selector rather than a length: GetMidPosition turns it into one of the
        // six clamp distances.
        FixedDistance = GetMidPosition(data.FixDistance, data);
        ClampingLength = data.ClampingLength;
        ClampingMidLength = data.ClampingMidLength;
        ClampingWidth = data.ClampingWidth;
        ClampsPosition = data.ClampsPosition;
        MinimumDistanceCut = data.ClampMinimumDistanceCut;
        TreatmentName = data.TreatmentName;
        // The stored index is shifted by one, so a data value of 0 maps to the enum member whose
        // value is 1; the colour below uses the same offset.
        TreatmentType = (SurfaceTreatment.SurfaceTypeEnum)(data.TreatmentType + 1);
        // The subtype is the first entry listed for the chosen type, not the value held in data.
        TreatmentSubtype = Tools.GetTreatmentSubTypes(TreatmentType)[0];
        TreatmentMaterial = data.TreatmentMaterial;
        TreatmentColor = (SurfaceTreatment.SurfaceColorEnum)(data.TreatmentColor + 1);
        // Only exactly 1 enables side holes; any other number disables them.
        SideHoleCreate = data.SideHoleCreate == 1;
        SideHoleDepth = data.SideHoleDepth;
        SideHoleDistance = data.SideHoleDistance;
        SideHoleLength = data.SideHoleLength;
        SideHoleWidth = data.SideHoleWidth;
    }

    /// <summary>
    /// Maps positions 0 to 5 to ClampDistance1 to ClampDistance6, so position 2 returns
    /// ClampDistance3.
    /// </summary>
    private static double GetMidPosition(int position, PluginData data)
    {
        double distance;
        switch (position)
        {
            case 0:
                distance = data.ClampDistance1;
                break;
            case 1:
                distance = data.ClampDistance2;
                break;
            case 2:
                distance = data.ClampDistance3;
                break;
            case 3:
                distance = data.ClampDistance4;
                break;
            case 4:
                distance = data.ClampDistance5;
                break;
            case 5:
                distance = data.ClampDistance6;
                break;
            default:
                // Any other position is returned as the distance itself, so a position of 7 gives
                // 7.0.
                distance = position;
                break;
        }
        return distance;
    }

    private void FillPluginVariables(PluginData data)
    {
        if (_plugin.IsDefaultValue(FixedDistance)) FixedDistance = 4000;
        if (_plugin.IsDefaultValue(ClampingLength)) ClampingLength = 600;
        if (_plugin.IsDefaultValue(ClampingMidLength)) ClampingMidLength = 200;
        if (_plugin.IsDefaultValue(ClampingWidth)) ClampingWidth = 100;
        if (_plugin.IsDefaultValue(ClampsPosition)) ClampsPosition = 0;
        if (_plugin.IsDefaultValue(MinimumDistanceCut)) MinimumDistanceCut = 0;
        if (_plugin.IsDefaultValue(TreatmentName)) TreatmentName = StringResolver.LookupString(96929);
        // The enum settings are tested through the raw data fields, because the converted values
        // differ from them by one.
        if (_plugin.IsDefaultValue(data.TreatmentType)) TreatmentType = SurfaceTreatment.SurfaceTypeEnum.SPECIAL_MIX;
        if (_plugin.IsDefaultValue(data.TreatmentSubtype)) TreatmentSubtype = Tools.GetTreatmentSubTypes(TreatmentType)[0];
        if (_plugin.IsDefaultValue(TreatmentMaterial)) TreatmentMaterial = StringResolver.LookupString(96959);
        if (_plugin.IsDefaultValue(data.TreatmentColor)) TreatmentColor = SurfaceTreatment.SurfaceColorEnum.WHITE;
        if (_plugin.IsDefaultValue(SideHoleDepth)) SideHoleDepth = 100;
        if (_plugin.IsDefaultValue(SideHoleLength)) SideHoleLength = 100;
        // This must follow the ClampingLength and SideHoleLength fallbacks. With the defaults it
        // gives 600 - 2 * 100 - 100 = 300.
        if (_plugin.IsDefaultValue(SideHoleDistance)) SideHoleDistance = ClampingLength - 2 * SideHoleLength - 100;
        if (_plugin.IsDefaultValue(SideHoleWidth)) SideHoleWidth = 25;
    }
}
