/*
 * Wraps another writer-metadata object and forwards each call to it unchanged. Every forwarded
 * call goes through AsyncRunner.Run rather than being invoked directly, while callers keep the
 * same synchronous method signatures.
 */
using Garrodex.Vss;

/// <summary>
/// The inner implementation is fixed at construction and stored as given, without a null check.
/// </summary>
internal sealed class VssCreateWriterMetadataProxy : IVssCreateWriterMetadata { private readonly IVssCreateWriterMetadata _createWriterMetadataImplementation; public VssCreateWriterMetadataProxy(IVssCreateWriterMetadata createWriterMetadataImplementation) { _createWriterMetadataImplementation = createWriterMetadataImplementation; }
/// <summary>
/// A null service value is passed through as it is, so the inner implementation decides how to
/// treat it.
/// </summary>
public void SetRestoreMethod(VssRestoreMethod method, string? service, VssWriterRestore userDataToRestore, bool rebootRequired) { AsyncRunner.Run(() => _createWriterMetadataImplementation.SetRestoreMethod(method,service,userDataToRestore,rebootRequired)); }
public void AddComponent(VssComponentType componentType, string? logicalPath, string componentName, string? caption, bool excludeFromBackup, bool backupSucceededRequired, bool excludeFromRestore, bool restoreMetadataRequired, VssComponentFlags componentFlags) { AsyncRunner.Run(() => _createWriterMetadataImplementation.AddComponent(componentType,logicalPath,componentName,caption,excludeFromBackup,backupSucceededRequired,excludeFromRestore,restoreMetadataRequired,componentFlags)); }
public void AddDatabaseFiles(string writerLogicalPath, string componentName, string path, string filespec, VssFileSpecificationBackupType backupTypeMask) { AsyncRunner.Run(() => _createWriterMetadataImplementation.AddDatabaseFiles(writerLogicalPath,componentName,path,filespec,backupTypeMask)); }
/// <summary>
/// This works the same way as AddDatabaseFiles; only the inner method it targets differs, and the
/// arguments keep their order.
/// </summary>
public void AddDatabaseLogFiles(string writerLogicalPath, string componentName, string path, string filespec, VssFileSpecificationBackupType backupTypeMask) { AsyncRunner.Run(() => _createWriterMetadataImplementation.AddDatabaseLogFiles(writerLogicalPath,componentName,path,filespec,backupTypeMask)); }
public void AddExcludeFiles(string path, string filespec, bool recursive) { AsyncRunner.Run(() => _createWriterMetadataImplementation.AddExcludeFiles(path,filespec,recursive)); }
/// <summary>
/// The argument order must match the inner signature exactly. groupLogicalPath, path and filespec
/// are all strings, so swapping two of them would still compile.
/// </summary>
public void AddFilesToFileGroup(string writerLogicalPath, string componentName, string groupLogicalPath, string path, string filespec, bool recursive, string? alternateLocation, VssFileSpecificationBackupType backupTypeMask) { AsyncRunner.Run(() => _createWriterMetadataImplementation.AddFilesToFileGroup(writerLogicalPath,componentName,groupLogicalPath,path,filespec,recursive,alternateLocation,backupTypeMask)); } }
