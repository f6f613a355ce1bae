/*
 * Maps the vssWriter section of the configuration onto typed properties and exposes them through
 * IWriterSettings. Each property reads and writes the section's own attribute of the same name,
 * and the log child element is read as a WriterLogSettings element.
 */
using System.Configuration;
using LORSAVIA.MaxDb.Configuration;

namespace LORSAVIA.MaxDb.Vss.Configuration
{
    /// <summary>
    /// The writer's settings: section vssWriter of the lorsavia.maxdb group, with its log settings
    /// in the child element log.
    /// </summary>
    public class VssWriterSection : ConfigurationSection, IWriterSettings
    {
        public static readonly MaxDbConfigurationSectionGetter<VssWriterSection> Get = new MaxDbConfigurationSectionGetter<VssWriterSection>(MaxDbConfigurationGroup.GroupName, "vssWriter");

        /// <summary>
        /// When the attribute is absent, the mode reads as Standalone.
        /// </summary>
        [ConfigurationProperty("mode", DefaultValue = VssWriterMode.Standalone)]
        public VssWriterMode Mode
        {
            get { return (VssWriterMode)base["mode"]; }
            set { base["mode"] = value; }
        }

        [ConfigurationProperty("mediaName")]
        public string MediaName
        {
            get { return (string)base["mediaName"]; }
            set { base["mediaName"] = value; }
        }

        [ConfigurationProperty("enableAutoRecovery")]
        public bool EnableAutoRecovery
        {
            get { return (bool)base["enableAutoRecovery"]; }
            set { base["enableAutoRecovery"] = value; }
        }

        /// <summary>
        /// When the attribute is absent, this reads as CopyBackupDataVolumeBehaviour.None.
        /// </summary>
        [ConfigurationProperty("copyBackupDataVolumeBehaviour", DefaultValue = CopyBackupDataVolumeBehaviour.None)]
        public CopyBackupDataVolumeBehaviour CopyBackupDataVolumeBehaviour
        {
            get { return (CopyBackupDataVolumeBehaviour)base["copyBackupDataVolumeBehaviour"]; }
            set { base["copyBackupDataVolumeBehaviour"] = value; }
        }

        [ConfigurationProperty("log")]
        public WriterLogSettings LogSettings => (WriterLogSettings)base["log"];

        /// <summary>
        /// The interface member returns the same log element, typed as ILogSettings.
        /// </summary>
        ILogSettings IWriterSettings.LogSettings => LogSettings;
    }
}
