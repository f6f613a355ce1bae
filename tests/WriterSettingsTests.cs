/*
 * Checks that writer settings survive a save and reload. Defaults come from writerdefaults.config
 * beside the VssWriterSection assembly, loaded as the machine configuration. Changes go to a
 * writer.config in a data folder, loaded as the executable configuration. The test changes values,
 * saves them, then reads them back through a new Configuration. Both the changed values and an
 * untouched default must survive.
 */
using System.Configuration;
using System.IO;
using LORSAVIA.MaxDb.Vss;
using LORSAVIA.MaxDb.Vss.Configuration;
using Xunit;

namespace Backend.Tests
{
    public class WriterSettingsTests
    {
        internal static System.Configuration.Configuration Open(string dataPath)
        {
            // Defaults are looked up beside the VssWriterSection assembly, not in the test's
            // working directory.
            var directory = Path.GetDirectoryName(typeof(VssWriterSection).Assembly.Location);
            return ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap
            {
                MachineConfigFilename = Path.Combine(directory, "writerdefaults.config"),
                ExeConfigFilename = Path.Combine(dataPath, "writer.config")
            }, ConfigurationUserLevel.None);
        }

        [Fact]
        public void ChangedSettingsAreSavedToWriterConfigAndReadBack()
        {
            // A new empty folder ensures no writer.config from an earlier run affects the first
            // read.
            var dataPath = Directory.CreateTempSubdirectory().FullName;
            var provider = new WriterSettingsProviderByConfiguration(Open(dataPath));
            // Before any save, the values are the defaults: media name "VSS" and
            // BackupBeforeSnapshot true.
            var settings = provider.GetSettings();
            Assert.Equal("VSS", settings.MediaName);
            Assert.True(settings.LogSettings.BackupBeforeSnapshot);

            settings.MediaName = "Veeam";
            settings.EnableAutoRecovery = true;
            settings.CopyBackupDataVolumeBehaviour = CopyBackupDataVolumeBehaviour.BackupMedium;
            settings.LogSettings.BackupOnBackupComplete = true;
            settings.LogSettings.TruncateOnBackupComplete = LogTruncateMode.Snapshot;
            provider.SaveSettings();

            // A new Configuration makes these values come from the saved file, not from the
            // objects edited above.
            var read = new WriterSettingsProviderByConfiguration(Open(dataPath)).GetSettings();
            Assert.Equal("Veeam", read.MediaName);
            Assert.True(read.EnableAutoRecovery);
            Assert.Equal(CopyBackupDataVolumeBehaviour.BackupMedium, read.CopyBackupDataVolumeBehaviour);
            // Never changed, so this checks that the default still merges in after the saved file
            // is reloaded.
            Assert.True(read.LogSettings.BackupBeforeSnapshot);
            Assert.True(read.LogSettings.BackupOnBackupComplete);
            Assert.Equal(LogTruncateMode.Snapshot, read.LogSettings.TruncateOnBackupComplete);
        }
    }
}
