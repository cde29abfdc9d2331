using System.Windows;
using System.Windows.Media.Imaging;

namespace Stu {
    public partial class App : Application {
        private readonly Bootstrapper bootstrapper;

        public App() {
            bootstrapper = new Bootstrapper();
        }

        /// <summary>The picture chosen to crop.</summary>
        public static WriteableBitmap MainImage { get; set; }

        /// <summary>The crop to search with.</summary>
        public static WriteableBitmap CroppedImage { get; set; }
    }
}
