using System;
using System.IO;
using System.Security.Cryptography;

namespace Converter.ExcelConvert
{
    /// <summary>
    /// Report template file (.mrpt).
    /// </summary>
    public class MTemplate
    {
        /// <summary>
        /// SHA-256 of the file's bytes as hex text: equal files give equal checksums.
        /// </summary>
        public static string GetChecksum(string fileName)
        {
            using (var stream = File.OpenRead(fileName))
            using (var sha = SHA256.Create())
            {
                return BitConverter.ToString(sha.ComputeHash(stream)).Replace("-", "");
            }
        }
    }
}
