using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using NortaRel;
using Tekla.Structures.Datatype;
using Tekla.Structures.Dialog;
using Tekla.Structures.Model;
using Tekla.Structures.Plugins;
using Xunit;

// J6: the settings dialog. WPF windows do not run under Mono, so the dialog is checked through its view model,
// its XAML source and the plug-in code that reads the values. J14 (WpfExtensions) has nothing that runs without
// WPF: every member takes or returns WPF types (PresentationCore), which Mono does not have.
public class DialogTests
{
    private static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";
    private static readonly XNamespace Wpf = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";

    private static string XamlText()
    {
        var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
        while (!File.Exists(Path.Combine(dir.FullName, "src", "NortaRel", "CSClampingtoolNetm118.xaml"))) dir = dir.Parent;
        return File.ReadAllText(Path.Combine(dir.FullName, "src", "NortaRel", "CSClampingtoolNetm118.xaml"));
    }

    private static Dictionary<string, PropertyInfo> DialogProperties() =>
        typeof(CSClampingtoolNetm118ViewModel).GetProperties()
            .Where(p => p.GetCustomAttribute<StructuresDialogAttribute>() != null)
            .ToDictionary(p => p.GetCustomAttribute<StructuresDialogAttribute>().AttributeName);

    [Fact]
    public void ViewModelAttributesMatchThePluginFields()
    {
        Dictionary<string, PropertyInfo> dialog = DialogProperties();
        Dictionary<string, FieldInfo> fields = typeof(PluginData).GetFields()
            .ToDictionary(f => f.GetCustomAttribute<StructuresFieldAttribute>().AttributeName);
        // Each dialog attribute type maps to the view model property type, then the PluginData
        // field type: a Distance in the dialog is a plain double in the plug-in data.
        var kinds = new Dictionary<Type, Type[]>
        {
            { typeof(Distance), new[] { typeof(Distance), typeof(double) } },
            { typeof(Integer), new[] { typeof(int), typeof(int) } },
            { typeof(Tekla.Structures.Datatype.String), new[] { typeof(string), typeof(string) } },
        };

        // Every plug-in field has exactly one dialog property of the same attribute name, and the
        // reverse.
        Assert.Equal(fields.Keys.OrderBy(k => k), dialog.Keys.OrderBy(k => k));
        foreach (KeyValuePair<string, PropertyInfo> entry in dialog)
        {
            Type[] kind = kinds[entry.Value.GetCustomAttribute<StructuresDialogAttribute>().AttributeType];
            Assert.True(kind[0] == entry.Value.PropertyType, entry.Key + ": property type");
            Assert.True(kind[1] == fields[entry.Key].FieldType, entry.Key + ": field type");
        }
    }

    [Fact]
    public void XamlBindsEveryDialogPropertyAndFiltersEveryAttribute()
    {
        string xaml = XamlText();
        Dictionary<string, PropertyInfo> dialog = DialogProperties();

        string[] paths = Regex.Matches(xaml, @"\{Binding Path=(\w+)").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
        string[] filters = Regex.Matches(xaml, @"AttributeName=""(\w+)""").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();

        // Comparing sorted lists also rules out a property that is bound twice or filtered twice.
        Assert.Equal(dialog.Values.Select(p => p.Name).OrderBy(k => k), paths.OrderBy(k => k));
        Assert.Equal(dialog.Keys.OrderBy(k => k), filters.OrderBy(k => k));
    }

    private static string[] ComboItems(string name) =>
        XDocument.Parse(XamlText()).Descendants(Wpf + "ComboBox").Single(c => (string)c.Attribute(X + "Name") == name)
            .Elements(Wpf + "ComboBoxItem").Select(i => (string)i.Attribute("Content")).ToArray();

    // The plug-in reads TreatmentType and TreatmentColor as index + 1 of its enums.
    [Theory]
    [InlineData("cbTreatmentType", typeof(SurfaceTreatment.SurfaceTypeEnum))]
    [InlineData("cbTreatmentColor", typeof(SurfaceTreatment.SurfaceColorEnum))]
    public void EnumComboItemsFollowThePluginsPlusOne(string combo, Type enumType)
    {
        string[] items = ComboItems(combo);

        Assert.Equal(Enum.GetValues(enumType).Length, items.Length);
        for (int i = 0; i < items.Length; i++)
            Assert.Equal(Enum.GetName(enumType, i + 1), items[i].ToUpperInvariant().Replace(' ', '_'));
    }

    [Fact]
    public void IndexComboItemsAreTheChoicesThePluginReads()
    {
        // Any index past 1 means fixed distance, so a fourth item would act as a third.
        Assert.Equal(3, ComboItems("cbClampingPositions").Length); // 0 picked points, 1 other side, else fixed distance
        Assert.Equal(new[] { "No", "Yes" }, ComboItems("cbSideHoleCreate")); // SideHoleCreate == 1

        // FixDistance i picks ClampDistance(i + 1): the item's own number.
        MethodInfo midPosition = typeof(PluginData).Assembly.GetType("ClampSettings").GetMethod("GetMidPosition", BindingFlags.NonPublic | BindingFlags.Static);
        var data = new PluginData();
        // ClampDistance k is set to k × 1000, so the returned value shows which field was taken:
        // an item ending in "3" must give 3000.
        for (int k = 1; k <= 6; k++) typeof(PluginData).GetField("ClampDistance" + k).SetValue(data, k * 1000.0);
        string[] items = ComboItems("cbFixDistance");
        Assert.Equal(6, items.Length);
        for (int i = 0; i < items.Length; i++)
            Assert.Equal(double.Parse(items[i].Split(' ').Last()) * 1000, (double)midPosition.Invoke(null, new object[] { i, data }));
    }

    // The subtype list that cbTreatmentType_SelectionChanged fills for SelectedIndex + 1, and whose first entry
    // ClampSettings takes.
    [Fact]
    public void TreatmentSubTypesOfATypeChoice()
    {
        // Type index 1 is enum value 2, and its only subtype is the empty string.
        List<string> subTypes = Tools.GetTreatmentSubTypes((SurfaceTreatment.SurfaceTypeEnum)(1 + 1));

        Assert.Equal(new[] { string.Empty }, subTypes);
    }
}
