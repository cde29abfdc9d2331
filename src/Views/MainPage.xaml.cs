/*
 * Forwards the start page's two button clicks to the MainPageViewModel in its DataContext, so both
 * clicks need that view model to be in place first.
 */
using System.Windows;
using Microsoft.Phone.Controls;
using Stu.ViewModels;

namespace Stu.Views {
    public partial class MainPage : PhoneApplicationPage {
        public MainPage() {
            InitializeComponent();
        }

        private MainPageViewModel ViewModel {
            get { return (MainPageViewModel)DataContext; }
        }

        private void ChoosePicture_Click(object sender, RoutedEventArgs e) {
            ViewModel.ChoosePicture();
        }

        private void About_Click(object sender, RoutedEventArgs e) {
            ViewModel.About();
        }
    }
}
