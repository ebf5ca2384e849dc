/*
 * A fixed-size form with one text box. When it is shown with ShowDialog, OK and Cancel close it
 * with their DialogResult, and Enter and Esc press them. SerialNumber gives the typed text without
 * surrounding spaces.
 */
using System.Drawing;
using System.Windows.Forms;

namespace pelnovel
{
    /// <summary>
    /// Asks the user for the serial number of the licence.
    /// </summary>
    public class SerialNumberDialog : Form
    {
        private readonly TextBox serialTextBox;

        public SerialNumberDialog()
        {
            // The title comes from StringResolver, which throws if the number has no entry.
            this.Text = StringResolver.LookupString(94867);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.ClientSize = new Size(360, 90);

            Label label = new Label { Text = "Serial number:", Location = new Point(10, 14), AutoSize = true };
            this.serialTextBox = new TextBox { Name = "serialTextBox", Location = new Point(100, 10), Width = 250 };
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(194, 52) };
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(275, 52) };
            this.Controls.AddRange(new Control[] { label, this.serialTextBox, ok, cancel });
            this.AcceptButton = ok;
            this.CancelButton = cancel;
        }

        public string SerialNumber
        {
            get { return this.serialTextBox.Text.Trim(); }
        }
    }
}
