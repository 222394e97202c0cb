namespace BI.Update.My {
    [System.CodeDom.Compiler.GeneratedCode("MyTemplate", "10.0.0.0")]
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    internal class MyComputer : global::Microsoft.VisualBasic.Devices.Computer {
        [global::System.ComponentModel.EditorBrowsable(
            global::System.ComponentModel.EditorBrowsableState.Never
        )]
        [global::System.Diagnostics.DebuggerHidden()]
        public MyComputer() { }
    }
}
