/*
 * Extends IVssWriter with setup by instance name and a restore hook keyed by session id.
 */
using System;
using Garrodex.Vss;

namespace Garrodex.MaxDb.Vss
{
    public interface IInstanceVssWriter: IVssWriter
    {
        void Initialize(string instanceName);

        void OnUnmanagedRestore(Guid sessionId, string metadataPath = null);
    }
}
