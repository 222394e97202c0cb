/*
 * Runs the updater end to end and checks its RAR helpers. Each test gets a fresh GUID-named temp
 * folder with a copy of the built program and a data tree holding sub/file.txt. The update tests
 * drive the updater as a mono child process against Built.Serve. The cancel test instead runs the
 * ProgressBar form in this process on its own thread, setting the static Update.dir and Update.url
 * directly.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace BI.Update.Tests {
    public class UpdateTests : IDisposable {
        private readonly string dir = Built.Folder(Guid.NewGuid().ToString());
        private readonly string program;

        public UpdateTests() {
            this.program = Path.Combine(this.dir, "program");
            // program does not exist yet, so cp -r creates it as the copy rather than nesting
            // ProgramDir inside it.
            Built.Copy(Built.ProgramDir, this.program);
            Update.dir = Built.ProgramDir;
            Environment.SetEnvironmentVariable("MONO_PATH", Path.Combine(Built.ProgramDir, "Plugins"));
            File.WriteAllText(Path.Combine(Built.Folder(this.dir, "data", "sub"), "file.txt"), "content");
        }

        private string InProgram(string name) {
            return Path.Combine(this.program, name);
        }

        public void Dispose() {
            Directory.Delete(this.dir, true);
        }

        [Fact]
        public void WithoutArgument_ExitsAtOnce() {
            using (var updater = Built.StartUpdater(this.program, "")) {
                Assert.True(updater.WaitForExit(10000));
                Assert.Equal(0, updater.ExitCode);
            }
        }

        [Fact]
        public void Update_StopsBI_ExtractsTheDownload_AndStartsTheNewBI() {
            var archive = Path.Combine(this.dir, "BI.rar");
            File.Copy(Built.StandInBI, Path.Combine(this.dir, "data/BI.exe"));
            // With data as the working folder and "." as the source, BI.exe and sub/file.txt sit
            // at the archive root and land directly in the program copy.
            Assert.Equal(0, RAR.CompressFolder(archive, ".", Path.Combine(this.dir, "data")));
            var body = File.ReadAllBytes(archive);

            using (var bi = Built.StartRunningBI(this.dir))
            using (var updater = Built.StartUpdater(this.program, Built.Serve(body, body.Length, new ManualResetEvent(true)))) {
                Assert.True(updater.WaitForExit(60000));
                // The browser engine writes each script it is given to standard error, so
                // Progress(1) there shows the page was sent that call.
                Assert.Contains("Progress(1)", updater.StandardError.ReadToEnd());
                Assert.True(bi.HasExited);
            }
            Assert.Equal("content", File.ReadAllText(InProgram("sub/file.txt")));
            Assert.False(File.Exists(InProgram("BI.rar")));
            var log = InProgram("BI.log");
            // The extracted BI.exe logs to its working directory, so BI.log in the copy shows it
            // started there; polled, as it may start after the updater exits.
            Assert.True(Built.WaitFor(() => File.Exists(log) && File.ReadAllText(log).StartsWith("BI started")));
        }

        [Fact]
        public void AFailedDownload_LeavesBIRunning() {
            using (var bi = Built.StartRunningBI(this.dir))
            using (var updater = Built.StartUpdater(this.program, "http://127.0.0.1:0/BI.rar")) {
                Assert.False(bi.WaitForExit(9000));
                bi.Kill();
                updater.Kill();
            }
        }

        [Fact]
        public void ClosingTheWindowDuringTheDownload_CancelsIt() {
            File.Copy(Built.StandInBI, InProgram("BI.exe"));
            var rar = InProgram("BI.rar");
            var cwd = Environment.CurrentDirectory;
            Environment.CurrentDirectory = Update.dir = this.program;
            Environment.SetEnvironmentVariable("MONO_BROWSER_ENGINE", "webkit");

            using (var release = new ManualResetEvent(false))
            using (var bi = Built.StartRunningBI(this.dir)) {
                try {
                    // Only 100000 of 1000000 announced bytes arrive and the connection is held, so
                    // the download is still under way when the window closes.
                    Update.url = Built.Serve(new byte[1000000], 100000, release);
                    ProgressBar form = null;
                    // Application.Run gets its own thread and message loop; form is captured for
                    // the Invoke below, which Close needs because it must run on that thread.
                    var ui = new Thread(() => Application.Run(form = new ProgressBar()));
                    ui.Start();
                    Assert.True(Built.WaitFor(() => File.Exists(rar) && new FileInfo(rar).Length > 0));

                    form.Invoke(new Action(form.Close));
                    Assert.True(ui.Join(30000));
                    // Leaves time for anything the closing triggers before checking that BI.rar is
                    // gone, BI still runs and no BI.log appeared.
                    Thread.Sleep(2000);
                    Assert.False(File.Exists(rar));
                    Assert.False(bi.HasExited);
                    Assert.False(File.Exists("BI.log"));
                } finally {
                    Environment.CurrentDirectory = cwd;
                    release.Set();
                    bi.Kill();
                }
            }
        }

        private string[] Entries(string folder) {
            return Directory.GetFileSystemEntries(Path.Combine(this.dir, folder), "*", SearchOption.AllDirectories);
        }

        [Fact]
        public void CompressFolder_ThenExtract_WithAndWithoutPaths() {
            Assert.Equal(0, RAR.CompressFolder("data.rar", "data", this.dir));

            // Exe.Path keeps folders, giving out/data/sub/file.txt from names that start with
            // data/; Exe.None drops them, leaving flat/file.txt alone.
            Assert.Equal(0, RAR.Extract(Exe.Path, "data.rar", "out", this.dir));
            Assert.Equal("content", File.ReadAllText(Path.Combine(this.dir, "out/data/sub/file.txt")));
            Assert.Equal(0, RAR.Extract(Exe.None, "data.rar", "flat", this.dir));
            Assert.Equal(new[] { Path.Combine(this.dir, "flat/file.txt") }, Entries("flat"));
        }

        [Fact]
        public void CompressALL_TakesTheWorkingDirectory_LessTheArchive() {
            Assert.Equal(0, RAR.CompressALL("all.rar", Path.Combine(this.dir, "data")));

            Assert.Equal(0, RAR.Extract(Exe.Path, "data/all.rar", "out", this.dir));
            // Substring drops this.dir and "/out/", five characters, leaving paths relative to
            // out; all.rar, written inside data, is not among them.
            Assert.Equal(new[] { "sub", "sub/file.txt" }, Array.ConvertAll(Entries("out"), e => e.Substring(this.dir.Length + 5)));
        }

        [Fact]
        public void Extract_OfAFileThatIsNoArchive_Fails() {
            File.WriteAllText(Path.Combine(this.dir, "BI.rar"), "no archive");

            Assert.NotEqual(0, RAR.Extract(Exe.Path, "BI.rar", "out", this.dir));
        }
    }
}
