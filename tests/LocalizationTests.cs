using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using pelnovel;
using Tekla.Structures;
using Xunit;
using HostSettings = Tekla.Structures.Datatype.Settings;

namespace NortaRel.Tests
{
    /// <summary>
    /// Strings files in the format the parser reads: a "{section [language=XX]}" line, then "key={language %text%}"
    /// lines up to "{endlanguage}"; a key repeated in one block keeps its first text.
    /// </summary>
    public class LocalizationTests : IDisposable
    {
        private const string Strings =
            "{section [language=EN]}\n" +
            "albl_OK={language %OK%}\n" +
            "albl_Two_lines={language %First%n%second%}\n" +
            "{endlanguage}\n" +
            "{section [language=DE]}\n" +
            "albl_OK={language %Gut%}\n" +
            "albl_OK={language %Noch einmal%}\n" +
            "!albl_Clamps={language %Klemmen%}\n" +
            "{endlanguage}\n";

        private static readonly string Folder = Path.GetDirectoryName(typeof(CSLocalization).Assembly.Location);

        public void Dispose()
        {
            HostSettings.Values.Remove("language");
            File.Delete(Path.Combine(Folder, "LocalizationTests.ail"));
            File.Delete(Path.Combine(Folder, "CS_Common_strings.ail"));
        }

        [Fact]
        public void A_dialog_is_localised_from_its_strings_file_in_the_host_language()
        {
            File.WriteAllText(Path.Combine(Folder, "LocalizationTests.ail"), Strings);
            HostSettings.Values["language"] = "DE";
            var localization = new CSLocalization("LocalizationTests.ail");

            var ok = new Button { Text = "albl_OK", ContextMenu = new ContextMenu(new[] { new MenuItem("albl_Clamps") }) };
            var unknown = new Label { Text = "albl_Unknown" };
            var combo = new ComboBox();
            combo.Items.AddRange(new object[] { "albl_Clamps", "plain" });
            var menu = new MenuStrip();
            var item = new ToolStripMenuItem("albl_Clamps") { ToolTipText = "albl_OK" };
            menu.Items.Add(item);
            using (var form = new Form { Text = "albl_Clamps", Menu = new MainMenu(new[] { new MenuItem("albl_OK") }) })
            {
                form.Controls.AddRange(new Control[] { ok, unknown, combo, menu });
                localization.Localize(form);

                Assert.Equal("Klemmen", form.Text);
                Assert.Equal("Gut", form.Menu.MenuItems[0].Text);
            }
            Assert.Equal("Gut", ok.Text);
            Assert.Equal("Klemmen", ok.ContextMenu.MenuItems[0].Text);
            Assert.Equal("albl_Unknown", unknown.Text);
            Assert.Equal(new object[] { "Klemmen", "plain" }, combo.Items.Cast<object>());
            Assert.Equal("Klemmen", item.Text);
            Assert.Equal("Gut", item.ToolTipText);
            Assert.Equal("Gut", localization.GetText("albl_OK", "OK"));
            Assert.Equal("Unknown", localization.GetText("albl_Unknown", "Unknown"));
        }

        [Theory]
        [InlineData(LanguageEnum.EN, "albl_OK", "OK")]
        [InlineData(LanguageEnum.DE, "albl_OK", "Gut")]
        [InlineData(LanguageEnum.EN, "albl_Two_lines", "First%\n%second")]
        [InlineData(LanguageEnum.DE, "albl_Two_lines", "albl_Two_lines")]
        public void A_key_gives_the_text_of_the_language_asked_for(LanguageEnum language, string key, string text)
        {
            File.WriteAllText(Path.Combine(Folder, "CS_Common_strings.ail"), Strings);
            HostSettings.Values["language"] = "DE";

            Assert.Equal(text, new CSLocalization(language).GetText(key));
        }

        [Fact]
        public void Without_a_host_language_keys_stay_on_the_controls_and_texts_fall_back_to_english()
        {
            File.WriteAllText(Path.Combine(Folder, "LocalizationTests.ail"), Strings);
            var localization = new CSLocalization("LocalizationTests.ail");
            var ok = new Button { Text = "albl_OK" };

            localization.Localize(ok);

            Assert.Equal("albl_OK", ok.Text);
            Assert.Equal("OK in English", localization.GetText("albl_OK", "OK in English"));
        }

        [Theory]
        [InlineData("a%n%b", "a%\n%b")]
        [InlineData("%lt% and %gt%", "%<% and %>%")]
        [InlineData("100 %% of %s%", "100 %% of %s%")]
        [InlineData("no references", "no references")]
        [InlineData("%unknown%", null)]
        public void Dereference_replaces_the_names_between_percent_marks(string text, string expected)
        {
            Type stringFile = typeof(CSLocalization).GetNestedType("StringFile", BindingFlags.NonPublic);
            object file = Activator.CreateInstance(stringFile, true);
            MethodInfo dereference = stringFile.GetMethod("Dereference", BindingFlags.Instance | BindingFlags.NonPublic);

            if (expected == null)
                Assert.IsType<InvalidOperationException>(Assert.Throws<TargetInvocationException>(() => dereference.Invoke(file, new object[] { text })).InnerException);
            else
                Assert.Equal(expected, dereference.Invoke(file, new object[] { text }));
        }
    }
}
