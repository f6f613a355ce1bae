/*
 * Declares license lookup by database name or by file, validation of a License against a database
 * that returns a LicenseState, and async activation and verify-and-update calls that take an
 * instance name, with the latter also taking a log and a cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;
using Common.Logging;

namespace Garrodex.MaxDb.Vss
{
    public interface ILicenseService
    {
        string GetInstanceKey(string databaseName);
        License GetLicense(string databaseName);
        License GetLicenseFromFile(string fileName);
        LicenseState ValidateLicense(License license, string databaseName);
        Task<License> RequestLicenseActivation(string databaseName, string instanceName, bool evaluation);
        Task VerifyAndUpdateLicense(string databaseName, string instanceName, ILog log, CancellationToken cancellationToken);
    }
}
