/*
 * Authenticated DBM session provider, disposable, with a readiness check callers test first.
 */
using System;
using LORSAVIA.MaxDb.Dbm;

internal interface IAuthenticatedSessionSource : IAuthenticatedDbmSessionProvider, IDbmSessionProvider, IDisposable
{
    bool IsReady();
}
