// Stand-in for the Windows Phone SDK's PhoneApplicationPage: a plain WPF Page, so that the
// phone pages compile and open in a WPF NavigationWindow.
using System.Windows.Controls;

namespace Microsoft.Phone.Controls {
    public enum SupportedPageOrientation { Portrait, Landscape, PortraitOrLandscape }

    public enum PageOrientation { None, Portrait, Landscape }

    public class PhoneApplicationPage : Page {
        public PhoneApplicationPage() {
            // A phone page stays alive in the back stack, so going back finds it and its view model.
            KeepAlive = true;
        }

        public SupportedPageOrientation SupportedOrientations { get; set; }
        public PageOrientation Orientation { get; set; }
    }
}
