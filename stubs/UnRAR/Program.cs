// Stand-in for Plugins\UnRAR.exe: the four forms that src/RAR.cs writes (X -y, E -y, A -r with or
// without a folder), through SharpCompress. No tool here writes RAR, so A writes a ZIP container under
// the name it is given, the archive left out; X and E read both. Exits 2 when the archive can't be
// read or written.
using System;
using System.IO;
using SharpCompress.Archives;
using SharpCompress.Archives.Zip;
using SharpCompress.Common;
using SharpCompress.Writers;

namespace UnRAR {
    static class Program {
        static int Main(string[] args) {
            string archive = Path.GetFullPath(args[2]);
            string target = Path.GetFullPath(args.Length > 3 ? args[3] : ".");
            try {
                if (args[0] == "A") {
                    Add(archive, target);
                } else {
                    Directory.CreateDirectory(target);
                    using (var a = ArchiveFactory.Open(archive)) {
                        a.WriteToDirectory(target, new ExtractionOptions { ExtractFullPath = args[0] == "X", Overwrite = true });
                    }
                }
            } catch (Exception) {
                return 2;
            }
            return 0;
        }

        // Names are relative to the working directory, or to the folder's parent outside it.
        static void Add(string archive, string folder) {
            string cwd = Path.GetFullPath(".").TrimEnd('/') + "/";
            string root = (folder + "/").StartsWith(cwd) ? cwd : Path.GetDirectoryName(folder) + "/";
            using (var zip = ZipArchive.Create()) {
                foreach (var file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories)) {
                    if (file != archive) {
                        zip.AddEntry(file.Substring(root.Length), new FileInfo(file));
                    }
                }
                zip.SaveTo(archive, new WriterOptions(CompressionType.Deflate));
            }
        }
    }
}
