using System.IO;
using System.Text;

namespace Converter
{
    public static class Utils
    {
        /// <summary>
        /// Reads the whole file as UTF-8 text.
        /// </summary>
        public static string ReadFile(string fileName)
        {
            return File.ReadAllText(fileName, Encoding.UTF8);
        }

        /// <summary>
        /// Writes the text as UTF-8, replacing the file when it exists.
        /// </summary>
        public static void WriteFile(string fileName, string text)
        {
            File.WriteAllText(fileName, text, Encoding.UTF8);
        }
    }
}
