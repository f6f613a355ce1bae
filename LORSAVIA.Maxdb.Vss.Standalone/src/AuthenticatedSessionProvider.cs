/*
 * Builds a DBM session provider from the writer configuration when it is first needed, and
 * forwards every session request and both properties to it. Each public session member goes
 * through GetProvider. GetProvider first requires either an existing inner provider or configured
 * writer credentials. It then runs a one-time, process-wide Java bridge setup guarded by a static
 * flag, and finally creates the inner manager against localhost if there is none yet. Dispose
 * disposes and clears the inner provider, so a later call creates a new one, while the static
 * bridge flag stays set.
 */
#region

using System;
using System.Threading;
using System.Threading.Tasks;
using Common.Logging;
using JetBrains.Annotations;
using LORSAVIA.MaxDb.Dbm;
using LORSAVIA.MaxDb.Vss;
using LORSAVIA.Maxdb.Vss.Standalone;

#endregion

internal sealed class AuthenticatedSessionProvider : IAuthenticatedSessionSource, IAuthenticatedDbmSessionProvider,
    IDbmSessionProvider, IDisposable
{
    #region Static Fields

    /// <summary>
    /// The flag is static, so the bridge setup runs once per process across all instances; it is
    /// set only after Setup returns, so a setup that throws is tried again on the next call.
    /// </summary>
    private static bool _BridgeInitialized;

    #endregion

    #region Fields

    private readonly IWriterConfigurationService _ConfigurationService;

    private readonly ILog _Log;

    /// <summary>
    /// Null until GetProvider first creates it, and null again after Dispose.
    /// </summary>
    private IAuthenticatedDbmSessionProvider _SessionProvider;

    #endregion

    #region Constructors and Destructors

    public AuthenticatedSessionProvider([NotNull] ILogManager logManager,
        [NotNull] IWriterConfigurationService configurationService)
    {
        this._Log = logManager.GetLogger<AuthenticatedSessionProvider>();
        this._ConfigurationService = configurationService;
    }

    #endregion

    #region Public Properties

    public string Hostname => this.GetProvider().Hostname;

    public string DatabaseName => this.GetProvider().DatabaseName;

    #endregion

    #region Public Methods and Operators

    /// <summary>
    /// An existing inner provider counts as ready even if credentials were cleared later; otherwise
    /// readiness depends only on WriterCredentials being non-null.
    /// </summary>
    public bool IsReady()
    {
        if (this._SessionProvider != null)
        {
            return true;
        }

        return this._ConfigurationService.WriterCredentials != null;
    }

    public void Dispose()
    {
        this._SessionProvider?.Dispose();
        this._SessionProvider = null;
    }

    public IDbmSession GetSession()
    {
        return this.GetProvider().GetSession();
    }

    public Task<IDbmSession> GetSessionAsync()
    {
        return this.GetProvider().GetSessionAsync();
    }

    public Task<IDbmSession> GetSessionAsync(CancellationToken cancellationToken)
    {
        return this.GetProvider().GetSessionAsync(cancellationToken);
    }

    public IDbmSession CreateSession()
    {
        return this.GetProvider().CreateSession();
    }

    public Task<IDbmSession> CreateSessionAsync()
    {
        return this.GetProvider().CreateSessionAsync();
    }

    public Task<IDbmSession> CreateSessionAsync(CancellationToken cancellationToken)
    {
        return this.GetProvider().CreateSessionAsync(cancellationToken);
    }

    #endregion

    #region Methods

    private IAuthenticatedDbmSessionProvider GetProvider()
    {
        if (!this.IsReady())
        {
            throw new NotSupportedException("DBM credentials are not configured.");
        }

        if (!_BridgeInitialized)
        {
            this._Log.Debug(m => m("Setting up database client lookup for database {0}",
                this._ConfigurationService.DatabaseName));
            // The lookup defaults are assigned before the setup object is built and its
            // DbClientPath is read.
            DatabaseNameDbClientLibLookupExtensionElement.DefaultDatabaseName = this._ConfigurationService.DatabaseName;
            RegistryBasedDbClientLibLookupExtensionElement.Log = this._Log;

            var bridgeSetup = new JavaBridgeSetupByConfiguration(this._ConfigurationService.GetConfiguration());
            // A null client path stops before Setup and leaves the flag false, so the next call
            // repeats the whole lookup.
            if (bridgeSetup.DbClientPath == null)
            {
                this._Log.Fatal("Database client library could not be located.");
                throw new InvalidOperationException("Database client library could not be located.");
            }

            JavaDbmBridge.Setup(bridgeSetup);
            _BridgeInitialized = true;
        }

        // The host is fixed to localhost, and credentials are read only when the manager is
        // created, so later configuration changes take effect only after Dispose has cleared it.
        return this._SessionProvider ?? (this._SessionProvider = new AuthenticatedDbmSessionManager("localhost",
                   this._ConfigurationService.DatabaseName,
                   this._ConfigurationService.WriterCredentials.Username,
                   this._ConfigurationService.WriterCredentials.Password));
    }

    #endregion
}
