using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using Microsoft.Phone.Controls;

namespace Stu.Views
{
    public partial class CropPage : PhoneApplicationPage
    {
        public CropPage()
        {
            InitializeComponent();
            // Starts the page's Rectangle storyboard as soon as the page is built.
            Rectangle.Begin();
        }

        /// <summary>WPF makes no field for a named resource; this finds it by its key.</summary>
        private Storyboard Rectangle {
            get { return (Storyboard)Resources["Rectangle"]; }
        }
    }
}
