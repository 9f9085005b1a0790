// Stand-in for SignLib.Certificates, the certificate loader of the commercial SignLib library (it can't be had):
// a .p12/.pfx from bytes or a file with its password, a certificate of the user's store found by serial number,
// or one the user selects from the store (Mono's store: certmgr, X509Store CurrentUser My).
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;

namespace SignLib.Certificates
{
    public enum DigitalCertificateSearchCriteria
    {
        SerialNumber = X509FindType.FindBySerialNumber
    }

    public static class DigitalCertificate
    {
        /// <summary>
        /// The PIN of the smart card that holds the signing key.
        /// </summary>
        public static string SmartCardPin { get; set; }

        public static X509Certificate2 LoadCertificate(byte[] pfx, string password)
        {
            return new X509Certificate2(pfx, password, X509KeyStorageFlags.Exportable);
        }

        public static X509Certificate2 LoadCertificate(string pfxFile, string password)
        {
            return LoadCertificate(File.ReadAllBytes(pfxFile), password);
        }

        /// <summary>
        /// The first certificate of the user's store that matches, or null.
        /// </summary>
        public static X509Certificate2 LoadCertificate(bool onlyValid, DigitalCertificateSearchCriteria criteria, string value)
        {
            return LoadCertificate(onlyValid, criteria, value, false);
        }

        /// <summary>
        /// As above; with localMachine set, the machine's store is searched instead of the user's.
        /// </summary>
        public static X509Certificate2 LoadCertificate(bool onlyValid, DigitalCertificateSearchCriteria criteria, string value, bool localMachine)
        {
            X509Certificate2Collection found = StoreCertificates(localMachine ? StoreLocation.LocalMachine : StoreLocation.CurrentUser)
                .Find((X509FindType)criteria, value, onlyValid);
            return found.Count > 0 ? found[0] : null;
        }

        /// <summary>
        /// Lets the user select one of the certificates with a private key in the user's store (those whose
        /// issuer contains issuerFilter, every one when it is empty). Null when the user cancels.
        /// </summary>
        public static X509Certificate2 LoadCertificate(bool onlyValid, string issuerFilter, string title, string message)
        {
            List<X509Certificate2> certificates = new List<X509Certificate2>();
            foreach (X509Certificate2 certificate in StoreCertificates(StoreLocation.CurrentUser))
            {
                if (certificate.HasPrivateKey && certificate.Issuer.IndexOf(issuerFilter, StringComparison.OrdinalIgnoreCase) >= 0
                    && (!onlyValid || certificate.Verify()))
                    certificates.Add(certificate);
            }
            using (CertificateSelectionForm form = new CertificateSelectionForm(title, message, certificates))
            {
                return form.ShowDialog() == DialogResult.OK ? form.SelectedCertificate : null;
            }
        }

        private static X509Certificate2Collection StoreCertificates(StoreLocation location)
        {
            X509Store store = new X509Store(StoreName.My, location);
            store.Open(OpenFlags.ReadOnly);
            try
            {
                return new X509Certificate2Collection(store.Certificates);
            }
            finally
            {
                store.Close();
            }
        }
    }

    class CertificateSelectionForm : Form
    {
        private readonly ListBox list = new ListBox();
        private readonly List<X509Certificate2> certificates;

        public CertificateSelectionForm(string title, string message, List<X509Certificate2> certificates)
        {
            this.certificates = certificates;
            Text = title;
            Width = 520;
            Height = 320;
            StartPosition = FormStartPosition.CenterScreen;
            foreach (X509Certificate2 certificate in certificates)
                list.Items.Add(certificate.GetNameInfo(X509NameType.SimpleName, false) + "  (" + certificate.GetNameInfo(X509NameType.SimpleName, true)
                    + ", " + certificate.NotAfter.ToString("yyyy-MM-dd") + ", " + certificate.SerialNumber + ")");
            if (list.Items.Count > 0)
                list.SelectedIndex = 0;
            list.Dock = DockStyle.Fill;
            list.DoubleClick += (sender, e) => { if (list.SelectedIndex >= 0) DialogResult = DialogResult.OK; };

            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 36 };
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(ok);
            AcceptButton = ok;
            CancelButton = cancel;

            Controls.Add(list);
            Controls.Add(new Label { Text = message, Dock = DockStyle.Top, Height = 28 });
            Controls.Add(buttons);
        }

        public X509Certificate2 SelectedCertificate
        {
            get { return list.SelectedIndex >= 0 ? certificates[list.SelectedIndex] : null; }
        }
    }
}
