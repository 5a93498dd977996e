using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using SYDENOR.ZIP;
using Xunit;

namespace SYDENOR.Tests
{
    public class ZipTests : IDisposable
    {
        private readonly string _root = Path.Combine(Path.GetTempPath(), "sydenor-zip-" + Guid.NewGuid().ToString("N"));

        public ZipTests()
        {
            Directory.CreateDirectory(_root);
        }

        public void Dispose()
        {
            Directory.Delete(_root, true);
        }

        private string MakeFolder()
        {
            var folder = Path.Combine(_root, "in");
            Directory.CreateDirectory(Path.Combine(folder, "sub"));
            File.WriteAllText(Path.Combine(folder, "a.txt"), "alpha");
            File.WriteAllText(Path.Combine(folder, "sub", "b.txt"), "beta");
            return folder;
        }

        [Fact]
        public void ZipsAFolderAndExtractsItBack()
        {
            var zip = Path.Combine(_root, "out.zip");
            var output = Path.Combine(_root, "out");

            CSharpZipLibHelper.ZIPFolder(zip, null, MakeFolder());
            CSharpZipLibHelper.ExtractZipFile(zip, output);

            Assert.Equal("alpha", File.ReadAllText(Path.Combine(output, "a.txt")));
            Assert.Equal("beta", File.ReadAllText(Path.Combine(output, "sub", "b.txt")));
        }

        [Fact]
        public void ReadsOneEntryByExactNameOrTheFirstFile()
        {
            var zip = Path.Combine(_root, "one.zip");
            var file = Path.Combine(_root, "note.txt");
            File.WriteAllText(file, "hello");
            CSharpZipLibHelper.ZIPFile(zip, null, file);

            Assert.Equal("hello", CSharpZipLibHelper.ExtractZipTempFile(zip, "note.txt"));
            Assert.Equal("hello", CSharpZipLibHelper.ExtractZipUniqueFile(zip));
            Assert.Null(CSharpZipLibHelper.ExtractZipTempFile(zip, "NOTE.txt"));
        }

        [Fact]
        public void PasswordProtectedArchiveNeedsThePassword()
        {
            var zip = Path.Combine(_root, "secret.zip");
            CSharpZipLibHelper.ZIPFolder(zip, "pw", MakeFolder());

            Assert.Equal("alpha", CSharpZipLibHelper.ExtractZipTempFile(zip, "a.txt", "pw"));
            Assert.ThrowsAny<ZipException>(() => CSharpZipLibHelper.ExtractZipTempFile(zip, "a.txt"));
            Assert.ThrowsAny<ZipException>(() => CSharpZipLibHelper.ExtractZipFile(zip, Path.Combine(_root, "no-password"), "wrong"));
        }

        [Fact]
        public void EntriesLeadingOutsideTheTargetFolderAreSkipped()
        {
            var zip = Path.Combine(_root, "slip.zip");
            using (var stream = new ZipOutputStream(File.Create(zip)))
            {
                foreach (var name in new[] { "../escaped.txt", "kept.txt" })
                {
                    stream.PutNextEntry(new ZipEntry(name));
                    stream.Write(new byte[] { 65 }, 0, 1);
                    stream.CloseEntry();
                }
            }
            var output = Path.Combine(_root, "target");

            CSharpZipLibHelper.ExtractZipFile(zip, output);

            Assert.True(File.Exists(Path.Combine(output, "kept.txt")));
            Assert.False(File.Exists(Path.Combine(_root, "escaped.txt")));
        }

        [Fact]
        public void MissingFilesFailAsEachMethodDocuments()
        {
            var missing = Path.Combine(_root, "missing.zip");
            var output = Path.Combine(_root, "never");

            // Extraction hands the error on and leaves nothing behind.
            Assert.Throws<FileNotFoundException>(() => CSharpZipLibHelper.ExtractZipFile(missing, output));
            Assert.False(Directory.Exists(output));

            Assert.Throws<FileNotFoundException>(() => CSharpZipLibHelper.ExtractZipTempFile(missing, null));
            Assert.Throws<FileNotFoundException>(() => CSharpZipLibHelper.ZIPFile(Path.Combine(_root, "x.zip"), null, Path.Combine(_root, "missing.txt")));
        }
    }
}
