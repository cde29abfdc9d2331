// Stand-in for the Windows Phone SDK's launchers and choosers: the phone's browser becomes the
// desktop's, and its photo chooser an open-file dialog.
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;

namespace Microsoft.Phone.Tasks {
    public class WebBrowserTask {
        public Uri Uri { get; set; }

        public void Show() {
            Process.Start(new ProcessStartInfo(Uri.AbsoluteUri) { UseShellExecute = true });
        }
    }

    public enum TaskResult { None, OK, Cancel }

    public class PhotoResult : EventArgs {
        public TaskResult TaskResult { get; set; }
        public Stream ChosenPhoto { get; set; }
    }

    public class PhotoChooserTask {
        public event EventHandler<PhotoResult> Completed;

        public void Show() {
            var dialog = new OpenFileDialog { Filter = "Pictures|*.jpg;*.jpeg;*.png;*.bmp;*.gif" };
            var chosen = dialog.ShowDialog() == true;
            Completed?.Invoke(this, new PhotoResult {
                TaskResult = chosen ? TaskResult.OK : TaskResult.Cancel,
                ChosenPhoto = chosen ? File.OpenRead(dialog.FileName) : null
            });
        }
    }
}
