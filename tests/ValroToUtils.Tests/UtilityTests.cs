/*
 * Exercises the shared utility library through its public calls: a keyed cache whose entries lapse
 * unless touched, a list-to-CSV extension, named stopwatch counters, and certificate lookups in
 * the personal stores. The certificate test adds one certificate to both the current-user and
 * local-machine stores and removes it again in a finally block.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using com.evvirio.prosigner.logger.common;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.X509;
using ValroTo.Utils;
using Xunit;
using Counter = ValroTo.Utils.Diagnostics.PerformanceCounter;

namespace ValroToUtils.Tests
{
    public class UtilityTests
    {
        public class Row
        {
            /// <summary>
            /// The CSV test expects this display name as the column header, not the property name.
            /// </summary>
            [DisplayName("File name")]
            public string Name { get; set; }
            public int Pages { get; set; }
        }

        [Fact]
        public void CachedObjectsExpire()
        {
            LoggerManager.Init("cache", System.IO.Path.GetTempPath(), LOG_LEVEL.WARN);
            var container = new CachedContainer();
            container.Add("config", new CachedObject("layout", 1));
            container.Add("kept", new CachedObject("chain", 0));
            Assert.True(container.Get("config", out CachedObject hit));
            Assert.Equal("layout", hit.GetObject());

            // Timing trace: the entry is touched at 0.6 s and still found at 1.2 s, then gone
            // after 1.1 s more without a touch. The entry created with 0 is still found at the
            // end.
            Thread.Sleep(600);
            hit.TouchValid();
            Thread.Sleep(600);
            Assert.True(container.Get("config", out hit));
            Thread.Sleep(1100);
            Assert.False(container.Get("config", out hit));
            // The expired entry is expected to be gone from the count, leaving size 1.
            Assert.Equal("Cache Container size: 1", container.PrintContainer());
            Assert.True(container.Get("kept", out hit));
            Assert.False(new CachedObject(null).isValid());
        }

        [Fact]
        public void ListsBecomeCsv()
        {
            // A comma and quotes make the field quoted, with each quote doubled. A line break
            // inside a value becomes two spaces, and a null name becomes an empty field.
            var csv = new List<Row> { new Row { Name = "a, \"b\"", Pages = 2 }, new Row { Name = "x\r\ny", Pages = 1 }, new Row { Pages = 3 } }.GetCSV();
            // Line endings are normalised to CRLF so the expectation holds whatever
            // Environment.NewLine is.
            Assert.Equal("File name,Pages\r\n\"a, \"\"b\"\"\",2\r\nx  y,1\r\n,3\r\n", csv.Replace(Environment.NewLine, "\r\n"));
        }

        [Fact]
        public void CountersMeasureTime()
        {
            Counter.TickStart("sign");
            Thread.Sleep(20);
            Counter.TickEnd("sign");
            // The 15 to 5000 ms range allows for sleep and timer imprecision around the 20 ms
            // pause.
            Assert.InRange(Counter.GetDeltaMS("sign"), 15, 5000);
            Assert.StartsWith("ThreadID: sign=>", Counter.GetSummary());
            Assert.Equal(-1, Counter.GetDeltaMS("never"));
            Counter.Clear();
            Assert.Equal("", Counter.GetDetails());
        }

        [Fact]
        public void CertificatesAreFoundInTheStores()
        {
            var generator = new X509V3CertificateGenerator();
            generator.SetSerialNumber(BigInteger.ValueOf(0xABCDEF));
            generator.SetIssuerDN(new X509Name("CN=Store Test"));
            generator.SetSubjectDN(new X509Name("CN=Store Test"));
            generator.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            generator.SetNotAfter(DateTime.UtcNow.AddDays(1));
            generator.SetPublicKey(CrlTests.CaKey.Public);
            // The certificate is self-signed with the CA key pair from CrlTests, is named Store
            // Test as both issuer and subject, and is valid from yesterday to tomorrow.
            var cert = new X509Certificate2(generator.Generate(new Asn1SignatureFactory("SHA256WithRSA", CrlTests.CaKey.Private)).GetEncoded());
            var stores = new[] { new X509Store(StoreName.My, StoreLocation.CurrentUser), new X509Store(StoreName.My, StoreLocation.LocalMachine) };
            foreach (var store in stores) { store.Open(OpenFlags.ReadWrite); store.Add(cert); }
            try
            {
                Assert.Contains("Store Test", CertificatesStore.GetCertificatesNames());
                Assert.Equal(cert.Thumbprint, CertificatesStore.GetCertificate("Store Test").Thumbprint);
                // 0xABCDEF has its top bit set, so its DER encoding gains a leading zero byte,
                // hence "00abcdef".
                Assert.Equal(cert.Thumbprint, CertificatesStore.GetCertificateBySerialNumber("00abcdef").Thumbprint);
                Assert.Null(CertificatesStore.GetCertificate("Nobody"));
            }
            finally
            {
                foreach (var store in stores) { store.Remove(cert); store.Close(); }
            }
        }
    }
}
