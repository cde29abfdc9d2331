/*
 * Forwards the results page's events to the ResultPageViewModel in its DataContext. The
 * VisitMainUrl click and the list's scrolling go straight through. The thumbnail and title
 * handlers first take the ImageResult that the sending element is bound to, so each such element's
 * DataContext must be one.
 */
using System.Windows;
using System.Windows.Controls;
using Caliburn.Micro;
using Microsoft.Phone.Controls;
using Stu.Models;
using Stu.ViewModels;

namespace Stu.Views {
    public partial class ResultPage : PhoneApplicationPage {
        public ResultPage() {
            InitializeComponent();
        }

        private ResultPageViewModel ViewModel {
            get { return (ResultPageViewModel)DataContext; }
        }

        private static ImageResult Item(object sender) {
            // A null DataContext gives a null item, and a context of another type makes the cast
            // throw.
            return (ImageResult)((FrameworkElement)sender).DataContext;
        }

        private void VisitMainUrl_Click(object sender, RoutedEventArgs e) {
            ViewModel.VisitMainUrl();
        }

        private void ImagesList_ScrollChanged(object sender, ScrollChangedEventArgs e) {
            ViewModel.FeachMoreData((FrameworkElement)sender);
        }

        private void Thumb_Loaded(object sender, RoutedEventArgs e) {
            ViewModel.SetImage(new ActionExecutionContext { Source = (Image)sender }, Item(sender));
        }

        private void Thumb_Tap(object sender, RoutedEventArgs e) {
            ViewModel.CheckPicture(Item(sender));
        }

        private void Title_Tap(object sender, RoutedEventArgs e) {
            ViewModel.VisitWeb(Item(sender));
        }
    }
}
