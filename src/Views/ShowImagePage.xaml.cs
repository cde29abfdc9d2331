/*
 * Hands the single-picture page's save and search clicks to the ShowImagePageViewModel in its
 * DataContext, so either click fails if that view model is not in place.
 */
using System.Windows;
using Microsoft.Phone.Controls;
using Stu.ViewModels;

namespace Stu.Views {
    public partial class ShowImagePage : PhoneApplicationPage {
        public ShowImagePage() {
            InitializeComponent();
        }

        private ShowImagePageViewModel ViewModel {
            get { return (ShowImagePageViewModel)DataContext; }
        }

        private void SaveImage_Click(object sender, RoutedEventArgs e) {
            ViewModel.SaveImage();
        }

        private void Search_Click(object sender, RoutedEventArgs e) {
            ViewModel.Search();
        }
    }
}
