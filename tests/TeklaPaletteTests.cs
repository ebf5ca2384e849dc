/*
 * Tests TeklaPalette attached to a FormBase dialog. Assigning Dialog gives each text box handed to
 * the palette a colour button and a swatch label, while other boxes stay untouched. Clicking a
 * palette item writes that colour number into the box and into the dialog's AttributeValues. The
 * private OpenPallete handler is called by reflection. A second test checks the static mapping
 * from number to colour.
 */
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using pelnovel;
using Tekla.Structures.Dialog;
using Xunit;

namespace NortaRel.Tests
{
    public class TeklaPaletteTests
    {
        /// <summary>
        /// Passes the button the palette added to the box, named after the box plus "Pallete", as
        /// sender with null event args, as a click would.
        /// </summary>
        private static void OpenPalette(TeklaPalette palette, TextBox box) =>
            typeof(TeklaPalette).GetMethod("OpenPallete", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(palette, new object[] { box.Controls[box.Name + "Pallete"], null });

        [Fact]
        public void The_palette_gives_the_dialog_text_boxes_a_colour_button_and_swatch_and_writes_the_chosen_colour()
        {
            using (var dialog = new FormBase())
            using (var palette = new TeklaPalette())
            {
                // Starting at "3" means the swatch shows colour 3 when the form is first shown.
                var colour = new TextBox { Name = "colour", Width = 120, Text = "3" };
                var noBlack = new TextBox { Name = "noBlack", Width = 120, Top = 40 };
                var other = new TextBox { Name = "other", Width = 120, Top = 80 };
                dialog.Controls.AddRange(new Control[] { colour, noBlack, other });
                palette.UsedTextBox01 = colour;
                palette.UsedTextBox02 = noBlack;
                // This box refuses black, so 0 must become 1 and item 0 must be hidden for it.
                palette.UsedBlack02 = false;
                palette.Dialog = dialog;
                dialog.Show();

                Label swatch = (Label)colour.Controls["colourColor"];
                Assert.NotNull(colour.Controls["colourPallete"]);
                Assert.True(swatch.Visible);
                Assert.Equal(Color.FromArgb(91, 151, 35).ToArgb(), swatch.BackColor.ToArgb());
                Assert.Empty(other.Controls);

                OpenPalette(palette, colour);
                Assert.True(palette.Visible);
                Assert.True(palette.Items[0].Available);
                // The item index is the colour number: item 11 writes "11", and item 0 is black.
                palette.Items[11].PerformClick();
                palette.Close();
                Assert.Equal("11", colour.Text);
                Assert.Equal("11", dialog.AttributeValues[colour]);
                Assert.Equal(Color.FromArgb(12, 138, 207).ToArgb(), swatch.BackColor.ToArgb());

                // A negative number hides the swatch; 0 is kept and shows black in the box that
                // allows it.
                colour.Text = "-1";
                Assert.False(swatch.Visible);
                colour.Text = "0";
                Assert.Equal("0", colour.Text);
                Assert.Equal(Color.Black.ToArgb(), swatch.BackColor.ToArgb());

                // In the box without black, 0 is replaced by 1 in both the text and
                // AttributeValues.
                noBlack.Text = "0";
                Assert.Equal("1", noBlack.Text);
                Assert.Equal("1", dialog.AttributeValues[noBlack]);
                OpenPalette(palette, noBlack);
                Assert.False(palette.Items[0].Available);
                palette.Close();
                dialog.Close();
            }
        }

        /// <summary>
        /// The cases for 15 and 1 give the same colour, so the 14 colours repeat; 0 and -5 both
        /// give black.
        /// </summary>
        [Theory]
        [InlineData(-5, 0, 0, 0)]
        [InlineData(0, 0, 0, 0)]
        [InlineData(1, 157, 157, 169)]
        [InlineData(14, 61, 0, 163)]
        [InlineData(15, 157, 157, 169)]
        [InlineData(30, 231, 83, 92)]
        public void GetColorFromTeklaColorPallet_repeats_the_14_colours_and_gives_black_for_0_and_below(int number, int r, int g, int b)
        {
            Assert.Equal(Color.FromArgb(r, g, b).ToArgb(), TeklaPalette.GetColorFromTeklaColorPallet(number).ToArgb());
        }
    }
}
