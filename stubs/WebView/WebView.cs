// Plain stand-in for the WebView control (Microsoft.Toolkit.Forms.UI.Controls.WebView, on Windows 10's
// EdgeHTML), which is not served here: it renders nothing, fetches the page over HTTP and runs its
// scripts with Jint. Only the members that Form1 calls.
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Microsoft.Toolkit.Win32.UI.Controls.Interop.WinRT;

namespace Microsoft.Toolkit.Win32.UI.Controls.Interop.WinRT
{
    public class WebViewControlNavigationCompletedEventArgs : EventArgs
    {
        public Uri Uri { get; set; }
    }
}

namespace Microsoft.Toolkit.Forms.UI.Controls
{
    public class WebView : Control, ISupportInitialize
    {
        private string html = "";

        public event EventHandler<WebViewControlNavigationCompletedEventArgs> NavigationCompleted;

        public void BeginInit() { }

        public void EndInit() { }

        public void Navigate(string source)
        {
            var e = new WebViewControlNavigationCompletedEventArgs { Uri = new Uri(source) };
            try
            {
                using (WebResponse response = WebRequest.Create(source).GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    html = reader.ReadToEnd();
                    e.Uri = response.ResponseUri;
                }
            }
            catch (WebException)
            {
                html = "";
            }
            // As the real control does, completion is raised later on the UI thread.
            BeginInvoke(new Action(() => NavigationCompleted?.Invoke(this, e)));
        }

        public string InvokeScript(string scriptName)
        {
            var engine = new Jint.Engine();
            foreach (Match m in Regex.Matches(html, @"<script[^>]*>(.*?)</script>", RegexOptions.Singleline | RegexOptions.IgnoreCase))
            {
                engine.Execute(m.Groups[1].Value);
            }
            return engine.Invoke(scriptName).ToString();
        }
    }
}
