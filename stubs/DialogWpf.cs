// Stand-in for Tekla Structures: the WPF dialog parts (Tekla.Structures.Dialog) that NortaRel's XAML and dialog use.
// The host's side (its attribute store, the user's pick in the material catalog, the help viewer) is only recorded here.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using Tekla.Structures.Datatype;
using Tekla.Structures.Dialog.UIControls;

namespace Tekla.Structures.Dialog
{
    [AttributeUsage(AttributeTargets.Property)]
    public class StructuresDialogAttribute : Attribute
    {
        public string AttributeName { get; }
        public Type AttributeType { get; }
        public StructuresDialogAttribute(string attributeName, Type attributeType) { AttributeName = attributeName; AttributeType = attributeType; }
    }

    public static partial class HelpViewer
    {
        /// <summary>The topics the host was asked to show, in order.</summary>
        public static readonly List<string> ShownTopics = new List<string>();
        public static void DisplayHelpTopic(string topic) { ShownTopics.Add(topic); }
    }

    /// <summary>
    /// A plug-in dialog. Its data model is its DataContext (set by the host); the [StructuresDialog] properties of it
    /// are handed to and read from the host's attribute store, keyed by attribute name (Distance as millimetres).
    /// </summary>
    public partial class PluginWindowBase : Window
    {
        /// <summary>The host's attribute store: Apply writes every attribute, Modify the ones whose filter box is on.</summary>
        public static readonly Dictionary<string, object> Attributes = new Dictionary<string, object>();

        public void Apply() { Store(false); }
        public void Modify() { Store(true); }

        public void Get()
        {
            foreach (PropertyInfo p in DialogProperties())
            {
                string name = p.GetCustomAttribute<StructuresDialogAttribute>().AttributeName;
                if (!Attributes.TryGetValue(name, out object value)) continue;
                p.SetValue(DataContext, p.PropertyType == typeof(Distance) ? new Distance(Convert.ToDouble(value)) : value);
            }
        }

        public void ToggleSelection()
        {
            foreach (WpfFilterCheckBox box in FilterCheckBoxes(this)) box.IsChecked = box.IsChecked != true;
        }

        private void Store(bool onlyFiltered)
        {
            var off = new HashSet<string>();
            foreach (WpfFilterCheckBox box in FilterCheckBoxes(this)) if (box.IsChecked != true) off.Add(box.AttributeName);
            foreach (PropertyInfo p in DialogProperties())
            {
                string name = p.GetCustomAttribute<StructuresDialogAttribute>().AttributeName;
                if (onlyFiltered && off.Contains(name)) continue;
                object value = p.GetValue(DataContext);
                Attributes[name] = value is Distance d ? d.Millimeters : value;
            }
        }

        private IEnumerable<PropertyInfo> DialogProperties()
        {
            if (DataContext == null) yield break;
            foreach (PropertyInfo p in DataContext.GetType().GetProperties())
                if (p.GetCustomAttribute<StructuresDialogAttribute>() != null) yield return p;
        }

        private static IEnumerable<WpfFilterCheckBox> FilterCheckBoxes(DependencyObject root)
        {
            foreach (object child in LogicalTreeHelper.GetChildren(root))
            {
                if (child is WpfFilterCheckBox box) yield return box;
                if (child is DependencyObject d) foreach (WpfFilterCheckBox inner in FilterCheckBoxes(d)) yield return inner;
            }
        }
    }
}

namespace Tekla.Structures.Dialog.UIControls
{
    /// <summary>Ticks whether the attribute named AttributeName is changed by Modify; on by default.</summary>
    public class WpfFilterCheckBox : CheckBox
    {
        public string AttributeName { get; set; }
        public WpfFilterCheckBox() { IsChecked = true; }
    }

    /// <summary>Opens the host's material catalog: SelectClicked first, then SelectionDone when the user picked one.</summary>
    public class WpfMaterialCatalog : Button
    {
        /// <summary>What the user picks next in the catalog (the host supplies it; null: the catalog is cancelled).</summary>
        public static string UserSelection;

        public string SelectedMaterial { get; set; }
        public event EventHandler SelectClicked;
        public event EventHandler SelectionDone;

        public WpfMaterialCatalog() { Content = "Select..."; }

        protected override void OnClick()
        {
            base.OnClick();
            SelectClicked?.Invoke(this, EventArgs.Empty);
            if (UserSelection == null) return;
            SelectedMaterial = UserSelection;
            SelectionDone?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>The OK / Apply / Modify / Get / On-off / Cancel button row; each button raises its event.</summary>
    public class WpfOkApplyModifyGetOnOffCancel : StackPanel
    {
        public event EventHandler ApplyClicked;
        public event EventHandler CancelClicked;
        public event EventHandler GetClicked;
        public event EventHandler ModifyClicked;
        public event EventHandler OkClicked;
        public event EventHandler OnOffClicked;

        public WpfOkApplyModifyGetOnOffCancel()
        {
            Orientation = Orientation.Horizontal;
            AddButton("OK", () => OkClicked?.Invoke(this, EventArgs.Empty));
            AddButton("Apply", () => ApplyClicked?.Invoke(this, EventArgs.Empty));
            AddButton("Modify", () => ModifyClicked?.Invoke(this, EventArgs.Empty));
            AddButton("Get", () => GetClicked?.Invoke(this, EventArgs.Empty));
            AddButton("On/Off", () => OnOffClicked?.Invoke(this, EventArgs.Empty));
            AddButton("Cancel", () => CancelClicked?.Invoke(this, EventArgs.Empty));
        }

        private void AddButton(string text, Action raise)
        {
            var button = new Button { Content = text, MinWidth = 60, Margin = new Thickness(2) };
            button.Click += (s, e) => raise();
            Children.Add(button);
        }
    }
}

// The dialog's code names these namespaces in its using directives but calls nothing in them.
namespace Tekla.Structures.Catalogs
{
    public partial class CatalogHandler { }
}

namespace Tekla.Structures.Drawing
{
    public partial class DrawingHandler { }
}
