// Stand-in for BI.exe, the program that BI.Update updates: it notes each start in BI.log in its
// working directory.
using System;
using System.IO;

static class Program {
    static void Main() {
        File.AppendAllText("BI.log", "BI started " + DateTime.Now + Environment.NewLine);
    }
}
