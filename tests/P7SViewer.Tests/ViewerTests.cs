/*
 * Tests the viewer end to end through reflection. Main runs the application's entry point, and Ui,
 * from the shared Forms helpers, runs the given code, hands each opened form to a callback and
 * returns the message-box texts it collected. Get, Set and Rows read and write controls and
 * non-public members. The Pki fixture is shared by all tests of the class and supplies the
 * certificates, CRLs and signed files. Tests run one at a time because they change process-wide
 * state such as TZ and the redirected certificate store.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using SignLib.Cades;
using Xunit;
using static Tests.Shared.Forms;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace P7SViewer.Tests
{
    // Drives the viewer's forms on STA threads of their own (DISPLAY: Xvfb); every message box is read and closed.
    public class ViewerTests : IClassFixture<Pki>
    {
        readonly Pki _pki;

        public ViewerTests(Pki pki)
        {
            _pki = pki;
        }

        // Sets a field, or a property through its internal setter.
        static void Set(object target, string name, object value)
        {
            // Looks the name up as a field first, then as a property; a name that is neither makes
            // GetProperty return null, and the SetValue call then throws.
            var field = target.GetType().GetField(name, Any);
            if (field != null)
                field.SetValue(target, value);
            else
                target.GetType().GetProperty(name, Any).SetValue(target, value);
        }

        static void Click(Form form, string button)
        {
            Get<Button>(form, button).PerformClick();
        }

        static string[] Rows(Form form)
        {
            // Gives one string per list row, with its columns joined by " = ", e.g. "Emis de =
            // Test CA".
            return Get<ListView>(form, "listViewSignedFileProperties").Items.Cast<ListViewItem>()
                .Select(item => string.Join(" = ", item.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(sub => sub.Text))).ToArray();
        }

        static void Main(params string[] args)
        {
            // Reaches the non-public P7SViewer.Program.Main through the viewer assembly; args is
            // passed as a single array argument.
            typeof(FormP7SViewer).Assembly.GetType("P7SViewer.Program").GetMethod("Main", Any).Invoke(null, new object[] { args });
        }

        [Fact]
        public void StartsEmptyOrNotAtAllAndQuits()
        {
            var text = Path.Combine(_pki.Dir, "doc.txt");
            File.WriteAllText(text, "not signed");
            string title = null;
            // A file that is not signed must end the program with no form and no message box, so
            // the callback never sets title.
            var boxes = Ui(() => Main(text), form => title = form.Text);
            Assert.Empty(boxes);
            Assert.Null(title);

            // Without arguments the main form opens, and quitting it is what lets Ui return.
            boxes = Ui(() => Main(), form =>
            {
                title = form.Text;
                Click(form, "buttonQuit");
            });
            Assert.Empty(boxes);
            Assert.StartsWith("Trust Signer Viewer 1.0", title);
        }

        [Fact]
        public void OpeningASignedFileEndsAtTheLicenceCheck()
        {
            var now = DateTime.UtcNow;
            // The certificate is valid from yesterday to tomorrow, is issued by the test CA and
            // carries Key, as Sign requires.
            var signed = _pki.Sign("doc.txt.p7s", Encoding.UTF8.GetBytes("contract"), _pki.Issue("CN=Ion Popescu", 2, now.AddDays(-1), now.AddDays(1)));
            var boxes = Ui(() => Main(signed), form =>
            {
                Assert.Equal(signed, Get<Label>(form, "inputBox").Text);
                Assert.False(Get<Button>(form, "buttonOpenUnsignedFile").Enabled);
                Assert.False(Get<ComboBox>(form, "comboBoxSigners").Enabled);
                Click(form, "buttonQuit");
            });
            // Opening stops at the library's serial-number refusal, and the signer controls stay
            // disabled.
            Assert.Equal(new[] { "Eroare: Eroare la verificarea semnăturii: The serial number is not valid." }, boxes);
        }

        // What the viewer shows once SignLib has read a file: a timestamped signer with an expired, revoked certificate.
        [Fact]
        public void BehindTheLicenceCheckShowsSignerTimestampAndRevocation()
        {
            var now = DateTime.UtcNow;
            // The signer's members are filled through Set, since opening a real file stops at the
            // refusal checked in the test above.
            var signer = new SignatureInfo();
            // Expired a day ago and pointing at ca.crl, which the Revoke call below fills.
            Set(signer, "SignatureCertificate", _pki.Issue("CN=Ion Popescu, O=Test SRL", 3, now.AddDays(-2), now.AddDays(-1), "ca.crl"));
            Set(signer, "SignatureIsValid", true);
            Set(signer, "SignatureTime", now);
            Set(signer, "HashAlgorithm", new Oid("2.16.840.1.101.3.4.2.1"));
            var stamp = signer.Timestamping;
            Set(stamp, "IsTimeStamped", true);
            // A timestamp of the other season than today's in Bucharest shows that season's local time.
            var tz = Environment.GetEnvironmentVariable("TZ");
            Environment.SetEnvironmentVariable("TZ", "Europe/Bucharest");
            TimeZoneInfo.ClearCachedData();
            // Picks the season opposite to now: January during daylight saving time, otherwise
            // July.
            var month = TimeZoneInfo.Local.IsDaylightSavingTime(DateTime.Now) ? 1 : 7;
            // 09:00 UTC shows as 11:00 local in January (UTC+2) or as 12:00 in July (UTC+3).
            Set(stamp, "SignatureTime", new DateTime(2020, month, 15, 9, 0, 0, DateTimeKind.Utc));
            Set(stamp, "Certificate", _pki.Issue("CN=Test TSA", 4, now.AddDays(-1), now.AddDays(1)));
            Set(stamp, "HashAlgorithm", new Oid("2.16.840.1.101.3.4.2.1"));
            Set(stamp, "Policy", new Oid("1.2.3.4"));
            Set(stamp, "SerialNumber", "2A");
            Set(stamp.Accuracy, "Seconds", "1");
            Set(stamp.Accuracy, "Milliseconds", "500");
            // Created without running a constructor, then given the CadesVerify that holds the
            // document name and the signer list the form reads.
            var verify = (PKCS7Verify)FormatterServices.GetUninitializedObject(typeof(PKCS7Verify));
            var cades = FormatterServices.GetUninitializedObject(typeof(CadesVerify));
            Set(cades, "DocumentName", "contract.txt");
            Set(verify, "cv", cades);
            Set(verify, "signatureInfos", new List<SignatureInfo> { signer });
            // Serial 3 is the signer's, so the certificate check finds it revoked.
            _pki.Revoke("ca.crl", 3);

            string[] rows = null, stampRows = null;
            var boxes = Ui(() =>
            {
                var form = new FormP7SViewer();
                form.Show();
                // Replaces the form's pv after Show, so the form displays this verification state.
                Set(form, "pv", verify);
                Get<Label>(form, "inputBox").Text = _pki.Sign("doc.p7m", new byte[] { 1 }, signer.SignatureCertificate);
                // Enables the buttons the way a successful open would.
                form.GetType().GetMethod("ButtonsEnableButtons", Any).Invoke(form, new object[] { true });
                var signers = Get<ComboBox>(form, "comboBoxSigners");
                signers.Items.Add("Ion Popescu");
                // Selecting the signer fills the properties list that Rows reads.
                signers.SelectedIndex = 0;
                rows = Rows(form);
                // The timestamp window opens and is read by the callback below; each of the next
                // three clicks ends in a message box, boxes[0] to boxes[2].
                Click(form, "buttonTimeStampInformation");
                Click(form, "buttonCheckCert");
                Click(form, "buttonOpenUnsignedFile");
                Click(form, "buttonShowCertificate");
                // A file that then fails verification leaves no timestamp button of the signer before.
                form.GetType().GetMethod("ShowSignedFile", Any).Invoke(form, new object[] { Get<Label>(form, "inputBox").Text });
                Assert.False(Get<Button>(form, "buttonTimeStampInformation").Enabled);
                form.Close();
            }, form =>
            {
                // The main form is ignored; any other form reaching this callback is the timestamp
                // window.
                if (form is FormP7SViewer)
                    return;
                stampRows = Rows(form);
                form.Close();
            });

            // Puts back the caller's TZ, which the other tests run under.
            Environment.SetEnvironmentVariable("TZ", tz);
            TimeZoneInfo.ClearCachedData();
            // The expected text is the Bucharest wall-clock hour, written in the current culture's
            // format.
            var local = new DateTime(2020, month, 15, month == 1 ? 11 : 12, 0, 0).ToString();
            Assert.Equal("Momentul semnarii (TSA) = " + local, rows[3]);
            Assert.Equal("Data emiterii mărcii = " + local, stampRows[1]);
            // Algorithm names are the platform's wording: only their rows' labels are fixed.
            Assert.StartsWith("Algoritm semnare = ", rows[5]);
            Assert.Equal(new[] { "Emis de = Test CA", "Nume semnatar = Ion Popescu", "Nume companie = Test SRL",
                "Server marcare temporala = Test TSA", "Nume document = contract.txt", "Status certificat digital = Certificatul este expirat",
                "Integritate semnatura electronica = Semnatura este nemodificata" }, rows.Where((row, i) => i != 3 && i != 5));
            Assert.Equal(new[] { "Server TSA = Test TSA", "Acuratețe = 1 sec. 500 millis. ", "Politica TSA = 1.2.3.4", "Seria marcii = 2A",
                "Nonce = Câmpul Nonce nu este disponibil" }, stampRows.Where((row, i) => i != 1 && i != 3));
            // Four boxes in click order: revocation, original document, certificate display and
            // the failed re-open.
            Assert.Equal(4, boxes.Count);
            Assert.Equal("Eroare: Certificatul este revocat. Nu este recomandată utilizarea acestuia pentru semnarea documentelor.", boxes[0]);
            Assert.Equal("Eroare: Eroare la deschiderea documentului original: Eroare obtinere document original din semnatura.", boxes[1]);
            Assert.StartsWith("Eroare: ", boxes[2]);
            Assert.Equal("Eroare: Eroare la verificarea semnăturii: The serial number is not valid.", boxes[3]);
        }

        [Fact]
        public void CrlCheckFindsTheIssuerAndItsCrl()
        {
            var now = DateTime.UtcNow;
            _pki.Revoke("other.crl", 5);
            // other.crl lists serial 5 and not 6, so the check returns false for this certificate.
            Assert.False(FormP7SViewer.VerifyDigitalCertificate(_pki.Issue("CN=Valid", 6, now.AddDays(-1), now.AddDays(1), "other.crl")));

            // A CRL issued as CN=Self and signed with Key, listing serial 7.
            _pki.Revoke("self.crl", 7, "CN=Self", _pki.Key);
            // Self-issued certificate 7 is on that list, so the check returns true.
            Assert.True(FormP7SViewer.VerifyDigitalCertificate(_pki.Issue("CN=Self", 7, now.AddDays(-1), now.AddDays(1), "self.crl", "CN=Self", _pki.Key)));

            // Returns the message of the plain Exception the check must throw; Assert.Throws
            // demands that exact type.
            Func<X509Certificate2, string> refusal = certificate => Assert.Throws<Exception>(() => FormP7SViewer.VerifyDigitalCertificate(certificate)).Message;
            // Has no distribution point extension.
            Assert.Equal("CRL-ul nu poate fi gasit.", refusal(_pki.Issue("CN=No CRL", 8, now.AddDays(-1), now.AddDays(1))));
            // The issuer is in no store, so the CRL cannot be matched to it.
            Assert.Equal("Eroare la procesarea fisierului CRL: Emitentul certificatului nu poate fi gasit.",
                refusal(_pki.Issue("CN=Orphan", 9, now.AddDays(-1), now.AddDays(1), "other.crl", "CN=Unknown CA")));
            // self.crl was issued by CN=Self, not by the Test CA that issued this certificate.
            Assert.Equal("Eroare la procesarea fisierului CRL: CRL-ul nu apartine emitentului certificatului.",
                refusal(_pki.Issue("CN=Foreign", 10, now.AddDays(-1), now.AddDays(1), "self.crl")));
        }

        [Fact]
        public void ValidityPeriodIsCheckedForLocalTime()
        {
            var now = DateTime.UtcNow;
            var check = new CertificateValidation();
            // Valid from yesterday to tomorrow, checked against the local clock.
            Assert.Equal(DigitalCertificateStatus.TimeValid, check.VerifyDigitalCertificate(_pki.Issue("CN=Now", 11, now.AddDays(-1), now.AddDays(1)), VerificationType.LocalTime));
            Assert.Equal(DigitalCertificateStatus.NotTimeValid, check.VerifyDigitalCertificate(_pki.Issue("CN=Past", 12, now.AddDays(-2), now.AddDays(-1)), VerificationType.LocalTime));
            // A certificate that is not yet valid gets the same status as an expired one.
            Assert.Equal(DigitalCertificateStatus.NotTimeValid, check.VerifyDigitalCertificate(_pki.Issue("CN=Future", 13, now.AddDays(1), now.AddDays(2)), VerificationType.LocalTime));
            // A null certificate ends in a CryptographicException instead of a status.
            Assert.Throws<CryptographicException>(() => check.VerifyDigitalCertificate(null, VerificationType.LocalTime));
        }
    }
}
