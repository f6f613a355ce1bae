/*
 * Saves credentials as an XML document whose root element is encrypted with a certificate, under a
 * fixed file name in the folder given to the constructor, and loads them back. Serialize exports
 * the plain settings, serializes them to XML in memory, encrypts the root element and writes the
 * file. Deserialize loads that file, decrypts it in place and deserializes it into a new
 * Credentials.
 */
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace LORSAVIA.MaxDb.Vss
{
    public class CredentialsSerializer
    {
        private readonly string credPath;

        public CredentialsSerializer(string path)
        {
            credPath = path;
        }

        public void Serialize(Credentials credentials, X509Certificate2 certificate)
        {
            var unsecureSettings = credentials.ExportedUnsecuredSettings();

            var xSerializer = new XmlSerializer(typeof (UnsecureCredentialsSettings));
            var xmlSerializerNamespaces = new XmlSerializerNamespaces();
            // Mapping the empty prefix to the empty namespace stops XmlSerializer from adding xsi
            // and xsd namespace declarations to the root element.
            xmlSerializerNamespaces.Add(string.Empty, string.Empty);
            using (var memoryStream = new MemoryStream()) {
                using (var xmlWriter = new XmlTextWriter(memoryStream, Encoding.UTF8)) {
                    xSerializer.Serialize(xmlWriter, unsecureSettings, xmlSerializerNamespaces);
                    // Rewinds the stream so that Load reads the XML just written from its start
                    // rather than from its end.
                    memoryStream.Seek(0, SeekOrigin.Begin);

                    var doc = new XmlDocument();
                    doc.Load(memoryStream);

                    var encryptedXml = new EncryptedXml(doc);

                    var elementToEncrypt = doc.DocumentElement;
                    var encryptedData = encryptedXml.Encrypt(elementToEncrypt, certificate);
                    // Passing false replaces the whole root element with the EncryptedData
                    // element, not just its content, so the saved file keeps no plain settings
                    // element.
                    EncryptedXml.ReplaceElement(elementToEncrypt, encryptedData, false);
                    // Save the document.
                    doc.Save(Path.Combine(credPath, "LiveViewSettings.Sec.xml"));

                }
            }
        }

        public Credentials Deserialize()
        {
            var deserializedCredentials = new Credentials();

            var pathCredentials = Path.Combine(credPath, "LiveViewSettings.Sec.xml");
            var doc = new XmlDocument();
            doc.Load(pathCredentials);

            var xmlDecryptor = new EncryptedXml(doc);
            // Replaces each EncryptedData element in place with its decrypted XML, restoring the
            // settings root that XmlSerializer expects.
            xmlDecryptor.DecryptDocument();
            var xSerializer = new XmlSerializer(typeof (UnsecureCredentialsSettings));
            var xmlSerializerNamespaces = new XmlSerializerNamespaces();
            xmlSerializerNamespaces.Add(string.Empty, string.Empty);

            using (var xmlReader = new XmlNodeReader(doc)) {
                var unsecureSettings = xSerializer.Deserialize(xmlReader) as UnsecureCredentialsSettings;
                // When the result is not UnsecureCredentialsSettings, an empty Credentials is
                // returned with Username and Password still null, instead of an exception being
                // thrown.
                if (unsecureSettings != null) {
                    deserializedCredentials.ImportUnsecureSettings(unsecureSettings);
                }
            }
            return deserializedCredentials;
        }
    }
}
