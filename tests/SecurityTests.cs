/*
 * Runs the licence checker against the real current-user registry key. The constructor saves and
 * clears that key before each test, and Dispose puts it back, so tests can't see each other's
 * values or the user's own. Tests that open windows poll Application.OpenForms from the test
 * thread until the expected dialog is visible. They then act on it through Invoke, on the thread
 * that owns it. Private fields and methods of Security are reached by reflection with the Private
 * flags.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using pelnovel;
using Xunit;

namespace NortaRel.Tests
{
    /// <summary>
    /// The licence check with the user's registry (Mono keeps one). No serial is made here: only missing and wrong
    /// ones go through the check; the expiry warning behind it is called directly.
    /// </summary>
    public class SecurityTests : IDisposable
    {
        /// <summary>
        /// Registry key under HKEY_CURRENT_USER that setup, teardown and every registry assertion
        /// read or write.
        /// </summary>
        private const string KeyPath = @"Software\pelnovel";
        private const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;
        /// <summary>
        /// Name/value pairs of the key as it was before the test, or null when the key did not
        /// exist.
        /// </summary>
        private readonly object[][] saved;
        private readonly Security security = Security.GetInstance();

        public SecurityTests()
        {
            // ToArray runs the Select while the key is still open, so every value is read before
            // the key is disposed and deleted.
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(KeyPath))
                saved = key?.GetValueNames().Select(n => new[] { n, key.GetValue(n) }).ToArray();
            // Passing false means no exception when the key is absent.
            Registry.CurrentUser.DeleteSubKeyTree(KeyPath, false);
            // The checker is reset before each test so state from an earlier check cannot carry
            // over.
            security.Reset();
            security.SecretProgramNameString = "CS_Lifting_clamps_Net_m118";
        }

        public void Dispose()
        {
            // Values a test wrote are removed first, so only the saved ones remain afterwards.
            Registry.CurrentUser.DeleteSubKeyTree(KeyPath, false);
            // A key that did not exist before the test stays deleted.
            if (saved == null) return;
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(KeyPath))
                foreach (object[] value in saved) key.SetValue((string)value[0], value[1]);
        }

        /// <summary>
        /// Returns null when either the key or the named value is missing.
        /// </summary>
        private static object Registered(string name)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(KeyPath))
                return key?.GetValue(name);
        }

        private static T WaitFor<T>(Func<T, bool> match) where T : Form
        {
            // Up to 200 tries 50 ms apart, about ten seconds, before giving up with null so the
            // caller's Assert.NotNull fails.
            for (int i = 0; i < 200; i++, Thread.Sleep(50))
            {
                try
                {
                    // Only forms with a created handle that are visible count, so a dialog still
                    // being built is not acted on.
                    T form = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.IsHandleCreated && f.Visible && match(f));
                    if (form != null) return form;
                }
                catch (InvalidOperationException) { }
            }
            return null;
        }

        private static void CloseMessageBox()
        {
            // After a rejected serial, the first visible form that is neither the serial dialog
            // nor the warning dialog is taken as the message box to close.
            Form box = WaitFor<Form>(f => !(f is SerialNumberDialog) && !(f is MessageBoxDialog));
            Assert.NotNull(box);
            box.Invoke(new Action(box.Close));
        }

        [Theory]
        [InlineData(null, "")]
        [InlineData("wrong", "This program is not licensed by the serial number.")]
        [InlineData("sbpkt", "Invalid serial number.")]
        public void ObtainPermission_refuses_missing_and_wrong_serials_with_their_message(string serial, string message)
        {
            // With a null serial the key stays absent and the expected message is empty.
            if (serial != null)
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(KeyPath)) key.SetValue("SerialNumber", serial);

            // Passing false runs the check without any windows.
            Assert.False(security.ObtainPermission(false));
            Assert.Equal(message, security.returnMessage);
        }

        [Fact]
        public void ObtainPermission_with_windows_asks_for_a_serial_and_does_not_keep_a_wrong_one()
        {
            // With windows the call returns false at once, while the serial dialog stays open for
            // the test to fill in.
            Assert.False(security.ObtainPermission(true));

            SerialNumberDialog dialog = WaitFor<SerialNumberDialog>(d => true);
            Assert.NotNull(dialog);
            Assert.Equal("pelnovel - Serial number", dialog.Text);
            dialog.Invoke(new Action(() =>
            {
                // The serial is padded with spaces, and the result is the same message as the
                // unpadded case in the theory above.
                dialog.Controls["serialTextBox"].Text = " sbpkt ";
                ((Button)dialog.AcceptButton).PerformClick();
            }));
            CloseMessageBox();

            FieldInfo open = typeof(Security).GetField("serialNumberDialog", Private);
            // The dialog field is cleared once the dialog closes; poll up to five seconds for
            // that.
            for (int i = 0; i < 100 && open.GetValue(security) != null; i++) Thread.Sleep(50);
            Assert.Null(open.GetValue(security));
            Assert.Equal("Invalid serial number.", security.returnMessage);
            // A refused serial is not written to the registry.
            Assert.Null(Registered("SerialNumber"));
        }

        [Theory]
        [InlineData("pelnovel", ">>>>>>>>")]
        [InlineData(" ", "L")]
        [InlineData("ab", "/;")]
        public void DecodeSerialNumber_shifts_each_character_back_by_the_key_within_printable_characters(string serial, string decoded)
        {
            MethodInfo decode = typeof(Security).GetMethod("DecodeSerialNumber", Private);
            // Each case pins the exact decoded output for one input.
            Assert.Equal(decoded, decode.Invoke(security, new object[] { serial }));
        }

        [Theory]
        [InlineData(20, "ShowWarning30", "The licence expires in 20 days")]
        [InlineData(10, "ShowWarning14", "The licence expires in 10 days")]
        [InlineData(1, "ShowWarning7", "The licence expires in 1 day!")]
        public void CheckExpiryWarning_warns_once_a_day_and_the_user_can_turn_that_warning_off(int days, string flag, string message)
        {
            MethodInfo check = typeof(Security).GetMethod("CheckExpiryWarning", Private);
            DateTime today = DateTime.Today;
            // Today and the expiry date set the days left: 20 selects ShowWarning30, 10 selects
            // ShowWarning14, and 1 selects ShowWarning7 with "day!" in the text.
            check.Invoke(security, new object[] { today, today.AddDays(days) });

            MessageBoxDialog warning = WaitFor<MessageBoxDialog>(d => true);
            Assert.NotNull(warning);
            Assert.Equal(message, warning.MessageText);
            Assert.Equal(flag, warning.TypeOfWarning);
            Assert.Contains("Computer ID: ", warning.EmailText);
            Assert.StartsWith("Please send me a new serial number", warning.EmailText);
            // Ticking the box and accepting should store the flag as false and record today as
            // LastWarning.
            warning.Invoke(new Action(() =>
            {
                ((CheckBox)warning.Controls["doNotShowCheckBox"]).Checked = true;
                ((Button)warning.AcceptButton).PerformClick();
            }));
            for (int i = 0; i < 100 && Registered(flag) == null; i++) Thread.Sleep(50);
            Assert.False(Convert.ToBoolean(Registered(flag)));
            Assert.Equal(today.ToString("dd.MM.yyyy"), Registered("LastWarning"));

            // With the flag gone but LastWarning still today, a second check on the same day must
            // show no warning.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(KeyPath)) key.DeleteValue(flag);
            check.Invoke(security, new object[] { today, today.AddDays(days) });
            // A fixed wait, because the absence of a dialog cannot be polled for.
            Thread.Sleep(500);
            Assert.Null(WaitForNone());
        }

        /// <summary>
        /// Returns any open warning dialog without waiting or checking visibility; null means none
        /// is open.
        /// </summary>
        private static MessageBoxDialog WaitForNone() => Application.OpenForms.OfType<MessageBoxDialog>().FirstOrDefault();
    }
}
