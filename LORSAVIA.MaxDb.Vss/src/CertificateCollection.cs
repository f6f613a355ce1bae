using System;

namespace LORSAVIA.MaxDb.Vss
{
    /// <summary>
    /// The issuer certificates that license signatures chain to. The issuer's certificate is not part
    /// of this repository, so the collection is empty and no license file passes the signature check.
    /// </summary>
    internal static class CertificateCollection
    {
        public static byte[] GetSAPInc_SN_62DF1F261B()
        {
            return Array.Empty<byte>();
        }
    }
}
