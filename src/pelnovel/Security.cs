/*
 * Decides whether the running program is licensed by reading a serial number from the current
 * user's registry key and validating it. If that fails and windows are allowed, it opens a serial
 * entry dialog on a separate thread. A serial decodes into semicolon-separated fields: program
 * names, then an expiry text or a fixed marker, then a check code tied to the volume serial of the
 * drive the application runs from. One shared instance from GetInstance carries the configuration
 * properties, and callers set SecretProgramNameString before ObtainPermission splits it. Results
 * come back as a bool plus localized text left in returnMessage; near expiry, warnings show on
 * background threads and can be switched off per period through registry flags.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Text;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Threading;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Win32;

namespace pelnovel
{
    /// <summary>
    /// Single-instance class: the constructor is private, so callers get the object through
    /// GetInstance.
    /// </summary>
    public class Security
    {
        /// <summary>
        /// Resolves the default licence file name and registry key path once, then builds the
        /// Settings object that every method of the instance shares through the static field.
        /// </summary>
        static Security()
        {
            defaultLicenceFileName = StringResolver.LookupString(94886);
            registryKeyPath = StringResolver.LookupString(94898);
            settings = new Settings(defaultLicenceFileName);
        }
        
        /// <summary>
        /// ValidateSerialNumber reads the current day only through GetToday, so the expiry
        /// comparison depends on this one call.
        /// </summary>
        private static class DateService
        {
            public static DateTime GetToday()
            {
                return DateTime.Today;
            }
        }
        
        /// <summary>
        /// Holds the localized text produced by the last validation. ObtainPermission clears it at
        /// the start, and the dialog path clears it again before checking a typed serial.
        /// </summary>
        public string returnMessage;
        
        private static string defaultLicenceFileName;
        
        private static Security instance;
        
        private static string registryKeyPath;
        
        private static Settings settings;
        
        private CSLocalization localization;
        
        private string licenceFileName;
        
        /// <summary>
        /// Filled from the registry, the licence file or the dialog, and written back by the
        /// registry and licence-file writers.
        /// </summary>
        private string serialNumber = string.Empty;
        
        private string note;
        
        private bool persistNote;
        
        private bool persistProgramName;
        
        private bool persistVersionNumber;
        
        /// <summary>
        /// Names taken from SecretProgramNameString that a serial's program fields are matched
        /// against. ObtainPermission appends to it, and only Reset replaces it with an empty list.
        /// </summary>
        private List<string> allowedPrograms;
        
        private string publicProgramName;
        
        private string publicVersionNumber;
        
        private string secretProgramNameString;
        
        private string secretVersionNumberString;
        
        private SerialNumberDialog serialNumberDialog = null;
        
        /// <summary>
        /// Each text array is a pair that is always passed to localization.GetText as its first and
        /// second argument.
        /// </summary>
        private string[] textComputerId = new string[] {StringResolver.LookupString(85661),StringResolver.LookupString(85666)};
        
        private string[] textDay = new string[] {StringResolver.LookupString(85693),StringResolver.LookupString(85684)};
        
        private string[] textDays = new string[] {StringResolver.LookupString(85704),StringResolver.LookupString(85702)};
        
        private string[] textLicenceValidUntil = new string[] {StringResolver.LookupString(85721),StringResolver.LookupString(85257)};
        
        private string[] textInvalidSerial = new string[] {StringResolver.LookupString(85287),StringResolver.LookupString(85315)};
        
        private string[] textExpiryHeader = new string[] {StringResolver.LookupString(85333),StringResolver.LookupString(85415)};
        
        private string[] textExpiresIn = new string[] {StringResolver.LookupString(85497),StringResolver.LookupString(85013)};
        
        private string[] textLicenceExpired = new string[] {StringResolver.LookupString(85070),StringResolver.LookupString(85098)};
        
        private string[] textLicenceUnlimited = new string[] {StringResolver.LookupString(85107),StringResolver.LookupString(85157)};
        
        private string[] textProgramNotLicensed = new string[] {StringResolver.LookupString(85226),StringResolver.LookupString(94992)};
        
        private string[] textExpiryFooter = new string[] {StringResolver.LookupString(95044),StringResolver.LookupString(95112)};
        
        /// <summary>
        /// Reset runs before the localization object is created, so every field starts from its
        /// default.
        /// </summary>
        private Security()
        {
            this.Reset();
            this.localization = new CSLocalization("");
        }
        
        /// <summary>
        /// Also points the shared settings at the new name; an empty name makes GetLicenceFileName
        /// fall back to the default.
        /// </summary>
        public string LicenceFileName
        {
            set
            {
                this.licenceFileName = value;
                settings.FileName = value;
            }
        }
        
        public string Note
        {
            get
            {
                return this.note;
            }
            set
            {
                this.note = value;
            }
        }
        
        public bool PersistNote
        {
            set
            {
                this.persistNote = value;
            }
        }
        
        public bool PersistProgramName
        {
            set
            {
                this.persistProgramName = value;
            }
        }
        
        public bool PersistVersionNumber
        {
            set
            {
                this.persistVersionNumber = value;
            }
        }
        
        public string PublicProgramName
        {
            get
            {
                return this.publicProgramName;
            }
            set
            {
                this.publicProgramName = value;
            }
        }
        
        public string PublicVersionNumber
        {
            get
            {
                return this.publicVersionNumber;
            }
            set
            {
                this.publicVersionNumber = value;
            }
        }
        
        public string SecretProgramNameString
        {
            set
            {
                this.secretProgramNameString = value;
            }
        }
        
        public string SecretVersionNumberString
        {
            set
            {
                this.secretVersionNumberString = value;
            }
        }
        
        /// <summary>
        /// Creates the instance on the first call and returns the same object on every later call.
        /// </summary>
        public static Security GetInstance()
        {
            if (instance == null) instance = new Security();
			return instance;
        }
        
        /// <summary>
        /// Used by ShowSerialNumberDialog to raise an already open window instead of opening a
        /// second dialog.
        /// </summary>
        [DllImport("USER32.DLL", EntryPoint = "SetForegroundWindow")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);
        
        /// <summary>
        /// Of the values this call returns, only the volume serial number is used, by
        /// GetVolumeSerialNumber.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "GetVolumeInformation")]
        private static extern long GetVolumeInformation(string rootPathName, StringBuilder volumeNameBuffer, uint volumeNameSize, ref uint volumeSerialNumber, ref uint maximumComponentLength, ref uint fileSystemFlags, StringBuilder fileSystemNameBuffer, uint fileSystemNameSize);
        
        /// <summary>
        /// Returns true only when the registry serial validates. On failure with showWindows set,
        /// the dialog starts on its own thread and this method returns false at once without
        /// waiting for it; a serial accepted there is saved for the next call. Any exception ends
        /// in a silent false, and showWindows also decides whether success texts are written.
        /// </summary>
        public bool ObtainPermission(bool showWindows = true)
        {
            bool a = false;
            this.serialNumber = string.Empty;
            this.returnMessage = string.Empty;
            try
            {
                // For example "A;B" adds the two names "A" and "B"; an empty string adds one empty
                // name.
                string[] b = secretProgramNameString.Split(';');
                allowedPrograms.AddRange(b);

                if (ReadSerialFromRegistry())
                {
                    a = this.ValidateSerialNumber(this.serialNumber, showWindows);
                }
                if (a == false && showWindows == true)
                {
                    Thread dialogThread = new Thread(new ParameterizedThreadStart(ShowSerialNumberDialog));
                    dialogThread.Start(showWindows);
                    a = false;
                }
            }
            catch
            {
            }
            return a;
        }
        
        /// <summary>
        /// Restores every per-instance setting and starts a new allowedPrograms list; the static
        /// settings and the localization object are left as they are.
        /// </summary>
        public void Reset()
        {
            this.persistProgramName = false;
            this.persistVersionNumber = false;
            this.PersistNote = false;
            this.licenceFileName = String.Empty;
            this.secretProgramNameString = String.Empty;
            this.secretVersionNumberString = String.Empty;
            this.publicProgramName = String.Empty;
            this.publicVersionNumber = String.Empty;
            this.Note = string.Empty;
            this.returnMessage = String.Empty;
            this.allowedPrograms = new List<string>();
            this.serialNumber = String.Empty;
        }
        
        /// <summary>
        /// Needs at least three decoded fields: the last is the check code, the one before it is
        /// the expiry text or the no-expiry marker, and all earlier ones are program names. With
        /// fewer fields it falls through to the not-licensed text. Bad dates, missing date parts or
        /// a decoding error land in the catch and give the invalid-serial text.
        /// </summary>
        private bool ValidateSerialNumber(string serial, bool showMessages)
        {
            try
            {
                string[] c = this.DecodeSerialNumber(serial).Split(';');
                if (c.Length > 2)
                {
                    // The check code is tested first, so a serial made for another drive fails
                    // before its date or program names matter.
                    if (!this.CheckKey(StringResolver.LookupString(95162), StringResolver.LookupString(95158), c[c.Length - 1]))
                    {
                        this.returnMessage = this.localization.GetText(this.textInvalidSerial[0], this.textInvalidSerial[1]);
                        return false;
                    }

                    // Both dates stay at MaxValue when the serial has no expiry, and hasExpiryDate
                    // stays false.
                    DateTime today = DateTime.MaxValue;
                    DateTime expiryDate = DateTime.MaxValue;
                    bool hasExpiryDate = false;
                    if (c[c.Length - 2] != StringResolver.LookupString(95156))
                    {
                        today = Security.DateService.GetToday();
                        int[] dateParts = new int[3];
                        // The text splits on dots into day, month and year, in that order, as the
                        // DateTime constructor below shows; fewer than three parts throws and is
                        // caught as an invalid serial.
                        string[] dateTexts = c[c.Length - 2].Split('.');
                        for (int i = 0; i < 3; i++)
                        {
                            dateParts[i] = Convert.ToInt32(dateTexts[i]);
                        }
                        expiryDate = new DateTime(dateParts[2], dateParts[1], dateParts[0]);
                        // A licence is still valid on its expiry day itself; it fails only on
                        // later days.
                        if (today > expiryDate)
                        {
                            this.returnMessage = this.localization.GetText(this.textLicenceExpired[0], this.textLicenceExpired[1]) + StringResolver.LookupString(4355) + c[c.Length - 2];
                            return false;
                        }
                        hasExpiryDate = true;
                    }

                    // Scans only the program fields. The first field that matches an allowed name,
                    // or equals one fixed resolved value that is accepted whatever allowedPrograms
                    // holds, decides success.
                    for (int on = 0; on < c.Length - 2; on++)
                    {
                        bool found = false;
                        foreach (string program in this.allowedPrograms)
                        {
                            if (program.CompareTo(c[on]) == 0)
                            {
                                found = true;
                                break;
                            }
                        }
                        if (found || c[on] == StringResolver.LookupString(95169))
                        {
                            // With showMessages false, returnMessage is not set, so
                            // ObtainPermission's cleared empty text remains.
                            if (hasExpiryDate && showMessages)
                            {
                                this.returnMessage = this.localization.GetText(this.textLicenceValidUntil[0], this.textLicenceValidUntil[1]) + StringResolver.LookupString(4355) + c[c.Length - 2];
                                this.CheckExpiryWarning(today, expiryDate);
                            }
                            else if (showMessages)
                            {
                                this.returnMessage = this.localization.GetText(this.textLicenceUnlimited[0], this.textLicenceUnlimited[1]);
                            }
                            return true;
                        }
                    }
                }
            }
            catch (Exception)
            {
                this.returnMessage = this.localization.GetText(this.textInvalidSerial[0], this.textInvalidSerial[1]);
                return false;
            }
            this.returnMessage = this.localization.GetText(this.textProgramNotLicensed[0], this.textProgramNotLicensed[1]);
            return false;
        }
        
        /// <summary>
        /// Shifts each character back by the key character at the same position, where the key
        /// repeats, and wraps the result into the range 32 to 125. The raw value is ch - k + 62.
        /// For example ch 40 and k 100 give 2, which is below 32, so 94 is added to give 96. A
        /// value of 126 or more loses 94. Empty input returns an empty string.
        /// </summary>
        private string DecodeSerialNumber(string a)
        {
            string b = StringResolver.LookupString(95184);
            string c = "";
            for (int d = 0; d < a.Length; d++)
            {
                int value = (int)a[d] + 94 - (int)b[d % b.Length] - 32;
                if (value < 32)
                {
                    value = value + 126 - 32;
                }
                else if (!(value < 126))
                {
                    value = value - 126 + 32;
                }
                c = c + Convert.ToChar(value).ToString();
            }
            return c;
        }
        
        private bool LicenceFileExists()
        {
            return File.Exists(this.GetLicenceFilePath());
        }
        
        /// <summary>
        /// Joins the startup folder, a resolved separator text and the file name.
        /// </summary>
        private string GetLicenceFilePath()
        {
            return Application.StartupPath + StringResolver.LookupString(95206) + this.GetLicenceFileName();
        }
        
        private string GetLicenceFileName()
        {
            // An empty name is replaced by the default and stored, so later calls skip this
            // branch.
            if (licenceFileName.Length == 0)
            {
                this.licenceFileName = defaultLicenceFileName;
            }
            return licenceFileName;
        }
        
        /// <summary>
        /// Counts whole days from a to b, truncated, so 14.9 days gives 14. Only counts above 1 use
        /// the plural text; 1 or 0 get the singular text plus an extra resolved suffix.
        /// </summary>
        private string BuildExpiryMessage(DateTime a, DateTime b)
        {
            TimeSpan e = b - a;
            int d = (int)e.TotalDays;
            string x = this.localization.GetText(textExpiresIn[0], textExpiresIn[1]) + StringResolver.LookupString(4355) + d.ToString() + StringResolver.LookupString(4355) + (d > 1 ? this.localization.GetText(textDays[0], textDays[1]) : this.localization.GetText(textDay[0], textDay[1]) + StringResolver.LookupString(4427));
            return x;
        }
        
        /// <summary>
        /// Turns the drive letter into a root path with a resolved suffix. The serial starts at 0
        /// and is set back to 0 if the call throws, so callers get 0 in that case.
        /// </summary>
        private uint GetVolumeSerialNumber(string a)
        {
            uint b = 0;
            uint c = 0;
            uint e = 0;
            StringBuilder d = new StringBuilder(256);
            StringBuilder m = new StringBuilder(256);
            a = a + StringResolver.LookupString(95204);
            try
            {
                GetVolumeInformation(a, d, (uint)d.Capacity, ref b, ref c, ref e, m, (uint)m.Capacity);
            }
            catch
            {
                b = 0;
            }
            return b;
        }
        
        /// <summary>
        /// Rebuilds the expected check code for this drive and compares it with c, ignoring case.
        /// The computer id is the volume serial minus 1964, and checkValue is its last four decimal
        /// digits times 7. For example serial 1234567 gives id 1232603, digits 2603 and checkValue
        /// 18221. sum adds the character codes of upper-cased a plus the first character of b. The
        /// code is (id - checkValue - 3*sum) and (2603*4 + 5*sum), formatted and joined by resolved
        /// texts. An id under four digits or an empty b throws and yields false.
        /// </summary>
        private bool CheckKey(string a, string b, string c)
        {
            DirectoryInfo d = new DirectoryInfo(Application.StartupPath);
            bool e = false;
            string root = d.Root.ToString();
            string drive = root[0].ToString();
            try
            {
                uint volumeSerial = this.GetVolumeSerialNumber(drive);
                uint computerId = volumeSerial - 1964u;
                int checkValue = Int32.Parse(computerId.ToString().Substring(computerId.ToString().Length - 4, 4)) * 7;
                a = a.ToUpper();
                string text = a + b.Substring(0, 1);
                int sum = 0;
                for (int i = 0; i < text.Length; i++) sum += text[i];
                string expected = (computerId - checkValue - 3 * sum).ToString(StringResolver.LookupString(95225));
                string second = (checkValue / 7 * 4 + 5 * sum).ToString(StringResolver.LookupString(95231));
                expected = expected + StringResolver.LookupString(84763) + second;
                expected = expected.ToUpper();
                string given = c.ToUpper();
                if (expected.CompareTo(given) == 0)
                {
                    e = true;
                }
            }
            catch
            {
                e = false;
            }
            return e;
        }
        
        /// <summary>
        /// Points the shared settings at the full path and reads the serial with an empty default.
        /// It returns false without touching serialNumber when the file is absent.
        /// </summary>
        private bool ReadLicenceFile()
        {
            string a = this.GetLicenceFilePath();
            settings.FileName = a;
            if (!System.IO.File.Exists(a))
            {
                return false;
            }
            settings.Open();
            this.serialNumber = settings.Read(StringResolver.LookupString(95228), "");
            return true;
        }
        
        /// <summary>
        /// A missing key gives a null RegistryKey whose GetValue throws, and a non-string value
        /// fails the cast; both are caught as false. A missing value gives null and also false,
        /// while an empty string counts as found.
        /// </summary>
        private bool ReadSerialFromRegistry()
        {
            bool a = false;
            try
            {
                Microsoft.Win32.RegistryKey b = Registry.CurrentUser.OpenSubKey(registryKeyPath);
                this.serialNumber = (string)b.GetValue(StringResolver.LookupString(94729));
                if ((this.serialNumber == null))
                    a = false;
                else
                    a = true;
            }
            catch (Exception)
            {
                a = false;
            }
            return a;
        }
        
        /// <summary>
        /// The serial is always written, the other entries only when their persist flag is set, and
        /// Save runs last. It returns true unless a call throws.
        /// </summary>
        private bool WriteLicenceFile()
        {
            settings.FileName = this.GetLicenceFilePath();
            settings.Open();
            if (this.persistProgramName)
            {
                settings.Write(StringResolver.LookupString(94722), this.publicProgramName);
            }
            if (this.persistVersionNumber)
            {
                settings.Write(StringResolver.LookupString(94750), this.publicVersionNumber);
            }
            settings.Write(StringResolver.LookupString(95228), this.serialNumber);
            if (this.persistNote)
            {
                settings.Write(StringResolver.LookupString(94742), this.note);
            }
            settings.Save();
            return true;
        }
        
        /// <summary>
        /// Stores the serial again alongside the flag. A bool passed to SetValue is kept as its
        /// text form, which is why CheckExpiryWarning casts flags to string before
        /// Convert.ToBoolean.
        /// </summary>
        private bool WriteRegistryFlag(bool a, string b)
        {
            bool c = false;
            try
            {
                Microsoft.Win32.RegistryKey d = Registry.CurrentUser.CreateSubKey(registryKeyPath);
                d.SetValue(StringResolver.LookupString(94729), this.serialNumber);
                d.SetValue(b, a);
                c = true;
            }
            catch (Exception)
            {
                c = false;
            }
            return c;
        }
        
        /// <summary>
        /// Writes the same value to four flag names, three of which are the expiry warning flags,
        /// so passing true switches every warning back on. Storing today's date as the last-shown
        /// day means a warning check later on the same day returns early.
        /// </summary>
        private bool WriteRegistrySettings(bool a)
        {
            bool b = false;
            try
            {
                Microsoft.Win32.RegistryKey c = Registry.CurrentUser.CreateSubKey(registryKeyPath);
                c.SetValue(StringResolver.LookupString(94729), this.serialNumber);
                c.SetValue(StringResolver.LookupString(94761), a);
                c.SetValue(StringResolver.LookupString(94777), a);
                c.SetValue(StringResolver.LookupString(94791), a);
                c.SetValue(StringResolver.LookupString(94826), a);
                c.SetValue(StringResolver.LookupString(94844), DateTime.Today.ToString(StringResolver.LookupString(94854)));
                b = true;
            }
            catch (Exception)
            {
                b = false;
            }
            return b;
        }
        
        /// <summary>
        /// Runs on the thread started by ObtainPermission, with a being the boxed showWindows
        /// value. If any process window title contains a resolved text, the last matching window is
        /// raised instead. Otherwise an existing dialog is brought forward, or a new modal dialog
        /// is opened after showing the earlier failure text. On OK, a serial that validates is kept
        /// and saved to the registry with all flags true. Errors are shown in a message box.
        /// </summary>
        private void ShowSerialNumberDialog(object a)
        {
            try
            {
                IntPtr b = System.IntPtr.Zero;
                Process[] c = Process.GetProcesses();
                for (int d = 0; d < c.Length; d++)
                {
                    Process e = c[d];
                    if ((e.MainWindowTitle.Contains(StringResolver.LookupString(94867))))
                    {
                        b = e.MainWindowHandle;
                    }
                }
                if (b != System.IntPtr.Zero)
                {
                    Security.SetForegroundWindow(b);
                }
                else if (this.serialNumberDialog != null)
                {
                    try
                    {
                        this.serialNumberDialog.BringToFront();
                    }
                    catch
                    {
                    }
                }
                else
                {
                    this.serialNumberDialog = new SerialNumberDialog();
                    if (this.returnMessage != string.Empty)
                    {
                        MessageBox.Show(this.returnMessage);
                    }
                    // ShowDialog blocks only this worker thread; the caller of ObtainPermission
                    // has already returned.
                    this.serialNumberDialog.ShowDialog();
                    if ((this.serialNumberDialog.DialogResult == DialogResult.OK))
                    {
                        this.returnMessage = string.Empty;
                        if ((this.ValidateSerialNumber(this.serialNumberDialog.SerialNumber, (bool)a)))
                        {
                            this.serialNumber = this.serialNumberDialog.SerialNumber;
                            this.WriteRegistrySettings(true);
                        }
                        if ((this.returnMessage != string.Empty))
                        {
                            MessageBox.Show(this.returnMessage);
                        }
                    }
                    // Clearing the field lets a later call open a fresh dialog instead of trying
                    // to bring back the closed one.
                    this.serialNumberDialog = null;
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception e2)
            {
                MessageBox.Show(e2.ToString());
            }
            Environment.ExitCode = 0;
        }
        
        /// <summary>
        /// Stores false under the given flag name so CheckExpiryWarning skips that period's warning
        /// from then on.
        /// </summary>
        private void DisableWarning(string a)
        {
            this.WriteRegistryFlag(false, a);
        }
        
        /// <summary>
        /// Packs today, the expiry date, the message text and the flag name in the order
        /// ShowWarning reads them, then returns without waiting for the window.
        /// </summary>
        private void ShowWarningAsync(DateTime a, DateTime b, string c, string d)
        {
            try
            {
                ArrayList e = new ArrayList();
                e.Add(a);
                e.Add(b);
                e.Add(c);
                e.Add(d);
                Thread m = new Thread(new ParameterizedThreadStart(this.ShowWarning));
                m.Start(e);
            }
            catch
            {
            }
        }
        
        /// <summary>
        /// Builds the days-left text from the first two arguments. When the user ticks CheckShow,
        /// the flag named in TypeOfWarning is set to false so that period's warning stays hidden.
        /// </summary>
        private void ShowWarning(object a)
        {
            ArrayList arguments = a as ArrayList;
            MessageBoxDialog b = new MessageBoxDialog();
            b.MessageText = this.BuildExpiryMessage((DateTime)arguments[0], (DateTime)arguments[1]);
            b.EmailText = arguments[2] as string;
            b.TypeOfWarning = arguments[3] as string;
            b.ShowDialog();
            if (b.CheckShow == false)
            {
                return;
            }
            this.DisableWarning(b.TypeOfWarning);
        }
        
        /// <summary>
        /// a is today and b the expiry date. Three windows apply: 14 to 30 days left, 7 to 14, and
        /// 7 or fewer. Exactly 14 days falls into the first window and exactly 7 into the second;
        /// for example 10 days left fails e &lt;= b and then matches the second. More than 30 days
        /// shows nothing.
        /// </summary>
        private void CheckExpiryWarning(DateTime a, DateTime b)
        {
            Microsoft.Win32.RegistryKey c = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(registryKeyPath);
            DateTime d = a.AddDays(30);
            DateTime e = a.AddDays(14);
            DateTime m = a.AddDays(7);
            DirectoryInfo o = new DirectoryInfo(Application.StartupPath);
            string x = o.Root.ToString();
            string drive = x[0].ToString();
            // Repeats the derivation from CheckKey so the message can show the user the computer
            // id together with checkValue.
            uint computerId = this.GetVolumeSerialNumber(drive) - 1964u;
            int checkValue = Int32.Parse(computerId.ToString().Substring(computerId.ToString().Length - 4, 4)) * 7;
            string message = this.localization.GetText(this.textExpiryHeader[0], this.textExpiryHeader[1]) + StringResolver.LookupString(4355) + System.Environment.NewLine + this.localization.GetText(this.textComputerId[0], this.textComputerId[1]) + StringResolver.LookupString(4355) + computerId.ToString() + StringResolver.LookupString(84763) + checkValue.ToString() + System.Environment.NewLine + this.localization.GetText(textExpiryFooter[0], textExpiryFooter[1]);
            string lastShown = string.Empty;
            try
            {
                lastShown = (string)c.GetValue(StringResolver.LookupString(94844));
            }
            catch
            {
                lastShown = string.Empty;
            }
            string today = System.DateTime.Today.ToString(StringResolver.LookupString(94854));
            // Limits the check to once per calendar day; the day is stored before any window is
            // tested, so it is recorded even when no warning shows.
            if (lastShown == today)
            {
                return;
            }
            try
            {
                c.SetValue(StringResolver.LookupString(94844), today);
            }
            catch
            {
            }
            if (d >= b && e <= b)
            {
                // A missing flag gives null, which Convert.ToBoolean turns into false, so the null
                // test is what makes an unset flag show the warning; a stored "False" hides it.
                if (Convert.ToBoolean((string)c.GetValue(StringResolver.LookupString(94826))) || c.GetValue(StringResolver.LookupString(94826)) == null)
                {
                    this.ShowWarningAsync(a, b, message, StringResolver.LookupString(94826));
                }
            }
            else if (e >= b && m <= b)
            {
                if (Convert.ToBoolean((string)c.GetValue(StringResolver.LookupString(94777))) || c.GetValue(StringResolver.LookupString(94777)) == null)
                {
                    this.ShowWarningAsync(a, b, message, StringResolver.LookupString(94777));
                }
            }
            else if (m >= b)
            {
                if (Convert.ToBoolean((string)c.GetValue(StringResolver.LookupString(94791))) || c.GetValue(StringResolver.LookupString(94791)) == null)
                {
                    this.ShowWarningAsync(a, b, message, StringResolver.LookupString(94791));
                }
            }
        }
    }
}
