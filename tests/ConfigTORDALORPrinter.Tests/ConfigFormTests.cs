/*
 * Tests the configuration program by writing an INI, opening ConfigForm on an STA thread through
 * Ui, setting its controls by field name through reflection and calling its click handlers
 * directly. Each test then checks the message boxes that Ui collected and reads the INI back
 * through Configure. The constructor makes the shared fixture folder the home of certificates,
 * temp files and server data, but only once per fixture. It also points the form's static INI path
 * at a file beside the test assembly and deletes that file, so each test starts from an empty INI.
 * A few tests start the exe as its own mono process and click its window with xdotool. The tests
 * run one at a time because they share the INI, the environment and process-wide state.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Common;
using comevvirioprosignerapi.Tests;
using iTextSharp.text.pdf;
using Microsoft.Win32;
using Xunit;
using static Tests.Shared.Forms;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ConfigTORDALORPrinter.Tests
{
    // The settings program as its user drives it, through the forms' own handlers: ZENVIRENPrinter.ini beside the exe and
    // Common.dll (this folder), the user's certificates under $XDG_CONFIG_HOME, Outlook's mails and Explorer's log under
    // $TMPDIR (the stand-ins' folder is put first on PATH), the signing-server stand-in on a free port.
    public class ConfigFormTests : IClassFixture<ProSignerFixture>
    {
        static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
        static readonly string Ini = Path.Combine(Bin, "ZENVIRENPrinter.ini");
        /// <summary>
        /// Shared by every test of the class; it supplies the folder, the server URL, Exec and
        /// fresh PDFs.
        /// </summary>
        readonly ProSignerFixture _server;
        readonly string _dir;

        /// <summary>
        /// xUnit builds a new instance for each test while the fixture lives on. Comparing
        /// XDG_CONFIG_HOME with the fixture folder lets only the first instance run the setup, so
        /// PATH is prepended once and the certificate and API entry are added once.
        /// </summary>
        public ConfigFormTests(ProSignerFixture server)
        {
            _server = server;
            _dir = server.Dir;
            var stubs = Path.Combine(Bin, "../../../../../stubs/Explorer");
            if (Environment.GetEnvironmentVariable("XDG_CONFIG_HOME") != _dir)
            {
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _dir);
                Environment.SetEnvironmentVariable("TMPDIR", _dir);
                // The ':' separator follows the Unix PATH form. Putting the stubs folder first
                // makes its programs be found before any of the same name.
                Environment.SetEnvironmentVariable("PATH", Path.GetFullPath(stubs) + ":" + Environment.GetEnvironmentVariable("PATH"));
                // The serial 0x1A2B3C4D5E is what the card tests later expect to read as
                // "1A2B3C4D5E" from txtSN and the card list.
                server.Exec("openssl", "req -x509 -newkey rsa:2048 -nodes -subj /CN=Dana -days 2 -set_serial 0x1A2B3C4D5E -outform DER -keyout dana.key -out dana.cer");
                // The certificate goes into the user's My store, where the card dialog's first
                // certificate (cmbCert=#0) is expected to come from.
                server.Exec("certmgr", "-add -c My dana.cer");
                var json = Path.Combine(_dir, "prosigner.json");
                // This inserts an entry at the front of the apis array by plain text replacement.
                // If the file lacks the exact text "apis": [, the file is left unchanged.
                File.WriteAllText(json, File.ReadAllText(json).Replace("\"apis\": [", "\"apis\": [ { \"apiid\": \"alice\", \"apikey\": \"1234\", \"usecompression\": false },"));
            }
            // sIniPath is static, so every test sets it again before any form reads it.
            typeof(ConfigForm).GetField("sIniPath", Any).SetValue(null, Ini);
            File.Delete(Ini);
        }

        /// <summary>
        /// This turns "SignType=2;Visible=1" into a [Settings] header followed by one line per
        /// setting, so a value cannot contain ';'. It is meant to be called once per test, after
        /// the constructor has deleted the file.
        /// </summary>
        static Configure Config(string settings = "")
        {
            File.AppendAllText(Ini, "[Settings]\n" + settings.Replace(";", "\n") + "\n");
            return new Configure(Ini);
        }

        /// <summary>
        /// The handler is called with the form as sender, bypassing the control's own events. A
        /// misspelt name makes GetMethod return null, so Invoke throws.
        /// </summary>
        static void Do(object form, string handler)
        {
            form.GetType().GetMethod(handler, Any).Invoke(form, new object[] { form, EventArgs.Empty });
        }

        /// <summary>
        /// This reads the designer field of that name, not a control found by its Name property.
        /// </summary>
        static string Text(Form form, string control)
        {
            return Get<Control>(form, control).Text;
        }

        /// <summary>
        /// The pairs are split on the first '=' only. CheckBox and RadioButton are checked only by
        /// "1", NumericUpDown parses an int (anything else throws), "#4" selects index 4 of a
        /// ComboBox, and any other value is set as Text. For example, "cmbPrinters=Office" sets the
        /// combo's text.
        /// </summary>
        static void Type(Form form, string values)
        {
            foreach (var pair in values.Split(';').Select(p => p.Split(new[] { '=' }, 2)))
            {
                var control = Get<Control>(form, pair[0]);
                if (control is CheckBox check)
                    check.Checked = pair[1] == "1";
                else if (control is RadioButton radio)
                    radio.Checked = pair[1] == "1";
                else if (control is NumericUpDown number)
                    number.Value = int.Parse(pair[1]);
                else if (control is ComboBox combo && pair[1].StartsWith("#"))
                    combo.SelectedIndex = int.Parse(pair[1].Substring(1));
                else
                    control.Text = pair[1];
            }
        }

        // Shows a ConfigForm, runs the handlers on it, and closes it unless a handler did.
        static (ConfigForm form, System.Collections.Generic.List<string> boxes) Run(Action<ConfigForm> body, Action<Form> visit = null)
        {
            // The form is captured outside the lambda so the caller can check IsDisposed after the
            // UI thread ends.
            ConfigForm form = null;
            var boxes = Ui(() =>
            {
                form = new ConfigForm();
                // Show is not modal, so body runs at once. Handlers that open modal dialogs block
                // inside body while Ui's timer, on the same thread, hands those dialogs to visit.
                form.Show();
                body(form);
                // Close on a form that a handler already disposed would throw, hence the check.
                if (!form.IsDisposed)
                    form.Close();
            }, visit);
            return (form, boxes);
        }

        // The top-level window of this title (Mono's WM_NAME is not UTF-8: xdotool's getwindowname reads _NET_WM_NAME), within 20 s.
        string Window(string title)
        {
            // This makes up to 100 passes with a 0.2 s sleep between them, about 20 s. Each pass
            // compares every visible top-level window's name with the title and prints the first
            // match's id. A title containing a single quote would break the shell test.
            var window = _server.Exec("bash", "-c \"for i in $(seq 100); do for w in $(xdotool search --onlyvisible --maxdepth 1 --name .); do "
                + $"[ $(xdotool getwindowname $w) = '{title}' ] && echo $w && exit; done; sleep 0.2; done\"").output.Trim();
            // Empty output means no window with that title appeared in time.
            Assert.NotEmpty(window);
            return window;
        }

        [Fact]
        public void SecondStartWarnsInTheLanguageOfTheIni()
        {
            // Language=1 selects the program's non-English texts, including the Hebrew window
            // title waited for below.
            Config("Language=1");
            var psi = new ProcessStartInfo("mono", "\"" + Path.Combine(Bin, "ConfigTORDALORPrinter.exe") + "\"") { UseShellExecute = false };
            // The lock file is in the temp folder, which this process read once, before $TMPDIR was set.
            psi.EnvironmentVariables["TMPDIR"] = Path.GetTempPath();
            var first = Process.Start(psi);
            try
            {
                // Waiting for the window ensures the first instance holds its lock before Main
                // runs here.
                Window("הגדרות");
                // Main runs in this test process, so Ui catches its warning box.
                var main = typeof(ConfigForm).Assembly.GetType("ConfigTORDALORPrinter.Program").GetMethod("Main", Any);
                // The warning reads the INI beside the running assembly.
                Assert.Equal(new[] { "ZENVIRENPrinter: התוכנה כבר מופעלת במחשב" }, Ui(() => main.Invoke(null, null)));
                // Assigning the property is expected to write the INI, since the next Main call
                // warns in English.
                new Configure(Ini)._Language = 0;
                Assert.Equal(new[] { "ZENVIRENPrinter: An instance of the application is already running." }, Ui(() => main.Invoke(null, null)));
            }
            finally
            {
                // Killing the process in finally keeps a failed assertion from leaving the first
                // instance running.
                first.Kill();
            }
        }

        [Fact]
        public void EveryTabIsWrittenByOkAndShownAgainCancelWritesNothing()
        {
            // Advanced=1 gives the form its full set of tabs, as the menu test shows (three tabs
            // without it, six with it).
            Config("Advanced=1");
            var (form, boxes) = Run(f =>
            {
                // cmbSignType=#4 picks the entry that reads "ValroTo" on reopening, and txtBody
                // holds a real CR LF.
                Type(f, "chkMail=1;txtSubject=Signed;txtBody=Hello\r\nDana;rdoBodyText=1;txtAttach=/tmp/terms.txt;chkMsg=1;chkLog=1;chkSignature=1;chkModal=1;chkRelative=1;"
                    + "chkReplace=1;txtReplace=C:;txtWith=/home;txtHor=20;txtVert=10;chkPrint=1;rdoSelectedPrinter=1;cmbPrinters=Office;"
                    + $"chkSaveSigned=1;txtPathSigned={_dir}/archive;chkSaveFailed=1;txtPathFailed={_dir}/errors;chkSubfolder=1;chkRightClick=1;rdoBasicName=1;"
                    + "txtBaseName=Doc;txtStart=7;chkExt=1;txtExt=/bin/true;chkExtAfter=1;txtExtAfter=/bin/false;cmbSignType=#4;txtSLPrim=http://a;txtSLSec=http://b;"
                    + "txtSLPort=8443;txtSLID=alice;txtSLPass=1234;txtSLLeft=50;txtSLTop=60;txtSLWidth=150;txtSLHeight=40;chkSLLastPage=1;txtSLReason=OK;txtSLTimeout=9000");
                Do(f, "btnOK_Click");
            });
            // An empty box list means OK passed every check and closed the form.
            Assert.Empty(boxes);
            Assert.True(form.IsDisposed);
            var config = new Configure(Ini);
            // The line break comes back as the four characters \r\n, keeping the INI value on one
            // line.
            Assert.Equal("Hello\\r\\nDana", config._Body);
            // rdoBasicName is expected to store ChangeName 2, and txtExtAfter, not txtExt, fills
            // ExternalSoftPathAfter.
            Assert.Equal((1, 20, 10, "Office", 2, 7, "/bin/false"), (config._Print, config._OffsetHorizontal, config._OffsetVertical, config._PrinterName, config._ChangeName, config._StartIncrementNumber, config._ExternalSoftPathAfter));
            // The password is stored encrypted and must decrypt with the same key to the typed
            // "1234".
            Assert.Equal((4, "1234", 9000), (config._SignType, CryptUtility.Decrypt(config._SLPassword, "CRYPT_KEY_PLACEHOLDER"), config._SLTimeout));
            // Saving created the failed-documents folder.
            Assert.True(Directory.Exists(_dir + "/errors"));

            Run(f =>
            {
                // Each expected value is the text after the first '=', compared with the control
                // the second run loaded from the INI.
                foreach (var shown in new[] { "txtSubject=Signed", "txtBody=Hello\r\nDana", "txtWith=/home", "txtPathSigned=" + _dir + "/archive", "txtBaseName=Doc", "txtExt=/bin/true", "cmbSignType=ValroTo", "txtSLPort=8443", "txtSLPass=1234" })
                    Assert.Equal(shown.Split('=')[1], Text(f, shown.Split('=')[0]));
                Assert.True(Get<CheckBox>(f, "chkRightClick").Checked && Get<RadioButton>(f, "rdoBasicName").Checked && Get<CheckBox>(f, "chkSLLastPage").Checked);
                Type(f, "txtSubject=Changed");
                // Cancel closes the form without writing, so the changed subject must not reach
                // the INI.
                Do(f, "btnCancel_Click");
                Assert.True(f.IsDisposed);
            });
            Assert.Equal("Signed", new Configure(Ini)._Subject);
        }

        [Fact]
        public void OkStaysOpenWhenTheCommonSaveStops()
        {
            var (form, boxes) = Run(f =>
            {
                // An archive flag with an empty path stops the save, even though chkPrint was also
                // changed.
                Type(f, "chkSaveSigned=1;txtPathSigned=;chkPrint=1");
                Do(f, "btnOK_Click");
                Assert.False(f.IsDisposed);
            });
            // The box has an empty title, and OK leaves the form open.
            Assert.Equal(new[] { ": Missing Archive Folder Name" }, boxes);
            // Nothing was written, so Print still reads 0 despite the checked box.
            Assert.Equal(0, new Configure(Ini)._Print);
        }

        // English to Hebrew from the menu, as the user clicks it on the running program (xdotool): saved, restarted.
        [Fact]
        public void LanguageMenuRestartsInTheOtherLanguage()
        {
            Config();
            // A real process is needed here because the clicks are real mouse events.
            Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(Bin, "ConfigTORDALORPrinter.exe") + "\"") { UseShellExecute = false });
            var window = Window("Configure");
            try
            {
                // The two clicks at fixed window-relative points, one second apart, open the
                // language menu and choose the other language. They depend on the form's layout.
                _server.Exec("xdotool", $"sleep 1 mousemove --window {window} 50 12 click 1 sleep 1 mousemove --window {window} 70 61 click 1");
                // window now names the restarted program's window, so finally clicks Cancel there.
                window = Window("הגדרות");
            }
            finally
            {
                // Cancel (not mirrored: it sits on the form itself) closes the program.
                _server.Exec("xdotool", $"mousemove --window {window} 630 597 click 1");
                // This waits up to 50 × 200 ms = 10 s while xdotool can still read the window's
                // name (exit code 0).
                for (int i = 0; i < 50 && _server.Exec("xdotool", "getwindowname " + window).code == 0; i++)
                    Thread.Sleep(200);
            }
            Assert.Equal(1, new Configure(Ini)._Language);
            Run(f =>
            {
                Assert.Equal((RightToLeft.Yes, "שפה", "אנגלית"), (f.RightToLeft, Get<ToolStripMenuItem>(f, "mnuLanguage").Text, Get<ToolStripMenuItem>(f, "mnuEnglish").Text));
                // Under RightToLeft the control's Left is expected to be 704 − 50 − 80 = 574.
                Assert.Equal(704 - 50 - 80, Get<Control>(f, "txtSLLeft").Left);
            });
        }

        [Fact]
        public void AdvancedMenuAboutAndLicenceRequestByOutlook()
        {
            // The saved licence e-mail should prefill the licence dialog.
            Config("LicenseEmail=old@acme.example");
            string about = null;
            var (form, boxes) = Run(f =>
            {
                var tabs = Get<TabControl>(f, "tabConfig").TabPages;
                // Without Advanced only three tabs show, and the sign-type combo is hidden.
                Assert.Equal((3, false), (tabs.Count, Get<ComboBox>(f, "cmbSignType").Visible));
                // PerformClick raises the menu item's Click event, as a user's click would.
                Get<ToolStripMenuItem>(f, "mnuAdvanced").PerformClick();
                Assert.Equal(new[] { "General", "Archive", "Direct Sign", "Smart Sign", "Image Only", "ValroTo" }, tabs.Cast<TabPage>().Select(t => t.Text));
                Assert.True(Get<ComboBox>(f, "cmbSignType").Visible);
                Do(f, "mnuAbout_Click");
                // Both handlers show modal dialogs, which visit handles one after the other.
                Do(f, "licenseToolStripMenuItem_Click");
            }, dialog =>
            {
                if (dialog is frmAbout)
                    about = Text(dialog, "lblVersion");
                if (dialog is frmLicense)
                {
                    Assert.Equal("old@acme.example", Text(dialog, "txtEmail"));
                    Type(dialog, "txtName=Dana;txtCompany=Acme;txtEmail=dana@acme.example");
                    // Send is posted rather than called, so the tick can end and a later tick can
                    // read and close the box that Send shows.
                    dialog.BeginInvoke((Action)(() => Do(dialog, "btnSend_Click")));
                }
                // About is closed only after its version text has been read.
                if (dialog is frmAbout)
                    dialog.Close();
            });
            Assert.Equal("Version 1.0.0.0", about);
            Assert.Equal(new[] { "License: The license request was sent." }, boxes);
            // Exactly one .eml file must be in the mail folder under the fixture folder.
            var mail = File.ReadAllText(Directory.GetFiles(Path.Combine(_dir, "Outlook"), "*.eml").Single());
            Assert.Contains("To: licensing@vendor-b.example", mail);
            Assert.Contains("Computer: " + Environment.MachineName + ", User: " + Environment.UserName, mail);
            // The address typed into the dialog replaces the saved one.
            Assert.Equal("dana@acme.example", new Configure(Ini)._LicenseEmail);
        }

        [Fact]
        public void FolderMenusCreateAndOpenTheFolders()
        {
            // Subfolder=1 makes each opened folder end in the user name.
            Config($"SignedPath={_dir}/signed;Subfolder=1;FailedPath={_dir}/failed");
            var log = Path.Combine(_dir, "Explorer.log");
            // Deleting the log first makes only this test's lines count.
            File.Delete(log);
            Run(f =>
            {
                Do(f, "mnuArchive_Click");
                Do(f, "mnuError_Click");
            });
            // The folders are opened by other processes that write the log on their own time, so
            // this waits up to 5 s for two lines.
            for (int i = 0; i < 50 && (!File.Exists(log) || File.ReadAllLines(log).Length < 2); i++)
                Thread.Sleep(100);
            var user = Environment.UserName;
            // Sorting descending puts "signed" before "failed" whatever order the processes wrote
            // in.
            Assert.Equal(new[] { $"{_dir}/signed/{user}", $"{_dir}/failed/{user}" }, File.ReadAllLines(log).OrderByDescending(l => l));
        }

        [Fact]
        public void CardsAreAddedSelectedEditedAndDeleted()
        {
            // SignType=2 is the setting under which the card controls are used here.
            Config("SignType=2;Visible=1");
            string days = null, permanent = null, sn = null;
            var (form, boxes) = Run(f =>
            {
                // visit fills the New Card dialog with the first certificate, PIN 4321 and 30
                // days, then presses OK.
                Do(f, "btnNewCard_Click");
                (days, sn) = (Text(f, "lblSaveSign"), Text(f, "txtSN"));
                // The edit dialog must show the same values. Setting 0 days turns the PIN
                // permanent.
                Do(f, "btnEdit_Click");
                permanent = Text(f, "lblSaveSign");
                Do(f, "btnApply_Click");
                // Deleting clears the controls, but Apply already wrote the card, and closing the
                // form writes nothing more.
                Do(f, "btnDelCard_Click");
                Assert.Equal(("", ""), (Text(f, "cmbCertName"), Text(f, "txtPin")));
            }, dialog =>
            {
                if (dialog.Text == "New Card")
                    Type(dialog, "txtName=Dana card;cmbCert=#0;txtPIN=4321;numDays=30");
                if (dialog.Text == "Edit Card")
                {
                    Assert.Equal(("Dana card", "4321", "30"), (Text(dialog, "txtName"), Text(dialog, "txtPIN"), Text(dialog, "numDays")));
                    Type(dialog, "txtName=Work;numDays=0");
                }
                // Both dialogs are frmNewCard, told apart above by their titles.
                if (dialog is frmNewCard)
                    Do(dialog, "btnOK_Click");
            });
            Assert.Empty(boxes);
            Assert.Equal(("PIN saved for 30 days", "1A2B3C4D5E", "PIN permanently saved "), (days, sn, permanent));
            var config = new Configure(Ini);
            var card = config._CertList.Split(',');
            // The stored PIN decrypts to "0000004321": the permanent prefix "000000" followed by
            // 4321.
            Assert.Equal(("Work", "Dana", "1A2B3C4D5E", "0000004321"), (card[0], card[1], card[2], CryptUtility.Decrypt(card[3], "CRYPT_KEY_PLACEHOLDER")));
            Assert.Equal(("Work", "1A2B3C4D5E"), (config._SignName, config._SerialNumber));
        }

        // The stored PIN begins with its expiry (ddMMyy), or 000000 when it is kept for good; an expired one is cleared, not shown.
        [Theory]
        [InlineData(-1, "PIN not Saved", "")]
        [InlineData(5, "PIN saved for 5 days", "x")]
        [InlineData(0, "PIN permanently saved ", "x")]
        public void PinExpiryPrefixDecidesWhatIsKept(int days, string shown, string pin)
        {
            // 0 days gives "000000". Otherwise today's date plus days is used, so −1 gives
            // yesterday, which counts as expired.
            var prefix = days == 0 ? "000000" : DateTime.Now.AddDays(days).ToString("ddMMyy");
            var crypted = CryptUtility.Encrypt(prefix + "4321", "CRYPT_KEY_PLACEHOLDER");
            // PIN=x is a non-empty value, so its clearing can be seen afterwards.
            Config("SignType=2;SignName=Work;PIN=x;CertList=Work,Dana,1A2B3C4D5E," + crypted + ",0");
            // A PIN that has not expired is shown without its prefix.
            Run(f => Assert.Equal((shown, pin == "" ? "" : "4321"), (Text(f, "lblSaveSign"), Text(f, "txtPin"))));
            // Only the expired case rewrites PIN as empty.
            Assert.Equal(pin, new Configure(Ini)._PIN);
        }

        // An INI from before the card list: its certificate becomes the list's only card, its PIN encrypted once.
        [Fact]
        public void SingleCertificateMigratesIntoTheCardList()
        {
            // This is the older layout: one certificate with its serial and an encrypted PIN
            // carrying the permanent prefix.
            Config("SignType=2;Certificate=Dana;SerialNumber=77;SignName=Dana;PIN=" + CryptUtility.Encrypt("0000001234", "CRYPT_KEY_PLACEHOLDER"));
            Run(f =>
            {
                Assert.Equal(new object[] { "Dana" }, Get<ComboBox>(f, "cmbCertName").Items.Cast<object>());
                Do(f, "btnApply_Click");
            });
            var card = new Configure(Ini)._CertList.Split(',');
            // One decryption yields the plain prefix and PIN, so the migration did not encrypt the
            // value a second time.
            Assert.Equal(("Dana", "77", "0000001234"), (card[0], card[2], CryptUtility.Decrypt(card[3], "CRYPT_KEY_PLACEHOLDER")));
        }

        [Fact]
        public void SmartSignTypeSurvivesLoadAndSave()
        {
            // SLImagePath names a file that does not exist, yet the empty box list shows that no
            // warning follows.
            Config("Advanced=1;SignType=1;SSCard=Card1;SSServer=hsm;SSPort=1792;SLImagePath=/missing.png");
            var (form, boxes) = Run(f =>
            {
                // Sign type 1 enables the smart-sign tab and disables the direct-sign tab.
                Assert.Equal((1, "Card1", true, false), (Get<ComboBox>(f, "cmbSignType").SelectedIndex, Text(f, "txtCardName"), Get<TabPage>(f, "tabSmartSign").Enabled, Get<TabPage>(f, "tabDirectSign").Enabled));
                Do(f, "btnApply_Click");
                Do(f, "btnDelCard_Click");
            });
            Assert.Empty(boxes);
            Assert.Equal((1, 1792), (new Configure(Ini)._SignType, new Configure(Ini)._SSPort));
        }

        [Fact]
        public void TestSignOfSmartDirectAndImageOnly()
        {
            var pdf = _server.Pdf();
            File.WriteAllBytes(Path.Combine(_dir, "stamp.png"), Convert.FromBase64String(ProSignerFixture.Png));
            // Page=-1 is set with Visible=1 before the image-only test.
            Config("Advanced=1;SignType=1;Visible=1;Page=-1");
            var (form, boxes) = Run(f =>
            {
                Type(f, "txtTestSmartSign=" + pdf);
                Do(f, "btnTestSmartSign_Click");
                // Index #2 with chkPin but no PIN yet gives the second box, "Missing Pin Number".
                Type(f, "cmbSignType=#2;chkPin=1");
                Do(f, "btnTestDirectSign_Click");
                Type(f, "txtCertificate=Dana;txtPin=0000004321;txtSN=1A2B3C4D5E;txtTestDirectSign=" + pdf);
                // Apply saves the direct-sign certificate and serial before the second direct
                // test.
                Do(f, "btnApply_Click");
                Do(f, "btnTestDirectSign_Click");
                // Index #3 signs with the image only, on the last page.
                Type(f, $"cmbSignType=#3;txtIOLeft=100;txtIOTop=100;txtIOWidth=150;txtIOHeight=50;rdoIOLast=1;txtIOImgPath={_dir}/stamp.png;txtIOPath=" + pdf);
                Do(f, "btnIOSign_Click");
            });
            // There is one box per test click, in click order.
            Assert.Equal(new[] { ": An error occurred during the signing process.", ": Missing Pin Number",
                ": Result of sending document to NotaryNet : Sign Failed with error : The serial number is not valid.", ": The document signed successfully!" }, boxes);
            var reader = new PdfReader(pdf);
            // 692 = 842 − 100 − 50, so the 150 × 50 image sits 100 from the left and 100 from the
            // top. It must appear on page 2 only.
            Assert.Equal((false, true), (Encoding.ASCII.GetString(reader.GetPageContent(1)).Contains("150 0 0 50 100 692 cm"), Encoding.ASCII.GetString(reader.GetPageContent(2)).Contains("150 0 0 50 100 692 cm")));
        }

        // Straight through the server, then placed on the page (DocForm) when dynamic signing is on in the INI, which keeps
        // its saved placement.
        [Fact]
        public void ValroToTestSignDirectAndPlaced()
        {
            var pdf = _server.Pdf();
            // The INI gets the fixture server's port, so the test signs against that server.
            var port = new Uri(_server.Url).Port;
            File.WriteAllBytes(Path.Combine(_dir, "stamp.png"), Convert.FromBase64String(ProSignerFixture.Png));
            Config($"Advanced=1;SignType=4;DynamicSign=0;SLPrimaryURL=http://127.0.0.1;SLPort={port};SLImagePath={_dir}/stamp.png");
            var (form, boxes) = Run(f =>
            {
                Type(f, "txtSLTest=" + pdf);
                // The first sign runs before any credentials are set and gives "Missing UserID".
                Do(f, "btnSLSign_Click");
                Type(f, "txtSLID=alice;txtSLPass=1234;txtSLLeft=50;txtSLTop=60;txtSLWidth=150;txtSLHeight=40");
                Do(f, "btnApply_Click");
                Do(f, "btnSLSign_Click");
            });
            // The second run uses dynamic signing, which opens DocForm for placing the signature.
            new Configure(Ini)._DynamicSign = 1;
            var placedPdf = _server.Pdf();
            var placed = Run(f =>
            {
                Type(f, "txtSLTest=" + placedPdf);
                Do(f, "btnSLSign_Click");
            }, dialog =>
            {
                if (!(dialog is DocForm))
                    return;
                Assert.Equal("Page 1 / 2", dialog.Text);
                // A left-button move at (143, 214) is handed to the page handler, and Sign is then
                // posted so visit can return.
                dialog.GetType().GetMethod("pnlPage_MouseMove", Any).Invoke(dialog, new object[] { null, new MouseEventArgs(MouseButtons.Left, 1, 143, 214, 0) });
                dialog.BeginInvoke((Action)(() => Do(dialog, "btnSign_Click")));
            }).boxes;
            Assert.Equal(new[] { ": Missing UserID", "ValroTo Sign: The document signed successfully!" }, boxes);
            Assert.Equal(new[] { "ValroTo Sign: The document signed successfully!" }, placed);
            foreach (var (file, left, top) in new[] { (pdf, 50, 60), (placedPdf, 200, 300) })
            {
                var fields = new PdfReader(File.ReadAllBytes(file)).AcroFields;
                Assert.True(fields.VerifySignature("sig-0").Verify());
                // The positions are [page, llx, lly, urx, ury]. For left 50, top 60 this gives 2,
                // 50, 742, 200, 782 with a 150 × 40 box.
                Assert.Equal(new float[] { 2, left, 842 - top - 40, left + 150, 842 - top }, fields.GetFieldPositions("sig-0"));
            }
            var config = new Configure(Ini);
            // The placed signing leaves the saved placement at 50, 60.
            Assert.Equal((50, 60), (config._SLLeft, config._SLTop));
        }

        [Fact]
        public void ResetRightClickButtonPutsTheProgramInTheUsersStartup()
        {
            Config();
            // The handler is expected to write the quoted executable path under the user's Run
            // key.
            Run(f => Do(f, "btnReg_Click"));
            using (var run = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Run", true))
            {
                Assert.Equal("\"" + Application.ExecutablePath + "\"", run.GetValue("ConfigTORDALORPrinter"));
                // The value is removed so later runs start without it.
                run.DeleteValue("ConfigTORDALORPrinter");
            }
        }
    }
}
