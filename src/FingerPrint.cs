using System;
using System.Security.Cryptography;
using System.Text;

namespace WpfHairStudio
{
    /// <summary>
    /// This PC's fingerprint for a licence scheme, sent with a serial-key request.
    /// </summary>
    public static class FingerPrint
    {
        /// <summary>
        /// Element 0 is a SHA-256 hex digest of values that identify this PC together with the
        /// scheme: the same PC and scheme always give the same value.
        /// </summary>
        public static string[] Value(string scheme)
        {
            string identity = Environment.MachineName + "|" + Environment.ProcessorCount + "|" +
                              Environment.OSVersion.VersionString + "|" + Environment.SystemDirectory + "|" +
                              Environment.Is64BitOperatingSystem + "|" + scheme;
            using (SHA256 sha = SHA256.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(identity));
                return new string[] { BitConverter.ToString(hash).Replace("-", "") };
            }
        }
    }
}
