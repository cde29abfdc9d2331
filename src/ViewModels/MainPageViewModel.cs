using System;
using System.Windows.Media.Imaging;
using Caliburn.Micro;
using Microsoft.Phone.Tasks;

namespace Stu.ViewModels {
    /// <summary>Start page: choose a picture to crop and search with.</summary>
    public class MainPageViewModel : Screen {
        private readonly INavigationService navigationService;

        public MainPageViewModel(INavigationService navigationService) {
            this.navigationService = navigationService;
        }

        /// <summary>A chosen photo becomes App.MainImage and opens the crop page; a cancelled choice stays here.</summary>
        public void ChoosePicture() {
            var chooser = new PhotoChooserTask();
            chooser.Completed += (s, e) => {
                if (e.TaskResult != Microsoft.Phone.Tasks.TaskResult.OK)
                    return;

                var bi = new BitmapImage();
                bi.SetSource(e.ChosenPhoto);
                App.MainImage = new WriteableBitmap(bi);
                navigationService.UriFor<CropPageViewModel>().Navigate();
            };
            chooser.Show();
        }

        public void About() {
            navigationService.Navigate(new Uri("/Views/AboutPage.xaml", UriKind.Relative));
        }
    }
}
