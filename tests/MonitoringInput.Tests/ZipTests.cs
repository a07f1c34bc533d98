/*
 * Checks the Zip helper. Folders and files are added to one archive under named sections, and
 * Unzip turns each section into a subfolder of the target. An archive made without a section name
 * unzips straight into the target. Each test works in its own TempFolder.
 */
using System.IO;
using Xunit;

namespace MonitoringInput.Tests
{
    public class ZipTests
    {
        [Fact]
        public void ArchiveWrittenSectionBySectionUnzipsEachSectionIntoItsFolder()
        {
            using (var temp = new TempFolder())
            {
                temp.Write(@"template/a.mrpt", "template a");
                temp.Write(@"system/Tree.xml", "tree");
                temp.Write(@"system/members/m1/in.xml", "nested");
                string config = temp.Write(@"app/MonitoringInput.exe.config", "config 1");
                string zipFile = temp.Combine("backup.mzip");

                // Each call adds to the same archive file instead of replacing it, so entries from
                // all three sections must come out after Unzip.
                Zip.Zip.ZipFiles(temp.Combine("template"), zipFile, "Template");
                Zip.Zip.ZipFiles(temp.Combine("system"), zipFile, "System");
                Zip.Zip.ZipFile(config, zipFile, "Config");
                // a second add of the same file replaces its entry
                File.WriteAllText(config, "config 2");
                Zip.Zip.ZipFile(config, zipFile, "Config");

                string restored = temp.Combine("restored");
                Zip.Zip.Unzip(zipFile, restored);

                Assert.Equal("template a", File.ReadAllText(temp.Combine("restored", "Template", "a.mrpt")));
                Assert.Equal("tree", File.ReadAllText(temp.Combine("restored", "System", "Tree.xml")));
                // A file nested under a zipped folder keeps its relative path inside the section.
                Assert.Equal("nested", File.ReadAllText(temp.Combine("restored", "System", "members", "m1", "in.xml")));
                Assert.Equal("config 2", File.ReadAllText(temp.Combine("restored", "Config", "MonitoringInput.exe.config")));
                // Four files means the second add of the config replaced its entry rather than
                // adding a second one, and that nothing else was stored.
                Assert.Equal(4, Directory.GetFiles(restored, "*", SearchOption.AllDirectories).Length);
            }
        }

        [Fact]
        public void FolderZippedWithoutUriPartUnzipsAtTheRoot()
        {
            using (var temp = new TempFolder())
            {
                temp.Write(@"program/MonitoringInput.exe", "exe");
                temp.Write(@"program/Images/Error48.png", "png");
                string zipFile = temp.Combine("module_backup.zip");

                // No section name is given, so entries sit at the archive root and unzip directly
                // into restored, with Images kept as a subfolder.
                Zip.Zip.ZipFiles(temp.Combine("program"), zipFile);
                Zip.Zip.Unzip(zipFile, temp.Combine("restored"));

                Assert.Equal("exe", File.ReadAllText(temp.Combine("restored", "MonitoringInput.exe")));
                Assert.Equal("png", File.ReadAllText(temp.Combine("restored", "Images", "Error48.png")));
            }
        }
    }
}
