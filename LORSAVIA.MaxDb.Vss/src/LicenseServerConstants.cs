using System;

namespace LORSAVIA.MaxDb.Vss
{
    /// <summary>
    /// The servers whose Date header gives the time a license expiry is checked against. The setting
    /// LICENSE_TIME_SERVER points both at a server; without it they point at this machine, and when
    /// no server answers the local time is used.
    /// </summary>
    public static class LicenseServerConstants
    {
        private static readonly Uri Configured = new Uri(Environment.GetEnvironmentVariable("LICENSE_TIME_SERVER") ?? "http://localhost/");

        public static Uri UKTimeServerUtc => Configured;

        public static Uri LicenseServerUtc => Configured;
    }
}
