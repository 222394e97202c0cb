/*
 * Runs an update behind a small dialog that shows an embedded HTML progress page. Once the page
 * loads, it downloads Update.url to BI.rar in Update.dir and feeds progress into the page's
 * Progress script and the window title. On success it kills BI, extracts the archive, deletes it,
 * closes and starts BI.exe. On failure it only deletes the partial file.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security.Permissions;
using System.Windows.Forms;
namespace BI.Update
{
    /// <summary>
    /// ComVisible is needed because InitializeComponent hands this form to the page as
    /// ObjectForScripting.
    /// </summary>
    [global::Microsoft.VisualBasic.CompilerServices.DesignerGenerated()]
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    [System.Runtime.InteropServices.ComVisible(true)]
    public class ProgressBar : System.Windows.Forms.Form
    {
        # region  窗体
        private System.ComponentModel.IContainer components;

        [System.Diagnostics.DebuggerNonUserCode()]
        protected override void Dispose(bool disposing) {
            try {
                if (disposing && (components != null)) {
                    components.Dispose();
                }
            }
            finally {
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Assigning 浏览器内核 runs its property setter, which hooks DocumentCompleted; setting
        /// DocumentText then loads the page that raises it.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough()]
        private void InitializeComponent() {
            this.浏览器内核 = new System.Windows.Forms.WebBrowser();
            this.SuspendLayout();
            // 
            // Browser
            // 
            this.浏览器内核.Dock = System.Windows.Forms.DockStyle.Fill;
            this.浏览器内核.Location = new System.Drawing.Point(0, 0);
            this.浏览器内核.Name = "浏览器内核";
            this.浏览器内核.TabIndex = 0;
            this.浏览器内核.ScrollBarsEnabled = false;                                  // 滚动条被禁用
            this.浏览器内核.ScriptErrorsSuppressed = false;                             // 不屏蔽脚本错误对话框
            this.浏览器内核.IsWebBrowserContextMenuEnabled = false;                     // 浏览器的默认上下文菜单被禁用
            this.浏览器内核.AllowWebBrowserDrop = false;                                // 控件不允许拖放
            this.浏览器内核.AllowNavigation = false;                                    // 控件不允许导航
            this.浏览器内核.WebBrowserShortcutsEnabled = false;                         // 浏览器的默认键盘快捷键被禁用
            this.浏览器内核.ObjectForScripting = this;
            // 设置浏览器的 HTML 内容 
            this.浏览器内核.DocumentText = BI.Update.My.Resources.Resources.ProgressBar;

            // 
            // 主窗体
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(350, 50);
            this.Controls.Add(this.浏览器内核);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "ProgressBar";
            this.Text = "自动升级";
            this.TopMost = true;
            this.ShowIcon = true;
            this.Icon = My.Resources.Resources.Adept;
            this.MaximizeBox = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.ResumeLayout(false);
        }
        # endregion

        [AccessedThroughProperty("浏览器内核")]
        private System.Windows.Forms.WebBrowser _浏览器内核;
        internal virtual System.Windows.Forms.WebBrowser 浏览器内核 {
            get { return this._浏览器内核; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set {
                // A new delegate for the same method and target compares equal, so the -= below
                // detaches the handler from the previous control.
                System.Windows.Forms.WebBrowserDocumentCompletedEventHandler __WebBrowserDocumentCompletedEventHandler = new System.Windows.Forms.WebBrowserDocumentCompletedEventHandler(文档加载完成);
                if (this._浏览器内核 != null) {
                    this._浏览器内核.DocumentCompleted -= __WebBrowserDocumentCompletedEventHandler;
                }
                this._浏览器内核 = value;
                if (this._浏览器内核 != null) {
                    this._浏览器内核.DocumentCompleted += __WebBrowserDocumentCompletedEventHandler;
                }
            }
        }

        private string rar;
        private System.Net.WebClient client;
        private bool downloaded;

        public ProgressBar() {
            this.FormClosing += new FormClosingEventHandler(this.程序退出中);
            this.downloaded = false;

            // 该调用是 Windows 窗体设计器所必需的。
            InitializeComponent();
        }

        /// <summary>
        /// Runs after the progress page loads; any leftover BI.rar is deleted first, and both
        /// handlers are attached before DownloadFileAsync so no event is missed.
        /// </summary>
        protected void 文档加载完成(object sender, System.EventArgs e) {
            this.rar = string.Format("{0}\\BI.rar", BI.Update.Update.dir);
            this.移除下载文件();
            this.client = new System.Net.WebClient();
            this.client.DownloadFileCompleted += new System.ComponentModel.AsyncCompletedEventHandler(this.下载文件完成);
            this.client.DownloadProgressChanged += new System.Net.DownloadProgressChangedEventHandler(this.下载文件进度);
            this.client.DownloadFileAsync(new Uri(BI.Update.Update.url), this.rar);
        }

        protected void 下载文件完成(object sender, System.ComponentModel.AsyncCompletedEventArgs e) {
            if (e.Cancelled || e.Error != null) {
                this.移除下载文件();
                return;
            }

            // Set before Close so 程序退出中 does not cancel the finished client.
            this.downloaded = true;
            this.浏览器内核.Document.InvokeScript("Progress", new object[] { 1 });
            this.Text = "自动升级 100%";

            // BI processes are killed and awaited before extraction so files in Update.dir can be
            // overwritten.
            this.停止BI();

            // An empty dir passes through Quote unchanged, so UnRAR extracts into its working
            // directory, Update.dir.
            RAR.Extract(Exe.Path, "BI.rar", "", BI.Update.Update.dir);
            this.移除下载文件();
            Close();
            启动BI();
        }

        protected void 下载文件进度(object sender, System.Net.DownloadProgressChangedEventArgs e) {
            // A non-positive total means the length is unknown, so no fraction can be computed.
            if (e.TotalBytesToReceive <= 0) {
                return;
            }
            decimal bfb = new decimal((double)e.BytesReceived / e.TotalBytesToReceive);
            this.浏览器内核.Document.InvokeScript("Progress", new object[] { bfb });
            // Example: 1 of 3 bytes gives 0.333…, times 100 is 33.33, shown as 34%.
            this.Text = string.Format("自动升级 {0}%", Math.Ceiling(bfb * 100));
        }

        protected void 程序退出中(object sender, FormClosingEventArgs e) {
            if (!this.downloaded) {
                this.client?.CancelAsync();
            }
            // Pumping messages lets the client's completion event run on this UI thread, so IsBusy
            // can turn false before Dispose.
            while(this.client?.IsBusy == true) {
                Application.DoEvents();
            }
            this.client?.Dispose();
        }

        protected void 移除下载文件() {
            if (System.IO.File.Exists(this.rar)) {
                System.IO.File.Delete(this.rar);
            }
        }

        protected void 停止BI() {
            foreach (Process p in Process.GetProcesses()) {
                if (p.ProcessName == "BI") {
                    p.Kill();
                    p.WaitForExit();
                }
            }
        }

        protected void 启动BI() {
            ProcessStartInfo start = new ProcessStartInfo();
            start.FileName = string.Format("{0}\\BI.exe", BI.Update.Update.dir);
            Process.Start(start);
        }
    }
}
