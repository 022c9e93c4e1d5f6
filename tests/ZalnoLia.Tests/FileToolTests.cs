using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace ZalnoLia.Tests
{
    public sealed class FileToolTests : IDisposable
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), "zalnolia-" + Guid.NewGuid().ToString("N"));

        public FileToolTests() => Directory.CreateDirectory(this.root);

        public void Dispose() => Directory.Delete(this.root, true);

        [Fact]
        public void ExtensionChecksIgnoreCaseAndNull()
        {
            Assert.True(".JPG".IsPictureFile());
            Assert.True(".wmv".IsMediaFile() && ".wmv".IsAudioFile());
            Assert.True(".7z".IsRarFile() && ".part2".IsRarFile());
            Assert.True(".PDF".IsDocumentFile());
            Assert.False(((string)null).IsPictureFile());
            Assert.False(".txt".IsMediaFile());
        }

        [Fact]
        public void UniqueNamesCountUpUntilOneIsFree()
        {
            Assert.Equal(Path.Combine(this.root, "img"), this.root.GetSafeFolder("img", true));
            Assert.Equal(Path.Combine(this.root, "img0"), this.root.GetSafeFolder("img"));
            File.WriteAllText(Path.Combine(this.root, "a.txt"), "");
            Assert.Equal(Path.Combine(this.root, "a0.txt"), this.root.GetSafeFileName("a.txt", out string name));
            Assert.Equal("a0.txt", name);
            Assert.Equal("a1.txt", this.root.GetUniqueFileNameAt(i => i == 0 ? "a.txt" : $"a{i}.txt"));
            Assert.Throws<Exception>(() => this.root.GetUniqueFileNameAt(i => "a.txt"));
            Assert.Matches(@"^c:\\pics\\\d{4}(-\d\d){5}-\d{7}\.jpg$", @"c:\pics\".GetADateFileNameFromPath(".jpg"));
        }

        [Fact]
        public void InvalidCharsAndTheGivenOthersAreRemoved()
        {
            Assert.Equal("abcd", " a/b:c\\d\0 ".ReplacePathInvalidChars());
            Assert.Equal("a:b", "a:b/".ReplaceFilenameInvalidChars("/"));
        }

        [Fact]
        public void RelativePathsAndUrisStartBelowTheRootFolder()
        {
            DirectoryInfo folder = Directory.CreateDirectory(Path.Combine(this.root, "wwwroot", "my pics", "b"));
            FileInfo file = new FileInfo(Path.Combine(folder.FullName, "c d.png"));

            Assert.Equal(@"\my pics\b", folder.GetRelativePath());
            Assert.Equal("/my%20pics/b", folder.GetRelativePath(split: "/", encoding: true));
            Assert.Equal("/my%20pics/b/c%20d.png", file.GetRelativePath());
            Assert.Equal("/my%20pics/b/c%20d.png", file.LocalPathToUri());
        }

        [Fact]
        public void ListDirFindsMatchesDeepestFirstSkippingHiddenFoldersAndDeleteLocalFolderRemovesTheTree()
        {
            Directory.CreateDirectory(Path.Combine(this.root, "x", "xy", "xyz"));
            Directory.CreateDirectory(Path.Combine(this.root, ".x", "xa"));
            File.WriteAllText(Path.Combine(this.root, "x", "xy", "f.txt"), "");
            List<DirectoryInfo> found = new List<DirectoryInfo>();

            new[] { new DirectoryInfo(this.root) }.ListDir(d => d.Name.Contains("x"), ref found);
            FileTool.DeleteLocalFolder(Path.Combine(this.root, "x"));

            Assert.Equal(new[] { "xa", "xyz", "xy", "x" }, found.Select(x => x.Name));
            Assert.False(Directory.Exists(Path.Combine(this.root, "x")));
        }

        [Fact]
        public void CopyToCopiesFromStartToEndInclusive()
        {
            byte[] data = Enumerable.Range(0, 10000).Select(x => (byte)x).ToArray();
            using MemoryStream all = new MemoryStream(), part = new MemoryStream();

            new MemoryStream(data).CopyTo(all, 0, 9999);
            new MemoryStream(data).CopyTo(part, 100, 199);

            Assert.Equal(data, all.ToArray());
            Assert.Equal(data.Skip(100).Take(100), part.ToArray());
        }
    }
}
