/*
 * Provides a Windows Forms context menu of fifteen numbered color swatches that a Tekla dialog
 * uses to fill numeric color fields. Up to twenty text boxes are registered through paired
 * numbered properties. When the assigned Form raises Load, each registered box gets two child
 * labels (a drop-down label and a hidden swatch label) and a TextChanged handler. Clicking the
 * drop-down label sizes this menu, opens it under its text box and remembers that box. Picking an
 * item writes the item's number into the box and, when the form is a Tekla FormBase, into the
 * dialog attribute. Every text change then reparses the number and recolors or hides the swatch,
 * turning 0 into 1 in boxes whose black flag is off.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Drawing;
using Tekla.Structures.Dialog;

namespace pelnovel
{
    /// <summary>
    /// Context menu with the Tekla color palette for dialog text boxes.
    /// </summary>
    public class TeklaPalette : ContextMenuStrip
    {
        /// <summary>
        /// Palette in menu order: the array index is the item's number, its Tag and the text
        /// written into the box. Items[0] is black, which OpenPallete hides for boxes that don't
        /// allow black. Entries 1 to 14 are the same colors GetColorFromTeklaColorPallet returns,
        /// so the menu swatch and the text-box swatch agree.
        /// </summary>
        private readonly Color[] teklaColors = {
            Color.FromArgb(  0,   0,   0),  // 0
            Color.FromArgb(157, 157, 169),  // 1
            Color.FromArgb(231,  83,  92),  // 2
            Color.FromArgb( 91, 151,  35),  // 3
            Color.FromArgb( 30,  67, 131),  // 4
            Color.FromArgb( 33, 202, 156),  // 5
            Color.FromArgb(255, 229,   0),  // 6
            Color.FromArgb(146,  56, 177),  // 7
            Color.FromArgb(181, 103,  51),  // 8
            Color.FromArgb(192,  41, 141),  // 9
            Color.FromArgb(174, 199, 102),  // 10
            Color.FromArgb( 12, 138, 207),  // 11
            Color.FromArgb(175, 129, 192),  // 12
		    Color.FromArgb(244, 177,   0),  // 13
		    Color.FromArgb( 61,   0, 163),  // 14
        };

        /// <summary>
        /// Number of registration slots; it sizes both parallel arrays below, which the twenty
        /// property pairs index as slots 0 to 19.
        /// </summary>
        private const int maxTextBoxId = 20;
        /// <summary>
        /// Form whose Load event triggers the label attachment; SetAttrValue writes attributes into
        /// it only when it is a Tekla FormBase.
        /// </summary>
        private Form DialogComponent;
        /// <summary>
        /// Backs ShowColor and is checked on every text change in ChangeColorTB.
        /// </summary>
        private bool bIsShowColor;
        /// <summary>
        /// Text box whose drop-down label opened the menu most recently. OpenPallete sets it and
        /// SetColorToEditBox reads it, so an item click before any OpenPallete call would find it
        /// null.
        /// </summary>
        private TextBox tbActiveTextBox;
        /// <summary>
        /// Slot i holds the box registered through the property numbered i+1; OnDialogLoad skips
        /// null slots.
        /// </summary>
        private TextBox[] usedTextBoxes=new TextBox[maxTextBoxId];
        /// <summary>
        /// Parallel to usedTextBoxes: slot i tells whether the box in slot i may hold color 0.
        /// </summary>
        private bool[] usedBlacks=new bool[maxTextBoxId];

        /// <summary>
        /// Sets the defaults, then builds one menu item per palette entry. The items are added in
        /// index order, which OpenPallete relies on to find black at Items[0].
        /// </summary>
        public TeklaPalette()
        {
            bIsShowColor = true;
            // A new bool array is all false, so without these assignments IsBlackTB would report
            // no black for every registered box, contrary to the declared default of true.
            UsedBlack01 = true;
            UsedBlack02 = true;
            UsedBlack03 = true;
            UsedBlack04 = true;
            UsedBlack05 = true;
            UsedBlack06 = true;
            UsedBlack07 = true;
            UsedBlack08 = true;
            UsedBlack09 = true;
            UsedBlack10 = true;
            UsedBlack11 = true;
            UsedBlack12 = true;
            UsedBlack13 = true;
            UsedBlack14 = true;
            UsedBlack15 = true;
            UsedBlack16 = true;
            UsedBlack17 = true;
            UsedBlack18 = true;
            UsedBlack19 = true;
            UsedBlack20 = true;

            // Fifteen items result, numbered 0 to 14 to match their position in Items.
            for (int i = 0; i < teklaColors.Length; i++)
            {
                this.Items.Add(GetMenuItem(i));
            }
        }

        [DefaultValue(""), Category("pelnovel"), Description("Set used text box.")]
        public Form Dialog
        {
            get
            {
                return this.DialogComponent;
            }
            set
            {
                // Only the Load subscription happens here; labels are attached later in
                // OnDialogLoad. So the form must be assigned before it loads, and the text boxes
                // must be registered by then, since OnDialogLoad reads the slots at that moment.
                this.DialogComponent = value;
                // Null clears the reference, so SetAttrValue stops writing attributes; a handler
                // already added to an earlier form stays subscribed to it.
                if (value is null)
                {
                    return;
                }
                
                this.DialogComponent.Load += new System.EventHandler(this.OnDialogLoad);
            }
        }
        [Category("pelnovel"), Description("Show current color."), DefaultValue(true)]
        public bool ShowColor
        {
            get
            {
                return bIsShowColor;
            }
            set
            {
                // When false, ChangeColorTB hides the swatch on every change and also skips the
                // 0-to-1 replacement, because both sit behind this flag.
                bIsShowColor=value;
            }
        }
        /// <summary>
        /// Each numbered pair below maps to slot N-1 of usedTextBoxes and usedBlacks; for example
        /// UsedTextBox01 and UsedBlack01 both use slot 0.
        /// </summary>
        [DefaultValue(""), Category("pelnovel"), Description("Set used text box.")]
        public TextBox UsedTextBox01
        {
            get
            {
                return this.usedTextBoxes[0];
            }
            set
            {
                this.usedTextBoxes[0] = value;
            }
        }
        /// <summary>
        /// False hides the black item when the menu opens over the box in slot 0, and turns a 0
        /// typed there into 1.
        /// </summary>
        [DefaultValue(true), Category("pelnovel"), Description("Set using of black color.")]
        public bool UsedBlack01
        {
            get
            {
                return this.usedBlacks[0];
            }
            set
            {
                this.usedBlacks[0] = value;
            }
        }
        [DefaultValue(""), Category("pelnovel"), Description("Set used text box.")]
        public TextBox UsedTextBox02
        {
            get
            {
                return this.usedTextBoxes[1];
            }
            set
            {
                this.usedTextBoxes[1] = value;
            }
        }
        [DefaultValue(true), Category("pelnovel"), Description("Set using of black color.")]
        public bool UsedBlack02
        {
            get
            {
                return this.usedBlacks[1];
            }
            set
            {
                this.usedBlacks[1] = value;
            }
        }
        [DefaultValue(""), Category("pelnovel"), Description("Set used text box.")]
        public TextBox UsedTextBox03
        {
            get
            {
                return this.usedTextBoxes[2];
            }
            set
            {
                this.usedTextBoxes[2] = value;
            }
        }
        [DefaultValue(true), Category("pelnovel"), Description("Set using of black color.")]
        public bool UsedBlack03
        {
            get
            {
                return this.usedBlacks[2];
            }
            set
            {
                this.usedBlacks[2] = value;
            }
        }
        [DefaultValue(""), Category("pelnovel"), Description("Set used text box.")]
        public TextBox UsedTextBox04
        {
            get
            {
                return this.usedTextBoxes[3];
            }
            set
            {
                this.usedTextBoxes[3] = value;
            }
        }
        [DefaultValue(true), Category("pelnovel"), Description("Set using of black color.")]
        public bool UsedBlack04
        {
            get
            {
                return this.usedBlacks[3];
            }
            set
            {
                this.usedBlacks[3] = value;
            }
        }
        [DefaultValue(""), Category("pelnovel"), Description("Set used text box.")]
        public TextBox UsedTextBox05
        {
            get
            {
                return this.usedTextBoxes[4];
            }
            set
            {
                this.usedTextBoxes[4] = value;
            }
        }
        [DefaultValue(true), Category("pelnovel"), Description("Set using of black color.")]
        public bool UsedBlack05
        {
            get
            {
                return this.usedBlacks[4];
            }
            set
            {
                this.usedBlacks[4] = value;
            }
        }
        [DefaultValue(""), Category("pelnovel"), Description("Set used text box.")]
        public TextBox UsedTextBox06
        {
            get
            {
                return this.usedTextBoxes[5];
            }
            set
            {
                this.usedTextBoxes[5] = value;
            }
        }
        [DefaultValue(true), Category("pelnovel"), Description("Set using of black color.")]
        public bool UsedBlack06
        {
            get
            {
                return this.usedBlacks[5];
            }
            set
            {
                this.usedBlacks[5] = value;
            }
        }
        [DefaultValue(""), Category("pelnovel"), Description("Set used text box.")]
        public TextBox UsedTextBox07
        {
            get
            {
                return this.usedTextBoxes[6];
            }
            set
            {
                this.usedTextBoxes[6] = value;
            }
        }
        [DefaultValue(true), Category("pelnovel"), Description("Set using of black color.")]
        public bool UsedBlack07
        {
            get
            {
                return this.usedBlacks[6];
            }
            set
            {
                this.usedBlacks[6] = value;
            }
        }
        [DefaultValue(""), Category("pelnovel"), Description("Set used text box.")]
        public TextBox UsedTextBox08
        {
            get
            {
                return this.usedTextBoxes[7];
            }
            set
            {
                this.usedTextBoxes[7] = value;
            }
        }
        [DefaultValue(true), Category("pelnovel"), Description("Set using of black color.")]
        public bool UsedBlack08
        {
            get
            {
                return this.usedBlacks[7];
            }
            set
            {
                this.usedBlacks[7] = value;
            }
        }
        [DefaultValue(""), Category("pelnovel"), Description("Set used text box.")]
        public TextBox UsedTextBox09
        {
            get
            {
                return this.usedTextBoxes[8];
            }
            set
            {
                this.usedTextBoxes[8] = value;
            }
        }
        [DefaultValue(true), Category("pelnovel"), Description("Set using of black color.")]
        public bool UsedBlack09
        {
            get
            {
                return this.usedBlacks[8];
            }
            set
            {
                this.usedBlacks[8] = value;
            }
        }
        [DefaultValue(""), Category("pelnovel"), Description("Set used text box.")]
        public TextBox UsedTextBox10
        {
            get
            {
                return this.usedTextBoxes[9];
            }
            set
            {
                this.usedTextBoxes[9] = value;
            }
        }
        [DefaultValue(true), Category("pelnovel"), Description("Set using of black color.")]
        public bool UsedBlack10
        {
            get
            {
                return this.usedBlacks[9];
            }
            set
            {
                this.usedBlacks[9] = value;
            }
        }
        [DefaultValue(""), Category("pelnovel"), Description("Set used text box.")]
        public TextBox UsedTextBox11
        {
            get
            {
                return this.usedTextBoxes[10];
            }
            set
            {
                this.usedTextBoxes[10] = value;
            }
        }
        [DefaultValue(true), Category("pelnovel"), Description("Set using of black color.")]
        public bool UsedBlack11
        {
            get
            {
                return this.usedBlacks[10];
            }
            set
            {
                this.usedBlacks[10] = value;
            }
        }
        [DefaultValue(""), Category("pelnovel"), Description("Set used text box.")]
        public TextBox UsedTextBox12
        {
            get
            {
                return this.usedTextBoxes[11];
            }
            set
            {
                this.usedTextBoxes[11] = value;
            }
        }
        [DefaultValue(true), Category("pelnovel"), Description("Set using of black color.")]
        public bool UsedBlack12
        {
            get
            {
                return this.usedBlacks[11];
            }
            set
            {
                this.usedBlacks[11] = value;
            }
        }
        [DefaultValue(""), Category("pelnovel"), Description("Set used text box.")]
        public TextBox UsedTextBox13
        {
            get
            {
                return this.usedTextBoxes[12];
            }
            set
            {
                this.usedTextBoxes[12] = value;
            }
        }
        [DefaultValue(true), Category("pelnovel"), Description("Set using of black color.")]
        public bool UsedBlack13
        {
            get
            {
                return this.usedBlacks[12];
            }
            set
            {
                this.usedBlacks[12] = value;
            }
        }
        [DefaultValue(""), Category("pelnovel"), Description("Set used text box.")]
        public TextBox UsedTextBox14
        {
            get
            {
                return this.usedTextBoxes[13];
            }
            set
            {
                this.usedTextBoxes[13] = value;
            }
        }
        [DefaultValue(true), Category("pelnovel"), Description("Set using of black color.")]
        public bool UsedBlack14
        {
            get
            {
                return this.usedBlacks[13];
            }
            set
            {
                this.usedBlacks[13] = value;
            }
        }
        [DefaultValue(""), Category("pelnovel"), Description("Set used text box.")]
        public TextBox UsedTextBox15
        {
            get
            {
                return this.usedTextBoxes[14];
            }
            set
            {
                this.usedTextBoxes[14] = value;
            }
        }
        [DefaultValue(true), Category("pelnovel"), Description("Set using of black color.")]
        public bool UsedBlack15
        {
            get
            {
                return this.usedBlacks[14];
            }
            set
            {
                this.usedBlacks[14] = value;
            }
        }
        [DefaultValue(""), Category("pelnovel"), Description("Set used text box.")]
        public TextBox UsedTextBox16
        {
            get
            {
                return this.usedTextBoxes[15];
            }
            set
            {
                this.usedTextBoxes[15] = value;
            }
        }
        [DefaultValue(true), Category("pelnovel"), Description("Set using of black color.")]
        public bool UsedBlack16
        {
            get
            {
                return this.usedBlacks[15];
            }
            set
            {
                this.usedBlacks[15] = value;
            }
        }
        [DefaultValue(""), Category("pelnovel"), Description("Set used text box.")]
        public TextBox UsedTextBox17
        {
            get
            {
                return this.usedTextBoxes[16];
            }
            set
            {
                this.usedTextBoxes[16] = value;
            }
        }
        [DefaultValue(true), Category("pelnovel"), Description("Set using of black color.")]
        public bool UsedBlack17
        {
            get
            {
                return this.usedBlacks[16];
            }
            set
            {
                this.usedBlacks[16] = value;
            }
        }
        [DefaultValue(""), Category("pelnovel"), Description("Set used text box.")]
        public TextBox UsedTextBox18
        {
            get
            {
                return this.usedTextBoxes[17];
            }
            set
            {
                this.usedTextBoxes[17] = value;
            }
        }
        [DefaultValue(true), Category("pelnovel"), Description("Set using of black color.")]
        public bool UsedBlack18
        {
            get
            {
                return this.usedBlacks[17];
            }
            set
            {
                this.usedBlacks[17] = value;
            }
        }
        [DefaultValue(""), Category("pelnovel"), Description("Set used text box.")]
        public TextBox UsedTextBox19
        {
            get
            {
                return this.usedTextBoxes[18];
            }
            set
            {
                this.usedTextBoxes[18] = value;
            }
        }
        [DefaultValue(true), Category("pelnovel"), Description("Set using of black color.")]
        public bool UsedBlack19
        {
            get
            {
                return this.usedBlacks[18];
            }
            set
            {
                this.usedBlacks[18] = value;
            }
        }
        [DefaultValue(""), Category("pelnovel"), Description("Set used text box.")]
        public TextBox UsedTextBox20
        {
            get
            {
                return this.usedTextBoxes[19];
            }
            set
            {
                this.usedTextBoxes[19] = value;
            }
        }
        [DefaultValue(true), Category("pelnovel"), Description("Set using of black color.")]
        public bool UsedBlack20
        {
            get
            {
                return this.usedBlacks[19];
            }
            set
            {
                this.usedBlacks[19] = value;
            }
        }

        /// <summary>
        /// Maps a color number to the swatch color drawn beside a text box. Numbers above 14 wrap
        /// around the fourteen non-black entries, so any number parses to a color.
        /// </summary>
        public static Color GetColorFromTeklaColorPallet(int colorID)
        {
            // Negative numbers give black here, though ChangeColorTB hides the swatch for them
            // before calling.
            if (colorID < 0)
            {
                return Color.Black;
            }
            if (colorID != 0)
            {
                // Shifts to a zero-based index into the non-black colors and wraps. Example: 1
                // gives 0, which is (157,157,169); 15 gives 14 % 14 = 0, the same color; 20 gives
                // 19 % 14 = 5, which is (255,229,0), the same as 6.
                colorID = (colorID - 1) % 14;
            }
            else
            {
                // Zero is the only number that yields black, so wrapping never produces black.
                return Color.Black;
            }
            switch (colorID)
            {
                case 0: return Color.FromArgb(157, 157, 169);
                case 1: return Color.FromArgb(231, 83, 92);
                case 2: return Color.FromArgb(91, 151, 35);
                case 3: return Color.FromArgb(30, 67, 131);
                case 4: return Color.FromArgb(33, 202, 156);
                case 5: return Color.FromArgb(255, 229, 0);
                case 6: return Color.FromArgb(146, 56, 177);
                case 7: return Color.FromArgb(181, 103, 51);
                case 8: return Color.FromArgb(192, 41, 141);
                case 9: return Color.FromArgb(174, 199, 102);
                case 10: return Color.FromArgb(12, 138, 207);
                case 11: return Color.FromArgb(175, 129, 192);
                case 12: return Color.FromArgb(244, 177, 0);
                case 13: return Color.FromArgb(61, 0, 163);
            }
            return Color.Black;

        }
        /// <summary>
        /// Builds one menu item: a 25x25 bitmap filled with the palette color as its image, a tab
        /// plus the number as its text, and a name such as "colorID3". The number is boxed in Tag,
        /// and SetColorToEditBox turns it back into text.
        /// </summary>
        ToolStripMenuItem GetMenuItem(int colorID)
        {
            // create new bitmap with 25x25 as WIDTHxHEIGHT
            Bitmap bmp = new Bitmap(25, 25);
            // create graphics from bmp
            using (Graphics graph = Graphics.FromImage(bmp))
            {
                // create new SolidBrush with some color
                using (var brush = new SolidBrush(teklaColors[colorID]))
                    // use graph to fill rectangle at 0x0 with 25x25 size
                    graph.FillRectangle(brush, 0, 0, 25, 25);
            }
            // create new ToolStripMenuItem to add
            ToolStripMenuItem colorItem = new ToolStripMenuItem("\t" + colorID.ToString(), bmp)
            {
                Name = "colorID"+colorID.ToString(),
                Tag = colorID,
                AutoSize = false,
            };

            // All items share one handler, which reads the number from Tag rather than from the
            // displayed text.
            colorItem.Click += SetColorToEditBox;
            return colorItem;
        }

        /// <summary>
        /// Handles a click on any palette item and applies its number to the box that opened the
        /// menu.
        /// </summary>
        void SetColorToEditBox(Object sender, EventArgs e)
        {
            if (sender is ToolStripMenuItem item)
            {
                // Assigning Text raises the box's TextChanged first, so ChangeColorTB recolors the
                // swatch (or replaces 0 with 1) before the next line sets the attribute.
                tbActiveTextBox.Text = item.Tag.ToString();
                SetAttrValue(tbActiveTextBox, item.Tag.ToString());
            }
        }
        /// <summary>
        /// Pushes the value into the Tekla dialog's attribute for this box. With no form, or a form
        /// that isn't a FormBase, it does nothing, and only the box text changes.
        /// </summary>
        void SetAttrValue(TextBox tb, string value)
        {
            if (this.DialogComponent != null)
            {
                if (this.DialogComponent is Tekla.Structures.Dialog.FormBase)
                    ((Tekla.Structures.Dialog.FormBase)this.DialogComponent).SetAttributeValue(tb, value);
            }
        }
        /// <summary>
        /// Puts two labels inside the text box as children: a 20-pixel drop-down label that opens
        /// the menu, and a swatch label beside it. The names are built from the box name, and
        /// ChangeColorTB finds the swatch among the box's children by that suffix.
        /// </summary>
        void AttachColorToTextBox(TextBox textBox)
        {
            // Example for a 100-pixel box: left-aligned text puts the drop-down label at x=80 and
            // the swatch at 80 - 20 = 60, both on the right. Right-aligned text puts the drop-down
            // label at 0 and the swatch at 0 + 20 = 20, both on the left, away from the text.
            int shift = textBox.Width - 20;
            int direction = -1;

            if (textBox.TextAlign == HorizontalAlignment.Right)
            { shift = 0; direction = 1; }


            // Its Text is a character of the symbol font set here, so Font and Text must be
            // changed together.
            Label btn = new Label
            {
                Parent = textBox,
                Name = textBox.Name + "Pallete",
                TextAlign = ContentAlignment.MiddleCenter,
                Font = new Font("Wingdings 3", 8, FontStyle.Bold),
                Text = "G",
                BackColor = System.Drawing.SystemColors.ButtonFace,
                Size = new Size(20, textBox.Height-4),
                Location = new Point(shift, 0),
                Cursor = Cursors.Default
            };
            // OpenPallete casts the sender to Label and takes its Parent to learn which box to
            // serve.
            btn.MouseClick += OpenPallete;
            Label colorLabel = new Label
            {
                Parent = textBox,
                Name = textBox.Name + "Color",
                Text = string.Empty,
                BackColor = System.Drawing.SystemColors.Window,
                Size = new Size(20, textBox.Height - 4),
                Location = new Point(shift + btn.Width * direction, 0),
                Cursor = Cursors.Default,
                BorderStyle = BorderStyle.FixedSingle
            };
            

            // Stays hidden until ChangeColorTB parses a non-negative number from the box.
            colorLabel.Visible = false;

            // From now on every edit refreshes the swatch, whether the user types it or
            // SetColorToEditBox writes it.
            textBox.TextChanged += TextChangedDesignateColor;            
        }
        /// <summary>
        /// Forwards the text change of a registered box to ChangeColorTB.
        /// </summary>
        void TextChangedDesignateColor(object sender, EventArgs e)
        {
            if (sender is TextBox tb)
            {
                ChangeColorTB(tb);
            }
        }
        /// <summary>
        /// Reconciles the swatch with the box text. A box that has no child named with the "Color"
        /// suffix is left untouched, because AttachColorToTextBox never decorated it.
        /// </summary>
        void ChangeColorTB(TextBox tb)
        {
            Control[] colorLabels = tb.Controls.Find(tb.Name + "Color", true);

            if (colorLabels.Length != 0)
            {

                // Text that doesn't parse, such as "" or "abc", or ShowColor set to false, hides
                // the swatch.
                if (bIsShowColor && int.TryParse(tb.Text, out int colorVal))
                {
                    // In a box that disallows black, 0 becomes 1. Assigning Text raises
                    // TextChanged again, and that nested call parses 1 and shows its swatch, so
                    // this branch doesn't touch the label itself. Then the dialog attribute is set
                    // to 1 as well.
                    if ((!IsBlackTB(tb))&&(colorVal == 0))
                    {
                        colorVal = 1;
                        tb.Text = colorVal.ToString();
                        SetAttrValue(tb,colorVal.ToString());
                    }
                    else
                    {
                        // Negative numbers such as -3 hide the swatch. Zero reaches here only when
                        // black is allowed, and it shows black. 20 shows the wrapped color
                        // (255,229,0).
                        if (colorVal >= 0)
                        {
                            colorLabels[0].Visible = true;
                            colorLabels[0].BackColor = TeklaPalette.GetColorFromTeklaColorPallet(colorVal);
                        }
                        else colorLabels[0].Visible = false;
                    }
                }
                else
                { colorLabels[0].Visible = false; }
            }
        }

        /// <summary>
        /// Adds no items; it sizes the menu to the text box. Width is the box width but at least 85
        /// pixels, each item is one pixel narrower, and height is 4 plus the item heights. Example:
        /// a 60-pixel box gives width 85 and 84-pixel items, and fifteen 22-pixel items would give
        /// a height of 4 + 330 = 334.
        /// </summary>
        void AddMenuItems(TextBox tb)
        {
            int height = 4;
            int width = tb.Width;

            
            // Auto-sizing is turned off so that the fixed Size set at the end is kept.
            AutoSize = false;
            
            if (width < 85)
            {
                width = 85;
            }
            
            // Hidden items still count toward the height, so hiding black leaves its height in the
            // total.
            foreach (ToolStripItem item in this.Items)
            {
                item.Size = new Size(width-1, item.Height);
                height += item.Height;
            }

            this.Size=new Size(width, height);
        }

        /// <summary>This shows our *palette* below the text box that owns the clicked label.
        /// </summary>
        void OpenPallete(object sender, MouseEventArgs e)
        {
            // The hard cast holds because this handler is attached only to drop-down labels, whose
            // Parent is the text box they sit in.
            if (((Label)sender).Parent is TextBox tb)
            {
                AddMenuItems(tb);
                // Stored for SetColorToEditBox, since menu item clicks don't carry the box.
                tbActiveTextBox = tb;
                // One menu serves every box, so the black item is shown or hidden again on each
                // opening.
                if (this.Items[0] is ToolStripMenuItem blackItem)
                    blackItem.Visible =IsBlackTB(tb);
                // The point is in the box's coordinates: 2 pixels left of its left edge and 2
                // pixels above its bottom, so the menu drops just below the box.
                this.Show(tb, new Point(-2, tb.Size.Height-2));
            }
        }
        /// <summary>
        /// A box in no slot allows black. A box in several slots is decided by the last matching
        /// slot, because the loop doesn't stop at the first match.
        /// </summary>
        bool IsBlackTB(TextBox tb)
        {
            bool isBlack = true;
            for (int i=0;i<usedTextBoxes.Length;i++)
            {
                if (usedTextBoxes[i]==tb) isBlack = usedBlacks[i];
            }
            return isBlack;
        }
        /// <summary>
        /// Runs when the assigned form loads and decorates every registered box. The swatch is
        /// drawn at once for boxes that already hold text, because text set before the handler was
        /// added raised no TextChanged here. Blank boxes keep the hidden swatch until their first
        /// edit.
        /// </summary>
        void OnDialogLoad(object sender, EventArgs e)
        {
            for (int i = 0; i < usedTextBoxes.Length; i++)
            {
                if (usedTextBoxes[i] is TextBox tb)
                {
                    AttachColorToTextBox(tb);
                    if (!string.IsNullOrWhiteSpace(tb.Text))
                        ChangeColorTB(tb);
                }
            }
        }
    }
}
