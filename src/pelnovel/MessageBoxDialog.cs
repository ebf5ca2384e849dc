/*
 * A fixed-size licence dialog built in code without a designer. It holds a one-line message label,
 * a read-only multiline box, a checkbox and an OK button. Callers fill the label and the box
 * through properties, show the dialog, and read the checkbox state afterwards.
 */
using System.Drawing;
using System.Windows.Forms;

namespace pelnovel
{
    /// <summary>
    /// Warns that the licence expires soon, gives the text to send for a new serial number and lets the user
    /// turn this warning off.
    /// </summary>
    public class MessageBoxDialog : Form
    {
        private readonly Label messageLabel;
        private readonly TextBox emailTextBox;
        private readonly CheckBox doNotShowCheckBox;

        public MessageBoxDialog()
        {
            this.Text = "pelnovel - Licence";
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.ClientSize = new Size(420, 210);

            this.messageLabel = new Label { Name = "messageLabel", Location = new Point(10, 10), Size = new Size(400, 20) };
            // ReadOnly still lets the user select and copy the text.
            this.emailTextBox = new TextBox { Name = "emailTextBox", Location = new Point(10, 35), Size = new Size(400, 100), Multiline = true, ReadOnly = true };
            this.doNotShowCheckBox = new CheckBox { Name = "doNotShowCheckBox", Text = "Do not show this warning again", Location = new Point(10, 145), AutoSize = true };
            // With DialogResult set, clicking OK closes the dialog when it is shown modally.
            // AcceptButton below also lets Enter press it.
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(335, 175) };
            this.Controls.AddRange(new Control[] { this.messageLabel, this.emailTextBox, this.doNotShowCheckBox, ok });
            this.AcceptButton = ok;
        }

        public string MessageText
        {
            get { return this.messageLabel.Text; }
            set { this.messageLabel.Text = value; }
        }

        public string EmailText
        {
            get { return this.emailTextBox.Text; }
            set { this.emailTextBox.Text = value; }
        }

        /// <summary>
        /// This class only stores TypeOfWarning and never reads it.
        /// </summary>
        public string TypeOfWarning { get; set; }

        /// <summary>
        /// True when the do-not-show box is ticked. Read it after the dialog closes.
        /// </summary>
        public bool CheckShow
        {
            get { return this.doNotShowCheckBox.Checked; }
        }
    }
}
