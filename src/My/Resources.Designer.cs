namespace BI.Update.My.Resources {
    [System.CodeDom.Compiler.GeneratedCode("MyTemplate", "10.0.0.0")]
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    internal static class Resources {
        internal static string ProgressBar {
            get { return new global::System.IO.StreamReader(Open("ProgressBar.html")).ReadToEnd(); }
        }

        internal static global::System.Drawing.Icon Adept {
            get { return new global::System.Drawing.Icon(Open("Adept.ico")); }
        }

        private static global::System.IO.Stream Open(string name) {
            return typeof(Resources).Assembly.GetManifestResourceStream("BI.Update.Resources." + name);
        }
    }
}
