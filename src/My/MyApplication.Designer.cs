namespace BI.Update.My {
    [System.CodeDom.Compiler.GeneratedCode(
        "MyTemplate", "10.0.0.0"
    )]
    [System.ComponentModel.EditorBrowsable(
        System.ComponentModel.EditorBrowsableState.Never
    )]
    internal class MyApplication : global::Microsoft.VisualBasic.ApplicationServices.ConsoleApplicationBase {
        public MyApplication() { }
    }
}
