using System.Windows;
using System.Windows.Media.Imaging;
using Caliburn.Micro;

namespace Stu.ViewModels {
    /// <summary>
    /// Crops the chosen picture to the rectangle the user draws, then searches with the crop.
    /// </summary>
    public class CropPageViewModel : Screen {
        private readonly INavigationService navigationService;
        private Visibility isProgressVisible = Visibility.Collapsed;

        public CropPageViewModel(INavigationService navigationService) {
            this.navigationService = navigationService;
        }

        public WriteableBitmap MainImage {
            get { return App.MainImage; }
        }

        /// <summary>The crop in the picture's own pixels, set by the page as the user drags.</summary>
        public Int32Rect CropRect { get; set; }

        public Visibility IsProgressVisible {
            get { return isProgressVisible; }
            set {
                isProgressVisible = value;
                NotifyOfPropertyChange(() => IsProgressVisible);
            }
        }

        /// <summary>Crops to the drawn rectangle, or keeps the whole picture when none is drawn.</summary>
        public void Crop() {
            IsProgressVisible = Visibility.Visible;
            var rect = CropRect.HasArea ? CropRect : new Int32Rect(0, 0, App.MainImage.PixelWidth, App.MainImage.PixelHeight);
            App.CroppedImage = new WriteableBitmap(new CroppedBitmap(App.MainImage, rect));
            IsProgressVisible = Visibility.Collapsed;

            navigationService.UriFor<ResultPageViewModel>().Navigate();
        }
    }
}
