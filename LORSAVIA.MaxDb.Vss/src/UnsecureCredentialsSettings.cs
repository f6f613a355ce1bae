namespace LORSAVIA.MaxDb.Vss
{
    using System;
    using System.Xml.Serialization;

    /// <summary>
    /// Represents unsecure credentials settings read from an XML configuration file on disk.
    /// </summary>
    [Serializable]
    [XmlRoot("credentials")]
    public class UnsecureCredentialsSettings
    {
        /// <summary>
        /// These are plain string properties filled from the "credentials" root element. The
        /// password is held as clear text in memory.
        /// </summary>
        public string Username { get; set; }
        public string Password { get; set; }
    }
}
