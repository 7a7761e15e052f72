/*
 * Checks rageFileUtilities on small trees written into a TempFolder: copying, moving and deleting
 * files and folders, mirroring one folder into another, sorting two folders' files by presence and
 * write time, and listing files, summing sizes and making time-based names. Every path is built
 * from the temp folder, which is removed when each test ends.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using rageUsefulCSharpToolClasses;
using Xunit;

namespace Tests.ToolClasses
{
    public class FileUtilitiesTests
    {
        [Fact]
        public void CopyMoveAndDeleteFilesAndFolders()
        {
            using (TempFolder temp = new TempFolder())
            {
                rageStatus status;
                temp.Write("src/a.txt", "a");
                temp.Write("src/sub/b.txt", "bb");
                string src = temp.Path + "/src";

                // CopyLocalFolder creates the destination and copies nested folders.
                rageFileUtilities.CopyLocalFolder(src, temp.Path + "/copy", out status);
                Assert.True(status.Success());
                Assert.Equal("bb", File.ReadAllText(temp.Path + "/copy/sub/b.txt"));

                // MoveLocalFile creates the missing parent folders moved/deeper.
                rageFileUtilities.MoveLocalFile(temp.Path + "/copy/a.txt", temp.Path + "/moved/deeper/a.txt", out status);
                Assert.True(status.Success());
                Assert.True(File.Exists(temp.Path + "/moved/deeper/a.txt"));
                Assert.False(File.Exists(temp.Path + "/copy/a.txt"));

                // Copying onto a file that already exists still succeeds.
                rageFileUtilities.CopyFile(src + "/a.txt", temp.Path + "/moved/deeper/a.txt", out status);
                Assert.True(status.Success());

                rageFileUtilities.MoveLocalFolder(temp.Path + "/copy", temp.Path + "/renamed", out status);
                Assert.True(status.Success());
                Assert.True(File.Exists(temp.Path + "/renamed/sub/b.txt"));

                // A read-only file inside the folder does not stop DeleteLocalFolder.
                File.SetAttributes(temp.Path + "/renamed/sub/b.txt", FileAttributes.ReadOnly);
                rageFileUtilities.DeleteLocalFolder(temp.Path + "/renamed", out status);
                Assert.True(status.Success());
                Assert.False(Directory.Exists(temp.Path + "/renamed"));

                rageFileUtilities.DeleteLocalFile(temp.Path + "/moved/deeper/a.txt", out status);
                Assert.True(status.Success());
                Assert.False(File.Exists(temp.Path + "/moved/deeper/a.txt"));
            }
        }

        [Fact]
        public void SyncFolderMirrorsTheSourceWithoutRobocopy()
        {
            using (TempFolder temp = new TempFolder())
            {
                temp.Write("src/a.txt", "new");
                temp.Write("src/sub/b.txt", "b");
                temp.Write("dst/a.txt", "old");
                temp.Write("dst/extra.txt", "x");
                temp.Write("dst/gone/c.txt", "c");
                // Ageing dst/a.txt by an hour makes the source copy newer, so the sync replaces
                // it.
                File.SetLastWriteTime(temp.Path + "/dst/a.txt", DateTime.Now.AddHours(-1));

                // Passing true removes whatever the source lacks: extra.txt, and the gone folder
                // with its file.
                rageFileUtilities.SyncFolder(temp.Path + "/src", temp.Path + "/dst", true);

                Assert.Equal("new", File.ReadAllText(temp.Path + "/dst/a.txt"));
                Assert.Equal("b", File.ReadAllText(temp.Path + "/dst/sub/b.txt"));
                Assert.False(File.Exists(temp.Path + "/dst/extra.txt"));
                Assert.False(Directory.Exists(temp.Path + "/dst/gone"));
            }
        }

        [Fact]
        public void CompareFoldersSortsFilesByPresenceAndTime()
        {
            using (TempFolder temp = new TempFolder())
            {
                // A fixed time makes each pair either equal or exactly five minutes apart.
                DateTime then = new DateTime(2020, 1, 1, 12, 0, 0);
                File.SetLastWriteTime(temp.Write("one/same.txt", "s"), then);
                File.SetLastWriteTime(temp.Write("two/same.txt", "s"), then);
                File.SetLastWriteTime(temp.Write("one/newer1.txt", "n"), then.AddMinutes(5));
                File.SetLastWriteTime(temp.Write("two/newer1.txt", "n"), then);
                File.SetLastWriteTime(temp.Write("one/newer2.txt", "n"), then);
                File.SetLastWriteTime(temp.Write("two/newer2.txt", "n"), then.AddMinutes(5));
                temp.Write("one/only1.txt", "1");
                temp.Write("two/sub/only2.txt", "2");

                System.Collections.Generic.List<string> only1, only2, newer1, newer2, same;
                // Paths come back relative to each root with a leading "/", and subfolders are
                // searched as well. newer1 holds files newer in the first folder, and newer2 those
                // newer in the second.
                rageFileUtilities.CompareFolders(temp.Path + "/one", temp.Path + "/two", out only1, out only2, out newer1, out newer2, out same);

                Assert.Equal(new[] { "/only1.txt" }, only1);
                Assert.Equal(new[] { "/sub/only2.txt" }, only2);
                Assert.Equal(new[] { "/newer1.txt" }, newer1);
                Assert.Equal(new[] { "/newer2.txt" }, newer2);
                Assert.Equal(new[] { "/same.txt" }, same);
            }
        }

        [Fact]
        public void FileListsFolderSizeAndTimeBasedNames()
        {
            using (TempFolder temp = new TempFolder())
            {
                temp.Write("a.txt", "12345");
                temp.Write("sub/b.txt", "123");
                temp.Write("sub/c.dat", "1");

                // The listing searches subfolders and filters by pattern, so c.dat is left out.
                // The expected order puts the subfolder's b.txt first.
                Assert.Equal(new[] { "b.txt", "a.txt" }, rageFileUtilities.GetFilesAsStringList(temp.Path, "*.txt").Select(Path.GetFileName));
                Assert.Equal(3, rageFileUtilities.GetFileList(temp.Path, "*").Count);
                // 5 + 3 + 1 bytes from the three files give 9, so the size includes subfolders.
                Assert.Equal(9L, rageFileUtilities.GetFolderSizeInBytes(temp.Path));
                // The name is the year, month and day, then the hour, minute and second, then a
                // fraction of digits.
                Assert.Matches(new Regex(@"^\d{4}\.\d\d\.\d\d_\d\d\.\d\d\.\d\d\.\d+$"), rageFileUtilities.GenerateTimeBasedFilename());
            }
        }
    }
}
