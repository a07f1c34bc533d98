using System;
using System.IO;

namespace MonitoringInput.Tests
{
    /// <summary>
    /// A fresh folder under the temp path, deleted with everything in it on Dispose.
    /// </summary>
    public sealed class TempFolder : IDisposable
    {
        public string Path { get; private set; }

        public TempFolder()
        {
            Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "MonitoringInputTests" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path);
        }

        /// <summary>
        /// Writes the text into the file under this folder, making its subfolders, and returns
        /// the file's full name.
        /// </summary>
        public string Write(string relativeName, string text)
        {
            string fileName = System.IO.Path.Combine(Path, relativeName);
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(fileName));
            File.WriteAllText(fileName, text);
            return fileName;
        }

        public string Combine(params string[] parts)
        {
            string result = Path;
            foreach (var part in parts)
                result = System.IO.Path.Combine(result, part);
            return result;
        }

        public void Dispose()
        {
            foreach (var file in Directory.GetFiles(Path, "*", SearchOption.AllDirectories))
                File.SetAttributes(file, FileAttributes.Normal);
            Directory.Delete(Path, true);
        }
    }
}
