using System;
using System.IO;
using System.IO.Compression;

namespace Zip
{
    /// <summary>
    /// Zip archives of files and folders. Entries keep the folder layout under an optional folder
    /// of the archive (uriPart), so one archive can hold several sections side by side.
    /// </summary>
    public static class Zip
    {
        /// <summary>
        /// Adds the file under the folder uriPart of the archive, replacing an entry of the same
        /// name; the archive is made when it is missing.
        /// </summary>
        public static void ZipFile(string file, string zipFile, string uriPart)
        {
            using (var archive = openArchive(zipFile))
                addFile(archive, file, entryName(uriPart, Path.GetFileName(file)));
        }

        /// <summary>
        /// Adds every file of the folder and its subfolders under the folder uriPart of the archive.
        /// </summary>
        public static void ZipFiles(string folder, string zipFile, string uriPart)
        {
            string root = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            using (var archive = openArchive(zipFile))
            {
                foreach (var file in Directory.GetFiles(root, "*", SearchOption.AllDirectories))
                    addFile(archive, file, entryName(uriPart, file.Substring(root.Length + 1)));
            }
        }

        /// <summary>
        /// Adds every file of the folder and its subfolders at the root of the archive.
        /// </summary>
        public static void ZipFiles(string folder, string zipFile)
        {
            ZipFiles(folder, zipFile, null);
        }

        /// <summary>
        /// Extracts every entry into the folder, keeping the layout and replacing existing files.
        /// </summary>
        public static void Unzip(string zipFile, string folder)
        {
            using (var archive = System.IO.Compression.ZipFile.OpenRead(zipFile))
            {
                foreach (var entry in archive.Entries)
                {
                    string target = Path.Combine(folder, entry.FullName);
                    if (String.IsNullOrEmpty(entry.Name))
                    {
                        Directory.CreateDirectory(target);
                        continue;
                    }
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    entry.ExtractToFile(target, true);
                }
            }
        }

        private static ZipArchive openArchive(string zipFile)
        {
            return new ZipArchive(new FileStream(zipFile, FileMode.OpenOrCreate, FileAccess.ReadWrite), ZipArchiveMode.Update);
        }

        private static string entryName(string uriPart, string relativeName)
        {
            string name = relativeName.Replace('\\', '/');
            return String.IsNullOrEmpty(uriPart) ? name : uriPart.Trim('/', '\\') + "/" + name;
        }

        /// <summary>
        /// The file is read with write sharing, so a file another program keeps open for writing,
        /// such as the log, is taken as it is.
        /// </summary>
        private static void addFile(ZipArchive archive, string file, string name)
        {
            var old = archive.GetEntry(name);
            if (old != null)
                old.Delete();
            var entry = archive.CreateEntry(name);
            entry.LastWriteTime = File.GetLastWriteTime(file);
            using (var source = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var target = entry.Open())
                source.CopyTo(target);
        }
    }
}
