/*
 * Reads a signed license XML file, checks its signature against an embedded certificate
 * collection, and decides whether the license fits this machine and database and has not expired.
 * GetLicense and GetLicenseFromFile both rely on GetLicenseData, which returns null on any failure
 * and otherwise turns the data element's children into key="value" lines for License.
 * ValidateLicense compares the license's instance key with a SHA-1 computed from a processor id, a
 * registry serial number, the machine name and the database name. It then checks expiry against a
 * date read from HTTP Date headers.
 */
using System;
using System.Linq;
using System.Management;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;

namespace LORSAVIA.MaxDb.Vss
{
    public class LicenseService : ILicenseService
    {
        private readonly IFileSystemService fileSystemService;

        public LicenseService(IFileSystemService fileSystemService)
        {
            this.fileSystemService = fileSystemService;
        }

        public string GetInstanceKey(string databaseName)
        {
            if (databaseName == null) {
                throw new ArgumentNullException(nameof(databaseName));
            }

            var cpuId = GetCpuId();
            var rootDiskId = GetRootDiskId();

            // With both ids found, the hashed text is cpu:X\nroot:Y\nhost:NAME\ndb:MAXDB\n. A
            // missing id drops its whole line, and the upper-cased database name makes the key
            // ignore case.
            var builder = new StringBuilder();
            if (!string.IsNullOrWhiteSpace(cpuId)) {
                builder.Append($"cpu:{cpuId}\n");
            }
            if (!string.IsNullOrWhiteSpace(rootDiskId)) {
                builder.Append($"root:{rootDiskId}\n");
            }
            builder.Append($"host:{Environment.MachineName}\n");
            builder.Append($"db:{databaseName.ToUpperInvariant()}\n");

            return GetSha1(builder.ToString());
        }

        public License GetLicense(string databaseName)
        {
            string dataPath = fileSystemService.GetDataPath(databaseName);
            if (!Directory.Exists(dataPath)) {
                return License.Empty;
            }

            string licensePath = Path.Combine(dataPath, "License.xml");
            if (!fileSystemService.FileExists(licensePath)) {
                return License.Empty;
            }

            string licenseData = GetLicenseData(licensePath);
            if (!string.IsNullOrWhiteSpace(licenseData)) {
                return new License(licenseData);
            }
            return License.Empty;
        }

        public License GetLicenseFromFile(string fileName)
        {
            string licenseData = GetLicenseData(fileName);
            if (!string.IsNullOrWhiteSpace(licenseData)) {
                return new License(licenseData);
            }
            return License.Empty;
        }

        private DateTime GetDateFromNetwork()
        {
            //Use UTC format for caching servers to not distinguish the time zone of the license server
            var netDate = GetDateFromNetworkInternal(LicenseServerConstants.UKTimeServerUtc);
            // The local time taken before the network calls is used only when neither server
            // returns a date; each attempt can wait up to 40 seconds.
            var currentDate = DateTime.Now;
            if (netDate != DateTime.MinValue) {
                return netDate;
            }
            //First server had problems - try another one
            netDate = GetDateFromNetworkInternal(LicenseServerConstants.LicenseServerUtc);
            if (netDate != DateTime.MinValue) {
                return netDate;
            }
            return currentDate;
        }

        public LicenseState ValidateLicense(License license, string databaseName)
        {
            if (license == null) {
                return LicenseState.Invalid;
            }

            // Reference comparison, so only the shared Empty instance matches. A license parsed
            // from text with no usable lines falls through and ends as Invalid, because it has
            // neither key.
            if (license == License.Empty) {
                return LicenseState.Invalid;
            }


            // A license with no instance key but with an activation key has not been bound to a
            // machine yet, so it needs activation rather than being rejected.
            if (!license.HasInstanceKey) {
                if (!license.HasActivationKey) {
                    return LicenseState.Invalid;
                }
                return LicenseState.ActivationRequired;
            }

            // Ordinal string comparison, so the key must have been computed on this machine for
            // this database name.
            if (GetInstanceKey(databaseName) != license.InstanceKey) {
                return LicenseState.Invalid;
            }

            if (!license.HasExpirationDate) {
                return LicenseState.Invalid;
            }

            var networkDate = GetDateFromNetwork();
            // If ExpirationDate is 12 hours before the network date, TotalDays is -0.5 and the
            // result is Expired; equal dates give 0 and count as Valid.
            if ((license.ExpirationDate - networkDate).TotalDays < 0) {
                return LicenseState.Expired;
            }
            return LicenseState.Valid;
        }

        private DateTime GetDateFromNetworkInternal(Uri serverUri)
        {
            const int timeout = 40*1000;
            try {
                var httpClient = new HttpClient();
                // A HEAD request is enough because only the response headers are read.
                var backgroundTask = httpClient.SendAsync(new HttpRequestMessage(HttpMethod.Head, serverUri));
                if (!backgroundTask.Wait(timeout)) {
                    throw new TimeoutException();
                }
                var response = backgroundTask.Result;
                if (response.Headers.Date != null) {
                    var utcDate = response.Headers.Date.Value;
                    // The Date header is UTC and is converted to local time, matching the
                    // DateTime.Now fallback.
                    return utcDate.LocalDateTime;
                }
            }
            catch (Exception) {
                //Actually do nothing
            }
            return DateTime.MinValue;
        }

        private string GetLicenseData(string licenseFile)
        {
            try {
                // Keeping whitespace leaves the document as it was signed; dropping it would
                // change the canonical form and make the signature check fail.
                var doc = new XmlDocument {PreserveWhitespace = true};
                doc.Load(licenseFile);
                if (!ValidateLicenseSignature(doc)) {
                    return null;
                }

                var documentXml = doc.SelectSingleNode("/license/data");
                if (documentXml == null) {
                    return null;
                }

                var sb = new StringBuilder();
                // Only element children count. For example, <Edition>Pro</Edition> becomes
                // Edition="Pro" followed by a newline.
                foreach (var el in documentXml.ChildNodes.Cast<object>().Select(value => value as XmlElement).Where(el => el != null)) {
                    sb.Append($"{el.Name}=\"{el.InnerText}\"");
                    sb.Append('\n');
                }
                return sb.ToString();
            }
            catch (Exception) { }
            // Any exception, including the CryptographicException that VerifyXmlSignature throws
            // for zero or several signatures, ends here as null.
            return null;
        }

        private static X509Certificate2Collection GetRootCertificates()
        {
            X509Certificate2Collection certs = new X509Certificate2Collection();
            certs.Import(CertificateCollection.GetSAPInc_SN_62DF1F261B());

            if ((certs.Count == 0) || (certs[0].IssuerName.Name == null)) {
                return new X509Certificate2Collection();
            }

            var certName = certs[0].IssuerName.Name;
            // Looks up, among the imported certificates, those issued by the same issuer as the
            // first one; the first match must carry the fixed thumbprint. Otherwise an empty
            // collection is returned, and no chain root can then match in
            // ValidateLicenseSignature.
            var rootCerts = certs.Find(X509FindType.FindByIssuerDistinguishedName, certName, false);

            var rootCert = rootCerts.Count > 0 ? rootCerts[0] : null;
            var rootCertThumbprint = "389773bca209ed9402f127a4fba2908ec6bdc687";
            if ((rootCert == null) || (rootCert.Thumbprint != rootCertThumbprint)) {
                return new X509Certificate2Collection();
            }
            return certs;
        }

        private static string GetCpuId()
        {
            string cpuId = string.Empty;
            try {
                var mbsList = new ManagementObjectSearcher("Select * From Win32_Processor");
                foreach (var mo in mbsList.Get()) {
                    cpuId = mo["ProcessorID"] as string;
                    // Only the first processor is read, and an id equal to this fixed value is
                    // treated as absent, dropping the cpu line from the instance key.
                    if (cpuId == "BFEBFBFF000006FB") {
                        cpuId = null;
                        break;
                    }
                    break;
                }
            }
            catch (Exception) { }
            return cpuId;
        }

        private static string GetRootDiskId()
        {
            string serialNumber = string.Empty;
            try {
                using (var subKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\EllatecMonitoring")) {
                    if (subKey != null) {
                        // A missing key or value, or a non-string value, yields null, and
                        // GetInstanceKey then leaves out the root line.
                        serialNumber = subKey.GetValue("SerialNumber") as string;
                    }
                }
            }
            catch (Exception) { }
            return serialNumber;
        }

        private static string GetSha1(string value)
        {
            using (var sha1 = new SHA1Managed()) {
                var data = sha1.ComputeHash(Encoding.UTF8.GetBytes(value));
                var result = new StringBuilder(data.Length*2);
                foreach (var c in data) {
                    // Each byte becomes two lowercase hex digits, so the 20 bytes of SHA-1 give 40
                    // characters.
                    result.Append(c.ToString("x2"));
                }
                return result.ToString();
            }
        }

        private static bool ValidateLicenseSignature(XmlDocument doc)
        {
            X509Certificate2 signingCert;
            if (!VerifyXmlSignature(doc, out signingCert)) {
                return false;
            }

            var rootCertificates = LicenseService.GetRootCertificates();
            var chain = new X509Chain();
            chain.ChainPolicy.ExtraStore.AddRange(rootCertificates);
            // Time-validity errors are ignored and revocation is not checked, so the chain result
            // does not depend on the current date or on revocation data.
            chain.ChainPolicy.VerificationFlags = X509VerificationFlags.IgnoreNotTimeValid | X509VerificationFlags.IgnoreCtlNotTimeValid;
            chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
            var isChainValid = chain.Build(signingCert);
            if (!isChainValid) {
                // The only failure tolerated is a single UntrustedRoot status, which arises when
                // the root comes from ExtraStore rather than the machine's trusted store; the
                // thumbprint match below then decides.
                if (chain.ChainStatus.Length != 1 || chain.ChainStatus.First().Status != X509ChainStatusFlags.UntrustedRoot) {
                    return false;
                }
            }
            // A chain of one element, such as a self-signed signing certificate, is rejected; the
            // last element must match an embedded certificate by thumbprint.
            if (chain.ChainElements.Count > 1) {
                var root = chain.ChainElements[chain.ChainElements.Count - 1].Certificate;
                if (rootCertificates.Cast<X509Certificate2>().Any(storeRoot => root.Thumbprint == storeRoot.Thumbprint)) {
                    return true;
                }
            }
            chain.Reset();
            return false;
        }

        private static bool VerifyXmlSignature(XmlDocument xDoc, out X509Certificate2 signingCert)
        {
            if (xDoc == null) {
                throw new ArgumentNullException("xDoc");
            }
            var xmlSignature = new SignedXml(xDoc);

            var nodeList = xDoc.GetElementsByTagName("Signature");
            if (nodeList.Count <= 0) {
                throw new CryptographicException("Verification failed: No Signature lorsavia found in the document.");
            }
            if (nodeList.Count >= 2) {
                throw new CryptographicException(
                    "Verification failed: More that one signature lorsavia found for the document.");
            }

            // Load the first Signature node.
            var xmlSignatureNode = xDoc.GetElementsByTagName("Signature")[0];
            xmlSignature.LoadXml((XmlElement) xmlSignatureNode);
            signingCert = null;
            // When several X509Data entries carry certificates the last one wins; when none does,
            // signingCert stays null and the method returns false.
            foreach (
                var x509Data in xmlSignature.KeyInfo.OfType<KeyInfoX509Data>().Where(d => d.Certificates.Count > 0)) {
                signingCert = (X509Certificate2) x509Data.Certificates[0];
            }
            // Checks only the signature value and references against the key; whether that
            // certificate is trusted is decided in ValidateLicenseSignature.
            return ((signingCert != null) && xmlSignature.CheckSignature(signingCert.PublicKey.Key));
        }
    }
}
