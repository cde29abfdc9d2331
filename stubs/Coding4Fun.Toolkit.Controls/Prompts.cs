// Stand-in for the Coding4Fun toolkit's prompts: WPF message boxes in place of the phone's pop-ups.
using System;
using System.Windows;
using System.Windows.Controls;

namespace Coding4Fun.Toolkit.Controls {
    public enum PopUpResult { Ok, Cancelled }

    public class PopUpEventArgs<T, TPopUpResult> : EventArgs {
        public T Result { get; set; }
        public TPopUpResult PopUpResult { get; set; }
    }

    public class MessagePrompt {
        public string Title { get; set; }
        public string Message { get; set; }
        public bool IsCancelVisible { get; set; }

        public event EventHandler<PopUpEventArgs<string, PopUpResult>> Completed;

        public void Show() {
            var answer = MessageBox.Show(Message, Title, IsCancelVisible ? MessageBoxButton.OKCancel : MessageBoxButton.OK);
            Completed?.Invoke(this, new PopUpEventArgs<string, PopUpResult> {
                PopUpResult = answer == MessageBoxResult.OK ? PopUpResult.Ok : PopUpResult.Cancelled
            });
        }
    }

    public class ToastPrompt {
        public string Message { get; set; }

        public void Show() {
            MessageBox.Show(Message);
        }
    }

    /// <summary>A content control that a page shows or hides while it is busy.</summary>
    public class ProgressOverlay : ContentControl {
    }
}
