// Stand-in browser engine for Mono's WebBrowser control (MONO_BROWSER_ENGINE=webkit). It renders
// nothing and runs no JavaScript: it takes the page the control hands it, raises LoadFinished for it
// as an engine does once a page has loaded, and writes each script it is given to standard error.
using System;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading;
using Mono.WebBrowser;
using Mono.WebBrowser.DOM;

namespace Mono.WebKit {
    public class WebBrowser : IWebBrowser {
        public bool Load(IntPtr handle, int width, int height) {
            Document = (IDocument)new Dom(this, typeof(IDocument)).GetTransparentProxy();
            return true;
        }

        public void Shutdown() { }
        public void FocusIn(FocusOption focus) { }
        public void FocusOut() { }
        public void Activate() { }
        public void Deactivate() { }
        public void Resize(int width, int height) { }
        public void Render(byte[] data) { }
        public void Render(string html) { }
        public void Render(string html, string uri, string contentType) { }
        public void ExecuteScript(string script) { RunScript(script); }

        public bool Initialized { get { return Document != null; } }
        public IWindow Window { get { return null; } }
        public IDocument Document { get; private set; }
        public bool Offline { get; set; }
        public INavigation Navigation { get { return null; } }

        public event NodeEventHandler KeyDown, KeyPress, KeyUp, MouseClick, MouseDoubleClick, MouseDown, MouseEnter, MouseLeave, MouseMove, MouseUp;
        public event EventHandler Focus;
        public event CreateNewWindowEventHandler CreateNewWindow;
        public event AlertEventHandler Alert;
        public event LoadStartedEventHandler LoadStarted;
        public event LoadCommitedEventHandler LoadCommited;
        public event ProgressChangedEventHandler ProgressChanged;
        public event LoadFinishedEventHandler LoadFinished;
        public event StatusChangedEventHandler StatusChanged;
        public event SecurityChangedEventHandler SecurityChanged;
        public event ContextMenuEventHandler ContextMenuShown;
        public event NavigationRequestedEventHandler NavigationRequested;

        // The page is loaded once the UI thread's message loop runs, as with a real engine.
        private void PageLoaded() {
            SynchronizationContext.Current.Post(delegate {
                LoadFinished(this, new LoadFinishedEventArgs("about:blank"));
            }, null);
        }

        private static string RunScript(string script) {
            Console.Error.WriteLine("mono-webkit: {0}", script);
            return null;
        }

        // IDocument and IElement, answering only the members that the control calls.
        private class Dom : RealProxy {
            private readonly WebBrowser engine;

            public Dom(WebBrowser engine, Type type) : base(type) {
                this.engine = engine;
            }

            public override IMessage Invoke(IMessage msg) {
                var call = (IMethodCallMessage)msg;
                object result = null;
                switch (call.MethodName) {
                    case "get_DocumentElement":
                        result = new Dom(this.engine, typeof(IElement)).GetTransparentProxy();
                        break;
                    case "set_OuterHTML":
                        this.engine.PageLoaded();
                        break;
                    case "InvokeScript":
                        result = RunScript((string)call.InArgs[0]);
                        break;
                    default:
                        return new ReturnMessage(new NotSupportedException(call.MethodName), call);
                }
                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
        }
    }
}
