/*
 * Wraps the UnRAR.exe found under Plugins in Update.dir. Each public method builds a command line
 * with quoted paths and passes it to CMD, which runs the tool hidden, blocks until it exits and
 * returns its exit code.
 */
using System;
using System.Diagnostics;
using System.IO;
namespace BI.Update
{
    public enum Exe {
        Path,
        None
    }

    public class RAR
    {
        public RAR() {
        }

        /// <summary>
        /// Runs synchronously, so callers such as ProgressBar wait until extraction finishes;
        /// WorkingDirectory is set only when non-empty.
        /// </summary>
        public static int CMD(string Arguments, string WorkingDirectory = null) {
            var FileName = string.Format("{0}\\Plugins\\UnRAR.exe", Update.dir);
            var start = new ProcessStartInfo {
                FileName = FileName,
                Arguments = Arguments,
                WindowStyle = ProcessWindowStyle.Hidden
            };

            if (!string.IsNullOrEmpty(WorkingDirectory)) {
                start.WorkingDirectory = WorkingDirectory;
            }

            var p = new Process {
                StartInfo = start
            };
            p.Start();
            p.WaitForExit();
            var exitCode = p.ExitCode;
            p.Close();
            return exitCode;
        }

        public static int Extract(Exe e, string rar, string dir, string WorkingDirectory = null) {
            string Arguments = null;
            // Path uses UnRAR's X command, which keeps folder paths, and None uses E, which
            // flattens them; -y answers yes to every overwrite prompt.
            if (e == Exe.Path) {
                Arguments = string.Format("X -y {0} {1}", Quote(rar), Quote(dir));
            }
            if (e == Exe.None) {
                Arguments = string.Format("E -y {0} {1}", Quote(rar), Quote(dir));
            }
            return CMD(Arguments, WorkingDirectory);
        }

        public static int CompressALL(string rar, string WorkingDirectory = null) {
            var Arguments = string.Format("A -r {0}", Quote(rar));

            return CMD(Arguments, WorkingDirectory);
        }

        public static int CompressFolder(string rar, string Folder, string WorkingDirectory = null) {
            var Arguments = string.Format("A -r {0} {1}", Quote(rar), Quote(Folder));

            return CMD(Arguments, WorkingDirectory);
        }

        private static string Quote(string value) {
            if (string.IsNullOrEmpty(value)) {
                return value;
            }
            // Embedded quotes are stripped before wrapping, so a value like a b.rar becomes "a
            // b.rar" as one argument.
            return "\"" + value.Replace("\"", "") + "\"";
        }
    }
}
