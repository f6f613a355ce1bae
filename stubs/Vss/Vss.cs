// Stand-in for the Windows Volume Shadow Copy Service (VSS) as a writer sees it: the types that the
// writer core (015), its handlers (016) and the writer service call. VSS is a Windows host part and
// does not run here; VssHost.cs carries the events of a requestor to a subscribed writer.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace LORSAVIA.Vss
{
    public enum VssBackupType
    {
        FullBackup,
        IncrementalDatabase,
        Copy
    }

    public enum VssComponentType
    {
        Database
    }

    [Flags]
    public enum VssComponentFlags
    {
        None = 0,
        BackupRecovery = 1
    }

    public enum VssRestoreMethod
    {
        Auto
    }

    public enum VssWriterRestore
    {
        Never
    }

    [Flags]
    public enum VssFileSpecificationBackupType
    {
        Full = 1,
        Log = 2
    }

    /// <summary>A writer as VSS drives it: each event of a backup or restore is a call.</summary>
    public interface IVssWriter
    {
        /// <summary>True when the requestor selected components of this writer for the current backup or restore.</summary>
        bool AreComponentsSelected();

        VssBackupType GetBackupType();

        bool OnIdentify(IVssCreateWriterMetadata metadata);

        bool OnPrepareBackup(Guid sessionId, IVssWriterComponents writerComponents);

        bool OnPrepareSnapshot(Guid sessionId);

        bool OnFreeze(Guid sessionId);

        bool OnThaw(Guid sessionId);

        bool OnPostSnapshot(Guid sessionId, IVssWriterComponents writerComponents);

        bool OnBackupComplete(Guid sessionId, IVssWriterComponents writerComponents);

        void OnBackupShutdown(Guid sessionId);

        bool OnAbort(Guid sessionId);

        bool OnPreRestore(Guid sessionId, IVssWriterComponents writerComponents);

        bool OnPostRestore(Guid sessionId, IVssWriterComponents writerComponents);
    }

    public interface IVssCreateWriterMetadata
    {
        void SetRestoreMethod(VssRestoreMethod method, string service, VssWriterRestore userDataToRestore, bool rebootRequired);

        void AddComponent(VssComponentType componentType, string logicalPath, string componentName, string caption, bool excludeFromBackup, bool backupSucceededRequired, bool excludeFromRestore, bool restoreMetadataRequired, VssComponentFlags componentFlags);

        void AddDatabaseFiles(string writerLogicalPath, string componentName, string path, string filespec, VssFileSpecificationBackupType backupTypeMask);

        void AddDatabaseLogFiles(string writerLogicalPath, string componentName, string path, string filespec, VssFileSpecificationBackupType backupTypeMask);

        string GetAsXml();
    }

    public interface IVssWriterComponents
    {
        IList<VssComponent> Components { get; }
    }

    /// <summary>A component of the writer as the requestor selected it for a backup or restore.</summary>
    public class VssComponent
    {
        public string LogicalPath { get; set; }

        public string ComponentName { get; set; }

        public IList<string> BackupOptions { get; set; }

        public bool BackupSucceeded { get; set; }

        /// <summary>Private metadata the writer stores with the component at backup and reads at restore.</summary>
        public string BackupMetadata { get; set; }
    }

    public class VssWriterComponents : IVssWriterComponents
    {
        public IList<VssComponent> Components { get; set; } = new List<VssComponent>();
    }

    /// <summary>The writer metadata document filled at identify, kept as XML.</summary>
    public class VssWriterMetadata : IVssCreateWriterMetadata
    {
        public XElement Document { get; } = new XElement("WriterMetadata");

        public void SetRestoreMethod(VssRestoreMethod method, string service, VssWriterRestore userDataToRestore, bool rebootRequired)
        {
            Document.Add(new XElement("RestoreMethod", new XAttribute("method", method), new XAttribute("service", service ?? string.Empty),
                new XAttribute("userDataToRestore", userDataToRestore), new XAttribute("rebootRequired", rebootRequired)));
        }

        public void AddComponent(VssComponentType componentType, string logicalPath, string componentName, string caption, bool excludeFromBackup, bool backupSucceededRequired, bool excludeFromRestore, bool restoreMetadataRequired, VssComponentFlags componentFlags)
        {
            Document.Add(new XElement("Component", new XAttribute("type", componentType), new XAttribute("logicalPath", logicalPath ?? string.Empty),
                new XAttribute("name", componentName), new XAttribute("caption", caption ?? string.Empty), new XAttribute("flags", componentFlags)));
        }

        public void AddDatabaseFiles(string writerLogicalPath, string componentName, string path, string filespec, VssFileSpecificationBackupType backupTypeMask)
        {
            AddFiles("DatabaseFiles", writerLogicalPath, componentName, path, filespec, backupTypeMask);
        }

        public void AddDatabaseLogFiles(string writerLogicalPath, string componentName, string path, string filespec, VssFileSpecificationBackupType backupTypeMask)
        {
            AddFiles("DatabaseLogFiles", writerLogicalPath, componentName, path, filespec, backupTypeMask);
        }

        private void AddFiles(string kind, string logicalPath, string componentName, string path, string filespec, VssFileSpecificationBackupType backupTypeMask)
        {
            var component = Document.Elements("Component").FirstOrDefault(c => (string)c.Attribute("name") == componentName && (string)c.Attribute("logicalPath") == (logicalPath ?? string.Empty));
            if (component == null) throw new InvalidOperationException(string.Format("Component {0} is not added", componentName));
            component.Add(new XElement(kind, new XAttribute("path", path ?? string.Empty), new XAttribute("filespec", filespec), new XAttribute("backupType", backupTypeMask)));
        }

        public string GetAsXml()
        {
            return Document.ToString();
        }
    }
}
