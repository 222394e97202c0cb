/*
 * Entry point of the updater, which runs the download dialog.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace BI.Update
{
    static class Update
    {
        public static string dir;
        public static string url;

        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        public static void Main(string[] args) {
            // The download URL must be the first argument; without it nothing runs. dir is the
            // updater's own folder.
            if (args == null || args.Length == 0) {
                return;
            }
            dir = System.IO.Path.GetDirectoryName(Application.ExecutablePath);
            url = args[0];
            using (var p = new ProgressBar()) {
                Application.Run(p);
            }
        }
    }
}
