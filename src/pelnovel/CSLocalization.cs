/*
 * Loads translated UI text from up to three string files and applies it to Windows Forms controls
 * whose text starts with the albl_ key prefix. The constructor reads the current language and
 * resolves file locations with FetchTeklaPaths. It then parses each file into a StringFile that
 * maps key to language to text, and fills a table that maps control types to localizer delegates.
 * Localize walks a control tree children first, and InvokeLocalization picks the handler
 * registered for the nearest type in each element's inheritance chain. Handlers call back into
 * GetKeyText, which consults the local, then dotNet, then default file, and finally the Tekla
 * dialog localization.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Diagnostics;
using System.Text.RegularExpressions;

using Tekla.Structures.Dialog;
using Tekla.Structures.Dialog.UIControls;

namespace pelnovel
{
    /// <summary>
    /// Class that handles localization using the language specified in Tekla.
    /// Provides functions to replace the placeholder text of Controls with localized text.
    /// Parses dialog-strings files.
    /// </summary>
    public class CSLocalization
    {
        #region Types

        /// <summary>
        /// Common signature for every entry in the type-to-handler table: the owning CSLocalization
        /// is passed in so static handlers can call its GetKeyText, and the element is typed object
        /// because Control and non-Control elements such as MenuItem and ContextMenu are both
        /// dispatched through it.
        /// </summary>
        private delegate void LocalizeHandler(CSLocalization instance, object obj);

        /// <summary>
        /// Parsed string file held as key, then language, then text; an entry for key albl_OK in
        /// language xx is read as this["albl_OK"]["xx"]. Both levels keep the first value seen, so
        /// later duplicates in the file are ignored.
        /// </summary>
        private class StringFile : Dictionary<string, Dictionary<string, string>>
        {
            #region Ctors

            /// <summary>
            /// Packs constructor, initializes Dictionary and parses a given file
            /// </summary>
            /// <param name="file">Path to file to parse</param>
            public StringFile(FileInfo file)
                : this()
            {
                // A null file makes the Exists check throw; ReadLocalizationFiles catches that and
                // builds an empty StringFile instead.
                _path = file;
                if (_path.Exists)
                {
                    // ReadFile swallows every exception, so an unreadable or malformed file leaves
                    // only the entries merged before the failure.
                    ReadFile();
                }
            }

            /// <summary>
            /// Builds an empty dictionary with the patterns ready; it is also the fallback
            /// ReadLocalizationFiles uses when building from a path throws.
            /// </summary>
            public StringFile()
            {
                _path = null;

                // Captures the text after 'language =' inside square brackets, up to the first
                // closing bracket; for a line containing [abc language=xx] group 1 is xx. At most
                // one whitespace character is allowed on each side of the equals sign.
                _regexLanguage = new Regex(@"\[[^\[]*?language\s?=\s?(.*?)\]");
                // Matches a key at the start of a line: a run of characters other than whitespace,
                // '=', '[', ';' and '/' directly followed by '='; for albl_OK=%Ok% the match is
                // albl_OK. Lines starting with ';' or '/' produce no key.
                _regexCode = new Regex(@"^\s*[^\s=\[;\/]+(?==)");
                // Greedy, so group 1 spans from the first to the last '%' on the line; for k=%a
                // %b% c% it is 'a %b% c', which Dereference then scans for %name% references.
                _regexText = new Regex(@"%(.*)%");
            }

            #endregion Ctors

            #region Internal Functions

            /// <summary>
            /// Finds data values that are surrounded by % marks and processes them
            /// </summary>
            /// <param name="s">The string to process</param>
            /// <returns>The processed string</returns>
            private string Dereference(string s)
            {
                // The lookarounds match only the non-whitespace text between two '%' signs without
                // consuming them, so the '%' delimiters stay in the result and only the name
                // between them is swapped. A value with no '%' pair is returned unchanged.
                return Regex.Replace(s, @"(?<=%)[\S]*?(?=%)", m =>
                    {
                        // The name is read from a group of the match selected by a looked-up group
                        // name, then compared in turn against a fixed set of looked-up names.
                        string name = m.Groups[StringResolver.LookupString(4241)].Value;

                        // Two names map to themselves and the others map to different replacement
                        // strings; the first equal comparison decides.
                        if (name == StringResolver.LookupString(4266))
                            return StringResolver.LookupString(4266);
                        if (name == StringResolver.LookupString(4405))
                            return StringResolver.LookupString(4405);
                        if (name == StringResolver.LookupString(4264))
                            return StringResolver.LookupString(4280);
                        if (name == StringResolver.LookupString(4270))
                            return StringResolver.LookupString(4286);
                        if (name == StringResolver.LookupString(4268))
                            return StringResolver.LookupString(4284);
                        if (name == StringResolver.LookupString(4258))
                            return StringResolver.LookupString(4274);
                        if (name == StringResolver.LookupString(4256))
                            return StringResolver.LookupString(4272);
                        if (name == StringResolver.LookupString(4262))
                            return StringResolver.LookupString(4278);
                        if (name == StringResolver.LookupString(4260))
                            return StringResolver.LookupString(4353);
                        if (name == StringResolver.LookupString(4282))
                            return StringResolver.LookupString(4276);

                        // Any other name throws; the exception leaves ParseLanguage and ReadLines
                        // and reaches ReadFile's empty catch, which stops reading the rest of the
                        // file and keeps only sections merged before the current one.
                        throw new InvalidOperationException();
                    });
            }

            #endregion Internal Functions

            #region Private Functions

            /// <summary>
            /// Parses a language part for a given stream reader instance
            /// </summary>
            /// <param name="streamReader">Instance of StreamReader</param>
            /// <param name="subKeyValuePairs">Instance of dictionary to fill</param>
            private void ParseLanguage(TextReader streamReader, ref Dictionary<string, string> subKeyValuePairs)
            {
                // Starts empty so the while test passes on entry; the loop ends right after a line
                // containing {endlanguage is read, leaving the reader positioned for ReadLines to
                // look for the next {section.
                string line = string.Empty;
                while (!line.Contains("{endlanguage"))
                {
                    line = streamReader.ReadLine();

                    // Only lines that contain {language are parsed for a key and a value; every
                    // other line, including the {endlanguage line, is skipped.
                    if (!line.Contains("{language"))
                    {
                        continue;
                    }

                    // Parse key-value pairs
                    string key = string.Empty;
                    string value = string.Empty;
                    // A failed match does not throw here, because its groups give empty values, so
                    // a line without a key or without %...% text yields an empty key or value; the
                    // catch resets both to empty for any other error.
                    try
                    {
                        var keyMatch = _regexCode.Match(line);
                        var textMatch = _regexText.Match(line);
                        // '!' characters are stripped from the key, so !albl_X and albl_X are
                        // stored under the same key.
                        key = keyMatch.Groups[0].Value.Replace("!", string.Empty);
                        value = textMatch.Groups[1].Value;
                    }
                    catch
                    {
                        key = string.Empty;
                        value = string.Empty;
                    }
                    // Empty keys are dropped and the first occurrence of a key within a block
                    // wins; the value is dereferenced before storing.
                    if (key != string.Empty && !subKeyValuePairs.ContainsKey(key))
                    {
                        subKeyValuePairs.Add(key, Dereference(value));
                    }
                }
            }

            /// <summary>
            /// Reads the entire file and fills the output Dictionary
            /// </summary>
            private void ReadFile()
            {
                try
                {
                    // The using block closes the reader even when parsing throws; the empty catch
                    // then hides the error, so a missing or broken file leaves the dictionary with
                    // whatever was read before.
                    using (var streamReader = new StreamReader(_path.FullName))
                        ReadLines(streamReader);
                }
                catch
                {
                }
            }

            /// <summary>
            /// Reads lines of the file, finds Regex matches for certain patterns
            /// </summary>
            private void ReadLines(StreamReader streamReader)
            {
                // Scans line by line; only lines containing {section start a block, and
                // ParseLanguage consumes lines up to its {endlanguage, so this loop resumes after
                // that block.
                while (!streamReader.EndOfStream)
                {
                    string line = streamReader.ReadLine();

                    if (line != null && line.Contains("{section"))
                    {
                        // Parse to subsection
                        string language = GetLanguage(line);
                        var subKeyValuePairs = new Dictionary<string, string>();
                        // Each block gets its own dictionary, so duplicate keys are settled within
                        // the block before merging.
                        ParseLanguage(streamReader, ref subKeyValuePairs);

                        foreach (var pair in subKeyValuePairs)
                        {
                            // Merging keeps the first text per key and language across blocks: a
                            // later block with the same language and key is ignored, while a block
                            // in another language adds a new inner entry.
                            if (!ContainsKey(pair.Key)) Add(pair.Key, new Dictionary<string, string>());
                            if (!this[pair.Key].ContainsKey(language)) this[pair.Key].Add(language, pair.Value);
                        }
                    }
                }
            }

            /// <summary>
            /// Finds the value for Tekla language
            /// </summary>
            private string GetLanguage(string s)
            {
                // Returns the empty string when the section line has no bracketed language part,
                // so such entries are stored under an empty language name and match only when the
                // current language is also empty.
                return _regexLanguage.Match(s).Groups[1].Value;
            }
            #endregion Private Functions

            #region Private Members

            /// <summary>
            /// File this instance was built from; null for an instance created empty.
            /// </summary>
            private FileInfo _path;

            /// <summary>
            /// The three patterns are built once per StringFile in the constructor and reused for
            /// every line read.
            /// </summary>
            private readonly Regex _regexCode;
            private readonly Regex _regexLanguage;
            private readonly Regex _regexText;

            #endregion Private Members
        }

        /// <summary>
        /// Static handlers plus PropertyLocalizer, registered per control type in
        /// InitializeControlInvokerDictionary. Each writes back the value GetKeyText returns unless
        /// it is null, which happens only for a null input, so texts that are not keys are written
        /// back unchanged.
        /// </summary>
        private class ControlLocalizers
        {
            /// <summary>
            /// Localizes 'DataGridView' contol
            /// </summary>
            /// <param name="instance">Localization instance</param>
            /// <param name="uiElementDataGridView">Control object per se, (must be typeof(Control))</param>
            public static void LocalizeDataGrid(CSLocalization instance, object uiElementDataGridView)
            {
                // Returns quietly for non-Control input; the handler is registered only for
                // DataGridView, which the cast below relies on.
                Control control = uiElementDataGridView as Control;
                if (control == null)
                {
                    return;
                }

                DataGridView datagridView = (DataGridView)control;

                // Two reusable reflection localizers, each bound to one looked-up property name,
                // are applied to every column; a column type without such a property is left alone
                // by LocalizeProperty.
                var headerTextLocalizer = new PropertyLocalizer(StringResolver.LookupString(4298));
                var toolTipTextLocalizer = new PropertyLocalizer(StringResolver.LookupString(4295));

                for (int i = 0; i < datagridView.Columns.Count; i++)
                {
                    headerTextLocalizer.LocalizeProperty(instance, datagridView.Columns[i]);
                    toolTipTextLocalizer.LocalizeProperty(instance, datagridView.Columns[i]);
                }

                // A second pass handles texts outside the header: combo box column items are
                // replaced in place by index, and a button column's shared Text is localized.
                // Items that are not strings become null through 'as', GetKeyText returns null for
                // them, and they stay as they are.
                foreach (DataGridViewColumn dataGridViewColumn in datagridView.Columns)
                {
                    if (dataGridViewColumn is DataGridViewComboBoxColumn)
                    {
                        DataGridViewComboBoxColumn dataGridViewComboBoxColumn = (DataGridViewComboBoxColumn)dataGridViewColumn;

                        for (int index = 0; index < dataGridViewComboBoxColumn.Items.Count; index++)
                        {
                            string localizedText = instance.GetKeyText((dataGridViewComboBoxColumn.Items[index]) as string);
                            if (localizedText != null)
                            {
                                dataGridViewComboBoxColumn.Items[index] = localizedText;
                            }
                        }
                    }
                    else if (dataGridViewColumn is DataGridViewButtonColumn)
                    {
                        DataGridViewButtonColumn dataGridViewButtonColumn = (DataGridViewButtonColumn)dataGridViewColumn;
                        string localizedText = instance.GetKeyText(dataGridViewButtonColumn.Text);
                        if (localizedText != null)
                        {
                            dataGridViewButtonColumn.Text = localizedText;
                        }
                    }
                }
            }

            /// <summary>
            /// Localizes 'ImageListComboBox' contol
            /// </summary>
            /// <param name="instance">Localization instance</param>
            /// <param name="uiElementImageListComboBox">Control object per se, (must be typeof(Control))</param>
            public static void LocalizeImageListComboBox(CSLocalization instance, object uiElementImageListComboBox)
            {
                // Returns for null and for a Control of any other type; the try/catch then absorbs
                // any exception from reading or writing the tooltip.
                Control control = uiElementImageListComboBox as Control;
                if (control == null || !(control is ImageListComboBox))
                {
                    return;
                }

                try
                {
                    ImageListComboBox imageListComboBox = (ImageListComboBox)control;
                    string localizedText = instance.GetKeyText(imageListComboBox.ToolTipText);
                    if (localizedText != null)
                    {
                        imageListComboBox.ToolTipText = localizedText;
                    }
                }
                catch (Exception)
                { }
            }

            /// <summary>
            /// Localizes 'ListControl' contol(s)
            /// </summary>
            /// <param name="instance">Localization instance</param>
            /// <param name="uiElementListControl">Control object per se, (must be typeof(Control))</param>
            public static void LocalizeListControls(CSLocalization instance, object uiElementListControl)
            {
                Control control = uiElementListControl as Control;
                if (control == null)
                {
                    return;
                }

                // Only ComboBox, ListBox, ListView and TreeView are handled, in that order; any
                // other ListControl sent here passes through unchanged. CheckedListBox derives
                // from ListBox and takes the ListBox branch.
                if (control is ComboBox)
                {
                    ComboBox combobox = (ComboBox)control;

                    for (int i = 0; i < combobox.Items.Count; i++)
                    {
                        try
                        {
                            // Only string items are translated and object items are left
                            // untouched; exceptions are caught per item, so one failing item does
                            // not stop the rest.
                            if (combobox.Items[i] is String)
                            {
                                string localizedText = instance.GetKeyText(combobox.Items[i].ToString());
                                if (localizedText != null)
                                {
                                    combobox.Items[i] = localizedText;
                                }
                            }
                        }
                        catch (Exception)
                        { }
                    }
                }
                else if (control is ListBox)
                {
                    ListBox listbox = (ListBox)control;

                    for (int i = 0; i < listbox.Items.Count; i++)
                    {
                        try
                        {
                            if (listbox.Items[i] is String)
                            {
                                string localizedText = instance.GetKeyText(listbox.Items[i].ToString());
                                if (localizedText != null)
                                {
                                    listbox.Items[i] = localizedText;
                                }
                            }
                        }
                        catch (Exception)
                        { }
                    }
                }
                else if (control is ListView)
                {
                    ListView listview = (ListView)control;

                    // For a ListView only the column header texts are localized; the item texts
                    // are not touched.
                    foreach (ColumnHeader column in listview.Columns)
                    {
                        try
                        {
                            string localizedText = instance.GetKeyText(column.Text);
                            if (localizedText != null)
                            {
                                column.Text = localizedText;
                            }
                        }
                        catch (Exception)
                        { }
                    }

                }
                else if (control is TreeView)
                {
                    TreeView treeview = (TreeView)control;
                    try
                    {
                        // Recurses through all nodes; the try/catch wraps the whole walk, so an
                        // exception stops the remaining nodes.
                        TranslateTreeViewNodes(instance, uiElementListControl, treeview.Nodes);
                    }
                    catch (Exception)
                    { }
                }
            }

            /// <summary>
            /// Localizes 'ToolStrip' based controls and their items
            /// </summary>
            /// <param name="instance">Localization instance</param>
            /// <param name="uiElementToolStrip">Control object per se, (must be typeof(ToolStrip))</param>
            public static void LocalizeToolStrip(CSLocalization instance, object uiElementToolStrip)
            {
                // Uses 'as ToolStrip', so MenuStrip and ContextMenuStrip, both ToolStrip
                // subclasses, are accepted; any other input returns.
                ToolStrip toolStrip = uiElementToolStrip as ToolStrip;
                if (toolStrip == null)
                {
                    return;
                }

                // Breadth-first walk: top-level items go in first and each drop-down item's
                // children are queued behind them, so nested menus of any depth are covered
                // without recursion.
                Queue<ToolStripItem> q = new Queue<ToolStripItem>();

                foreach (ToolStripItem item in toolStrip.Items)
                {
                    q.Enqueue(item);
                }

                // Each item has its tooltip and then its text localized through reflection, using
                // looked-up property names.
                PropertyLocalizer textLocalizer = new PropertyLocalizer(StringResolver.LookupString(4538));
                PropertyLocalizer toolTipTextLocalizer = new PropertyLocalizer(StringResolver.LookupString(4295));
                while (q.Count > 0)
                {
                    ToolStripItem item = q.Dequeue();
                    toolTipTextLocalizer.LocalizeProperty(instance, item);
                    textLocalizer.LocalizeProperty(instance, item);

                    if (item is ToolStripDropDownItem)
                    {
                        foreach (ToolStripItem dropDownItem in ((ToolStripDropDownItem)item).DropDownItems)
                        {
                            q.Enqueue(dropDownItem);
                        }
                    }
                    else if (item is ToolStripComboBox)
                    {
                        // A non-string item makes the direct cast throw; the per-item catch skips
                        // it and goes on.
                        ToolStripComboBox combo = (ToolStripComboBox)item;

                        for (int i = 0; i < combo.Items.Count; i++)
                        {
                            try
                            {
                                string localizedText = instance.GetKeyText((string)combo.Items[i]);
                                if (localizedText != null)
                                {
                                    combo.Items[i] = localizedText;
                                }
                            }
                            catch (Exception)
                            { }
                        }
                    }
                }
            }

            /// <summary>
            /// Localizes 'TreeView' contol nodes
            /// </summary>
            /// <param name="instance">Localization instance</param>
            /// <param name="uiElementListControl">Control object per se, (must be typeof(Control))</param>
            /// <param name="treeNodeCollection">Collection of nodes</param>
            private static void TranslateTreeViewNodes(CSLocalization instance, object uiElementListControl, TreeNodeCollection treeNodeCollection)
            {
                // Children are translated before their parent, depth-first, and both Text and
                // ToolTipText of each node go through GetKeyText.
                foreach (TreeNode node in treeNodeCollection)
                {
                    TranslateTreeViewNodes(instance, uiElementListControl, node.Nodes);
                    string localizedText = instance.GetKeyText(node.Text);
                    if (localizedText != null)
                    {
                        node.Text = localizedText;
                    }
                    localizedText = instance.GetKeyText(node.ToolTipText);
                    if (localizedText != null)
                    {
                        node.ToolTipText = localizedText;
                    }
                }
            }

            /// <summary>
            /// Localizes a single string property of an object
            /// </summary>
            public class PropertyLocalizer
            {
                /// <summary>
                /// Name of the property read and written by reflection; set once and never null.
                /// </summary>
                private readonly string _propertyName;

                /// <summary>
                /// A null name is rejected at construction, so LocalizeProperty never passes null
                /// to GetProperty.
                /// </summary>
                public PropertyLocalizer(string propertyName)
                {
                    if (propertyName == null)
                    {
                        throw new ArgumentNullException(StringResolver.LookupString(4307));
                    }

                    _propertyName = propertyName;
                }

                public void LocalizeProperty(CSLocalization instance, object uiElement)
                {
                    // Looks up a public instance property of that name on the runtime type; when
                    // the type has none the element is left unchanged, which lets one localizer be
                    // shared by unrelated types.
                    PropertyInfo propertyInfo = uiElement.GetType().GetProperty(_propertyName);
                    if (propertyInfo == null)
                    {
                        return;
                    }

                    // A value that is not a string becomes null through 'as', and GetKeyText
                    // returns null for null, so the setter is not called for such values.
                    string localizedText = instance.GetKeyText(propertyInfo.GetValue(uiElement, null) as string);
                    if (localizedText == null)
                    {
                        return;
                    }

                    propertyInfo.SetValue(uiElement, localizedText, null);
                }
            }
        }

        #endregion Types

        #region Attributes

        /// <summary>
        /// Constant that defines 'albl_' as localization key prefix
        /// </summary>
        private const string _KEY_PREFIX = "albl_";

        /// <summary>
        /// Constant that defines default localization file name
        /// </summary>
        private const string _DEFAULT_FILENAME = "CS_Common_strings.ail";

        /// <summary>
        /// Constant that defines dotNet default localization file name
        /// </summary>
        private const string _DOTNET_FILENAME = "DotNetDialogStrings.ail";

        /// <summary>
        /// Constant that defines dotNet appsXXX default localization file name
        /// </summary>
        private const string _DOTAPPS_FILENAME = "DotAppsStrings";

        /// <summary>
        /// Contains all controls which must be localized
        /// </summary>
        private readonly Dictionary<Type, LocalizeHandler> _controlInvokerDictionary;

        /// <summary>
        /// Local collection which contains common text keywords
        /// </summary>
        private StringFile _defaultKeyValuePairs;

        /// <summary>
        /// Path to file which contains common text keywords
        /// </summary>
        private FileInfo _defaultLocalizationFilePath;

        /// <summary>
        /// Local collection which contains Tekla API language definitions, fetched from Tekla
        /// </summary>
        private StringFile _dotNetKeyValuePairs;

        /// <summary>
        /// Path to file which contains Tekla API language definitions
        /// </summary>
        private FileInfo _dotNetLocalizationFilePath;

        /// <summary>
        /// TS installation path (must be typeof(string))
        /// </summary>
        private string _installPath;

        /// <summary>
        /// Local collection specific application language definitions, read from file
        /// </summary>
        private StringFile _localKeyValuePairs;

        /// <summary>
        /// Path to file which contains application-specific language definitions
        /// </summary>
        private FileInfo _localLocalizationFilePath;

        /// <summary>
        /// Current Tekla localization language
        /// </summary>
        private string _tsLanguage;

        /// <summary>
        /// TS path to localization files
        /// </summary>
        private string _tsLlfPath;

        #endregion Attributes

        #region Ctors

        /// <summary>
        /// CS localization constructor.
        /// Fetches language path and parses API language files.
        /// Provides generic access to dialog default keywords ('Common Strings').
        /// </summary>
        /// <param name="file">Path to default localization file</param>
        public CSLocalization(string file = "")
        {
            // These fields are set before anything that can fail, so the handler table exists even
            // when later steps throw.
            _installPath = string.Empty;
            _controlInvokerDictionary = new Dictionary<Type, LocalizeHandler>();

            try
            {
                // The settings call runs before reading the language value; if either throws, the
                // language falls back to a looked-up default, which GetKeyText treats as no
                // translation at all.
                Dialogs.SetSettings(string.Empty);
                _tsLanguage = (string)Tekla.Structures.Datatype.Settings.GetValue(StringResolver.LookupString(4505));
            }
            catch
            {
                _tsLanguage = StringResolver.LookupString(4496);
            }

            try
            {
                // Path lookup failures are ignored; a path left null makes the matching StringFile
                // constructor throw, which ReadLocalizationFiles turns into an empty StringFile.
                FetchTeklaPaths(file);
            }
            catch
            {
            }

            // Loads the three files and then builds the type-to-handler table; it has to come
            // after FetchTeklaPaths because it reads the paths that call sets.
            ReadLocalizationFiles();
        }

        /// <summary>
        /// Chains to the first constructor with no file name, so no application-specific file is
        /// loaded, then replaces the language read from settings. Because StringFile keeps every
        /// language, changing the language after loading still selects the right texts.
        /// </summary>
        public CSLocalization(Tekla.Structures.LanguageEnum language) : this("") { _tsLanguage = language.ToString(); }

        #endregion Ctors

        #region Public Functions

        /// <summary>
        /// Tries to find a given text in language dictionaries
        /// </summary>
        /// <param name="text">Text to localize</param>
        /// <returns>The localized string</returns>
        public string GetText(string text)
        {
            // Empty text is returned as is; otherwise the first dictionary holding both the key
            // and the current language wins, in the order local, dotNet, default.
            string localizedText = text;

            if (text != string.Empty)
            {
                if (_localKeyValuePairs.ContainsKey(text) && _localKeyValuePairs[text].ContainsKey(_tsLanguage))
                {
                    localizedText = _localKeyValuePairs[text][_tsLanguage];
                }
                else if (_dotNetKeyValuePairs.ContainsKey(text) && _dotNetKeyValuePairs[text].ContainsKey(_tsLanguage))
                {
                    localizedText = _dotNetKeyValuePairs[text][_tsLanguage];
                }
                else if (_defaultKeyValuePairs.ContainsKey(text) && _defaultKeyValuePairs[text].ContainsKey(_tsLanguage))
                {
                    localizedText = _defaultKeyValuePairs[text][_tsLanguage];
                }
                else
                {
                    try
                    {
                        // When none of the files has the entry, the Tekla dialog localization is
                        // asked, and any exception there leaves the input text unchanged.
                        localizedText = LocalizeForm.Localization.GetText(text);
                    }
                    catch
                    {
                        localizedText = text;
                    }
                }
            }

            return localizedText;
        }

        /// <summary>
        /// Tries to find a given text in language dictionaries
        /// </summary>
        /// <param name="text">Text to localize</param>
        /// <param name="textEnglish">Text in English</param>
        /// <returns>The localized string</returns>
		public string GetText(string text, string textEnglish)
        {
            // A result still starting with albl_ counts as untranslated: for GetText("albl_Save",
            // "Save"), if the lookup yields a value that still begins with albl_, Save is returned
            // instead.
            string localizedText = GetText(text);
            return localizedText.StartsWith(_KEY_PREFIX) ? textEnglish : localizedText;
        }

        /// <summary>
        /// Localizes a given Control
        /// </summary>
        /// <param name="control">Control to localize</param>
        public void Localize(Control control)
        {
            // A control exposing a non-public bool isCsLocalized property set to true is skipped
            // together with all its children; this class only reads that flag and never sets it.
            if (IsAlreadyLocalized(control))
            {
                return;
            }

            // A Form's main menu is not part of Controls, so its items are walked separately.
            if (control is Form)
            {
                Form frm = (Form)control;
                if (frm.Menu != null)
                {
                    foreach (MenuItem item in frm.Menu.MenuItems)
                    {
                        Localize(item);
                    }
                }
            }

            // Children are localized before the control itself, and each child goes through the
            // same already-localized check.
            foreach (Control subControl in control.Controls)
            {
                Localize(subControl);
            }

            // Context menus are not in Controls either; each goes through the type table, where
            // ContextMenu localizes its items and ContextMenuStrip is handled as a ToolStrip.
            if (null != control.ContextMenu)
            {
                InvokeLocalization(control.ContextMenu);
            }

            if (null != control.ContextMenuStrip)
            {
                InvokeLocalization(control.ContextMenuStrip);
            }

            InvokeLocalization(control);
        }

        /// <summary>
        /// Localizes a given control
        /// </summary>
        /// <param name="menuItem">Control to localize</param>
        public void Localize(MenuItem menuItem)
        {
            // Submenus first, then the item itself, which resolves to the Text property localizer
            // registered for MenuItem.
            foreach (MenuItem subMenuItem in menuItem.MenuItems)
            {
                Localize(subMenuItem);
            }

            InvokeLocalization(menuItem);
        }

        #endregion Public Functions

        #region Private Functions

        /// <summary>
        /// Checks whether a given control is flagged as already localized
        /// </summary>
        /// <param name="control">Control to check</param>
        /// <returns>True if the control is flagged as localized</returns>
        private bool IsAlreadyLocalized(Control control)
        {
            // The null-conditional leaves propertyInfo null for a null control, so the method
            // returns false rather than throwing; a property whose type is not bool makes the cast
            // throw.
            PropertyInfo propertyInfo =
                control?.GetType()
                .GetProperty("isCsLocalized", BindingFlags.NonPublic | BindingFlags.Instance);
            return propertyInfo != null && control != null && (bool)propertyInfo.GetValue(control, null);
        }

        /// <summary>
        /// Parses value in format VariableName = Value, finds variables used in value with format %VariableName% and replaces them with already parsed values.
        /// </summary>
        /// <param name="variableName">Variable name to return the value for</param>
        /// <param name="lines">List of lines where lines[i] = "VariableName = Value"</param>
        /// <returns>Parsed value as string type</returns>
        private string GetPairValue(string variableName, string[] lines)
        {
            // Takes the first line whose trimmed text starts with a looked-up prefix followed by
            // the variable name; when none matches, the result is empty.
            string result = lines.FirstOrDefault(x => x.Trim().StartsWith(StringResolver.LookupString(4334) + variableName));
            if (result != null)
                try
                {
                    // Everything after the first '=' is the value. Each %Name% in it is replaced
                    // by resolving Name recursively from the same lines, then the scan restarts at
                    // the first remaining '%'. If A's value is x and B's value is %A%\bin, B
                    // resolves to x\bin.
                    result = result.Substring(result.IndexOf('=') + 1).Trim();
                    int pos = result.IndexOf('%');
                    while (pos >= 0)
                    {
                        int pos2 = result.IndexOf('%', pos + 1);
                        string s = GetPairValue(result.Substring(pos + 1, pos2 - pos - 1), lines);
                        // Replace swaps every occurrence of that %Name% at once. A '%' without a
                        // closing partner makes Substring throw, and the catch then turns the
                        // whole result into an empty string.
                        result = result.Replace(result.Substring(pos, pos2 - pos + 1), s);
                        pos = result.IndexOf('%');
                    }
                }
                catch(Exception e)
                {
                    e.ToString();
                    result = null; ;
                }
            // Null, from a missing line or from a caught error, is returned as empty, so a missing
            // variable contributes nothing to the value that references it.
            return result==null ? string.Empty:result;
        }

        /// <summary>
        /// Localizes a text only if it is a localization key and a language is set
        /// </summary>
        /// <param name="text">Text to localize</param>
        /// <returns>The localized string or the given text</returns>
        private string GetKeyText(string text)
        {
            // Only albl_ keys are translated, and only when the language is set and differs,
            // ignoring case, from the fallback language set in the constructor; otherwise the
            // input, null included, comes back unchanged. 'Cancel' is never looked up, while
            // 'albl_Cancel' is.
            if (text != null && text.StartsWith(_KEY_PREFIX) && _tsLanguage != null && !StringComparer.OrdinalIgnoreCase.Equals(_tsLanguage, StringResolver.LookupString(4496)))
            {
                return GetText(text);
            }
            return text;
        }

        /// <summary>
        /// Initializes control localization dictionary
        /// </summary>
		private void InitializeControlInvokerDictionary()
        {
            // Handlers are chosen by the nearest registered type in an element's inheritance
            // chain, so these controls and their subclasses share one PropertyLocalizer bound to a
            // looked-up property name.
            Type[] singleTextControlTypes =
                    {
                        typeof(Button),
                        typeof(CheckBox),
                        typeof(Form),
                        typeof(GroupBox),
                        typeof(Label),
                        typeof(MenuItem),
                        typeof(BindableRadioButton),
                        typeof(RadioButton),
                        typeof(TextBox),
                        typeof(TabPage),
                    };
            RegisterLocalizer(new LocalizeHandler(new ControlLocalizers.PropertyLocalizer(StringResolver.LookupString(4538)).LocalizeProperty), singleTextControlTypes);

            Type[] menuControlTypes =
                    {
                        typeof(ToolStrip),
                        typeof(MenuStrip),
                    };

            RegisterLocalizer(new LocalizeHandler(ControlLocalizers.LocalizeToolStrip), menuControlTypes);
            // A ContextMenu's items are routed back through Localize(MenuItem), so nested submenus
            // are handled too.
            RegisterLocalizer((instance, contextMenu) => { foreach (MenuItem menuItem in ((ContextMenu)contextMenu).MenuItems) instance.Localize(menuItem); }, typeof(ContextMenu));

            // ListControl is included so that other ListControl subclasses reach
            // LocalizeListControls, which then acts only on the concrete types it checks for.
            Type[] listControlTypes =
                    {
                        typeof(CheckedListBox),
                        typeof(ComboBox),
                        typeof(ListBox),
                        typeof(ListControl),
                        typeof(ListView),
                        typeof(TreeView)
                    };
            RegisterLocalizer(new LocalizeHandler(ControlLocalizers.LocalizeListControls), listControlTypes);

            Type[] gridControlTypes =
                    {
                        typeof(DataGridView),
                    };
            RegisterLocalizer(new LocalizeHandler(ControlLocalizers.LocalizeDataGrid), gridControlTypes);

            Type[] otherControlTypes =
                    {
                        typeof(ImageListComboBox),
                    };
            RegisterLocalizer(new LocalizeHandler(ControlLocalizers.LocalizeImageListComboBox), otherControlTypes);

            Type[] unsupportedControlTypes =
                    {
                       typeof(FlowLayoutPanel),
                       typeof (TableLayoutPanel),
                       typeof(HScrollBar),
                       typeof(VScrollBar),
                    };
            // A null handler marks these types as known but left alone: InvokeLocalization stops
            // at the first of them found in the chain and calls nothing.
            RegisterLocalizer(null, unsupportedControlTypes);
        }

        /// <summary>
        /// Finds the files with text strings (AIL).
        /// Looks next to the calling assembly first, then falls back to Tekla paths.
        /// </summary>
        /// <param name="file">Path to either native localization file, or 'dotNet apps' localization file</param>
        private void FetchTeklaPaths(string file)
        {
            // Both values come from Tekla advanced options first; if either is blank, both are
            // read instead with GetPairValue from a file next to the executable, and any failure
            // there is ignored.
            Misc.GetTeklaAdvancedOption(StringResolver.LookupString(4541), ref _installPath);
            Misc.GetTeklaAdvancedOption(StringResolver.LookupString(4553), ref _tsLlfPath);

            if (string.IsNullOrWhiteSpace(_tsLlfPath) || string.IsNullOrWhiteSpace(_installPath))
            {
                try
                {
                    string[] envFileLines = File.ReadAllLines(Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), StringResolver.LookupString(4551)));
                    _installPath = GetPairValue(StringResolver.LookupString(4541), envFileLines);
                    _tsLlfPath = GetPairValue(StringResolver.LookupString(4553), envFileLines);
                }
                catch{}
            }
            // The language folder becomes that path plus a looked-up subfolder plus the file name
            // without extension, so for MyApp.ail the last part is MyApp.
            _tsLlfPath = Path.Combine(_tsLlfPath, StringResolver.LookupString(4587), Path.GetFileNameWithoutExtension(file));

            // Frame 1 is the method that called this one, the constructor, so the folder is that
            // of the assembly declaring it.
            StackTrace stackTrace = new StackTrace();

            string path = Path.GetDirectoryName(stackTrace.GetFrame(1).GetMethod().DeclaringType.Assembly.Location);
            // Search order: an application file next to the assembly wins and takes the dotNet and
            // default files from the same folder; with no file name the assembly folder is still
            // used for those two; otherwise the language folder is tried; last, the install path
            // with a looked-up subfolder. A missing dotNet or default file falls back to the
            // install path.
            _localLocalizationFilePath = new FileInfo(Path.Combine(path, file));
            if (_localLocalizationFilePath.Exists)
            {
                _dotNetLocalizationFilePath = new FileInfo(Path.Combine(path, _DOTNET_FILENAME));
                if (!_dotNetLocalizationFilePath.Exists)
                    _dotNetLocalizationFilePath = new FileInfo(Path.Combine(_installPath, StringResolver.LookupString(4125), _DOTNET_FILENAME));
                _defaultLocalizationFilePath = new FileInfo(Path.Combine(path, _DEFAULT_FILENAME));
                if (!_defaultLocalizationFilePath.Exists)
                    _defaultLocalizationFilePath = new FileInfo(Path.Combine(_installPath, StringResolver.LookupString(4125), _DEFAULT_FILENAME));
                return;
            }
            // Reached for an empty file name, since Path.Combine with an empty name gives the
            // folder itself and FileInfo.Exists is false for a directory; the local path keeps
            // pointing at that folder, so no application file is read.
            if (Directory.Exists(path) && string.IsNullOrWhiteSpace(file)){
                _dotNetLocalizationFilePath = new FileInfo(Path.Combine(path, _DOTNET_FILENAME));
                if (!_dotNetLocalizationFilePath.Exists)
                    _dotNetLocalizationFilePath = new FileInfo(Path.Combine(_installPath, StringResolver.LookupString(4125), _DOTNET_FILENAME));
                _defaultLocalizationFilePath = new FileInfo(Path.Combine(path, _DEFAULT_FILENAME));
                if (!_defaultLocalizationFilePath.Exists)
                    _defaultLocalizationFilePath = new FileInfo(Path.Combine(_installPath, StringResolver.LookupString(4125), _DEFAULT_FILENAME));
                return;
            }
            // Reached for a named file not found next to the assembly, or when the assembly folder
            // does not exist.
            if (Directory.Exists(_tsLlfPath))
            {
                _localLocalizationFilePath = new FileInfo(Path.Combine(_tsLlfPath, file));
                if (!_localLocalizationFilePath.Exists)
                    _localLocalizationFilePath = new FileInfo(Path.Combine(_installPath, StringResolver.LookupString(4125), file));
                _dotNetLocalizationFilePath = new FileInfo(Path.Combine(_tsLlfPath, _DOTNET_FILENAME));
                if (!_dotNetLocalizationFilePath.Exists)
                    _dotNetLocalizationFilePath = new FileInfo(Path.Combine(_installPath, StringResolver.LookupString(4125), _DOTNET_FILENAME));
                _defaultLocalizationFilePath = new FileInfo(Path.Combine(_tsLlfPath, _DEFAULT_FILENAME));
                if (!_defaultLocalizationFilePath.Exists)
                {
                    _defaultLocalizationFilePath = new FileInfo(Path.Combine(_installPath, StringResolver.LookupString(4125), _DEFAULT_FILENAME));
                }
                return;
            }
            // Last resort: all three files are expected under the install path's looked-up
            // subfolder, whether they exist or not; StringFile skips reading a missing file.
            _localLocalizationFilePath =
                new FileInfo(Path.Combine(_installPath, StringResolver.LookupString(4125), file));
            _dotNetLocalizationFilePath =
                    new FileInfo(Path.Combine(_installPath, StringResolver.LookupString(4125), _DOTNET_FILENAME));
            _defaultLocalizationFilePath =
                    new FileInfo(Path.Combine(_installPath, StringResolver.LookupString(4125), _DEFAULT_FILENAME));
        }

        /// <summary>
        /// Uses cached action for the Type of a given object (or its nearest base type) to Localize() it
        /// </summary>
        /// <param name="uiElement">Control</param>
        private void InvokeLocalization(object uiElement)
        {
            // Starts at the runtime type and climbs BaseType up to, but not including, object; the
            // first registered type decides. A class derived from Button with no entry of its own
            // gets Button's handler, and a registered null handler ends the walk without action.
            Type controlType = uiElement.GetType();

            while (controlType.BaseType != null)
            {
                LocalizeHandler action;
                if (_controlInvokerDictionary.TryGetValue(controlType, out action))
                {
                    if (action != null)
                    {
                        action(this, uiElement);
                    }
                    return;
                }

                controlType = controlType.BaseType;
            }
        }

        /// <summary>
        /// Reads application-specific and Tekla language files interactively
        /// </summary>
        private void ReadLocalizationFiles()
        {
            // Each file is loaded in its own try, so a failure in one, such as a null path, leaves
            // only that one empty; GetText can then index all three without null checks.
            try
            {
                _dotNetKeyValuePairs = new StringFile(_dotNetLocalizationFilePath);
            }
            catch
            {
                _dotNetKeyValuePairs = new StringFile();
            }

            try
            {
                _defaultKeyValuePairs = new StringFile(_defaultLocalizationFilePath);
            }
            catch
            {
                _defaultKeyValuePairs = new StringFile();
            }

            try
            {
                _localKeyValuePairs = new StringFile(_localLocalizationFilePath);
            }
            catch
            {
                _localKeyValuePairs = new StringFile();
            }

            try
            {
                // Built after the files are read; if this throws, the table stays partly filled or
                // empty and Localize changes nothing for the missing types.
                InitializeControlInvokerDictionary();
            }
            catch
            { }
        }

        /// <summary>
        /// Registers a singular method to Localize a group of stated controls
        /// </summary>
        /// <param name="action">Localization method (must be typeof(LocalizeHandler))</param>
        /// <param name="uiElementTypes">Control types array</param>
        private void RegisterLocalizer(LocalizeHandler action, params Type[] uiElementTypes)
        {
            // Uses the indexer, so registering a type again replaces its handler; null entries in
            // the type array are skipped, while a null action is stored and read by
            // InvokeLocalization as do nothing.
            foreach (Type uiElementType in uiElementTypes)
            {
                if (uiElementType != null)
                {
                    _controlInvokerDictionary[uiElementType] = action;
                }
            }
        }

        #endregion Private Functions
    }
}
