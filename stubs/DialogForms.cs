// Stand-in for Tekla Structures: the WinForms dialog parts (Tekla.Structures.Dialog, its UIControls), the host's
// settings (Tekla.Structures.Datatype.Settings) and advanced options that pelnovel's licence check, localisation
// and colour palette call. The host (example or test) fills the settings and advanced options.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Tekla.Structures
{
    /// <summary>The advanced options of the running Tekla Structures, as the host has them.</summary>
    public static partial class TeklaStructuresSettings
    {
        public static readonly Dictionary<string, string> AdvancedOptions = new Dictionary<string, string>();

        public static bool GetAdvancedOption(string variableName, ref string value)
        {
            if (!AdvancedOptions.TryGetValue(variableName, out string found)) return false;
            value = found;
            return true;
        }
    }
}

namespace Tekla.Structures.Datatype
{
    /// <summary>The host's settings (e.g. "language"); asking for one the host does not have fails, as without Tekla.</summary>
    public static partial class Settings
    {
        public static readonly Dictionary<string, object> Values = new Dictionary<string, object>();

        public static object GetValue(string name) => Values[name];
    }
}

namespace Tekla.Structures.Dialog
{
    public static partial class Dialogs
    {
        /// <summary>Name of the settings the dialogs use; the stand-in keeps it only.</summary>
        public static string SettingsName { get; private set; } = string.Empty;

        public static void SetSettings(string settingsName) { SettingsName = settingsName; }
    }

    /// <summary>The host's own dialog strings; the stand-in has none, so a key comes back as it is, as in Tekla for an unknown key.</summary>
    public partial class Localization
    {
        public string GetText(string key) => key;
    }

    public partial class LocalizeForm : Form
    {
        public static Localization Localization { get; set; } = new Localization();
    }

    /// <summary>A WinForms dialog of the host: keeps the attribute value set for each of its controls.</summary>
    public partial class FormBase : LocalizeForm
    {
        public readonly Dictionary<Control, object> AttributeValues = new Dictionary<Control, object>();

        public void SetAttributeValue(Control control, object value)
        {
            AttributeValues[control] = value;
        }
    }
}

namespace Tekla.Structures.Dialog.UIControls
{
    public partial class ImageListComboBox : ComboBox
    {
        public string ToolTipText { get; set; } = string.Empty;
    }

    public partial class BindableRadioButton : RadioButton { }
}
