/*
 * Lists the databases on this machine by sending db_enum over a root admin connection and parsing
 * one tab-separated record per line; the list is cached in the instance after the first successful
 * call.
 */
using Sellalor.MaxDb.Dbm;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Sellalor.MaxDb.Vss
{
    internal class LocalDatabaseLocator : ILocalDatabaseLocator
    {
        private readonly IDbAdminClientFactory _clientFactory;
        private List<DatabaseInfo> _buffer;

        public LocalDatabaseLocator(IDbAdminClientFactory clientFactory)
        {
            _clientFactory = clientFactory;
        }

        public async Task<IEnumerable<DatabaseInfo>> GetLocalDatabasesAsync()
        {
            // The cache is set only after parsing finishes, so a failed call leaves it null and
            // the next call tries again.
            if (_buffer == null)
            {
                var tempList = new List<DatabaseInfo>();
                using (IDbAdminClient dbAdminClient = await _clientFactory.CreateDbRootConnectionAsync())
                {
                    string enumResult = await dbAdminClient.SendCommandAsync("db_enum");

                    var parts = enumResult.Split('\n');

                    //dbname<tab>dbroot<tab>version<tab>state<tab>server
                    //e.g., TC7SERVER<tab>/MaxDB/coupled/testDB\t7.8.2\tOFFLINE\t
                    foreach (string part in parts)
                    {
                        string[] subParts = part.Split('\t');
                        // Lines with fewer than three fields, such as a trailing empty line, are
                        // skipped, and extra fields are ignored.
                        if (subParts.Length >= 3)
                        {
                            tempList.Add(new DatabaseInfo { DbName = subParts[0], DbRoot = subParts[1], VersionString = subParts[2] });
                        }
                    }
                }

                // Struct equality compares all three fields, so only exact duplicate records are
                // removed.
                _buffer = new List<DatabaseInfo>(tempList.Distinct());
            }

            return _buffer;
        }
    }
}
