using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.ServiceProcess;
using Common.Logging;
using LORSAVIA.Maxdb.Vss.Standalone;
using SimpleInjector;

namespace LORSAVIA.MaxDb.Vss.Writer
{
    internal class WriterService : ServiceBase
    {
        private readonly string _instanceName;
        private InstanceVssWriter _writer;
        private string _dataPath;
        private System.Threading.Timer _certificateWatch;

        public WriterService(string instanceName)
        {
            _instanceName = instanceName;
        }

        protected override void OnStart(string[] args)
        {
            var fileSystemService = new FileSystemService();
            _dataPath = fileSystemService.GetDataPath(_instanceName);
            // the configuration tool deletes service.crt when it connects and waits for a new one
            _certificateWatch = new System.Threading.Timer(_ => PublishCertificate(), null, 0, 500);

            var container = new Container();
            container.RegisterSingleton<ILogManager, LogManager>();
            container.RegisterInstance<IFileSystemService>(fileSystemService);
            container.RegisterSingleton<ILicenseService, LicenseService>();
            container.RegisterInstance<IWriterConfigurationService>(new WriterConfigurationService(fileSystemService, _instanceName));
            new StandaloneWriterPlugin().Bootstrap(container);

            _writer = new InstanceVssWriter(container);
            _writer.Initialize(_instanceName);
            _writer.Subscribe("MaxDB VSS Instance Writer " + _instanceName);
        }

        /// <summary>0x80: the recovery that the configuration tool prepared in restore.config.</summary>
        protected override void OnCustomCommand(int command)
        {
            if (command != 0x80) return;
            var data = RestoreConfigurationData.FromJson(File.ReadAllText(Path.Combine(_dataPath, "restore.config")));
            _writer.OnUnmanagedRestore(data.DataVolumeMetadataPath);
        }

        protected override void OnStop()
        {
            _certificateWatch.Dispose();
        }

        /// <summary>
        /// Publishes service.crt, to which the configuration tool encrypts the writer credentials;
        /// its private key stays in the current user's My store, where decryption finds it. A
        /// published certificate whose key is still there is kept.
        /// </summary>
        private void PublishCertificate()
        {
            var certificatePath = Path.Combine(_dataPath, "service.crt");
            lock (this)
            using (var store = new X509Store(StoreName.My, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadWrite);
                if (File.Exists(certificatePath))
                {
                    var published = X509CertificateLoader.LoadCertificateFromFile(certificatePath);
                    if (store.Certificates.Find(X509FindType.FindByThumbprint, published.Thumbprint, false).Cast<X509Certificate2>().Any(c => c.HasPrivateKey))
                        return;
                }
                using (var rsa = RSA.Create(2048))
                {
                    var request = new CertificateRequest("CN=" + ServiceName, rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                    var certificate = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(10));
                    store.Add(X509CertificateLoader.LoadPkcs12(certificate.Export(X509ContentType.Pfx), null, X509KeyStorageFlags.PersistKeySet));
                    File.WriteAllBytes(certificatePath, certificate.Export(X509ContentType.Cert));
                }
            }
        }
    }
}
