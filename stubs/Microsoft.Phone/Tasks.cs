// Stand-in for the Windows Phone SDK's launchers: the phone's browser becomes the desktop's.
using System;
using System.Diagnostics;

namespace Microsoft.Phone.Tasks {
    public class WebBrowserTask {
        public Uri Uri { get; set; }

        public void Show() {
            Process.Start(new ProcessStartInfo(Uri.AbsoluteUri) { UseShellExecute = true });
        }
    }
}
