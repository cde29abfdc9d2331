/*
 * Lets the user drag a rectangle over the shown picture to choose a crop area. Mouse down records
 * a start point clamped to the picture and captures the mouse. Each move redraws RectCrop and
 * stores the same area, in bitmap pixels, in the view model's CropRect. The Crop button then asks
 * the view model to crop with it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Microsoft.Phone.Controls;
using Stu.ViewModels;

namespace Stu.Views
{
    public partial class CropPage : PhoneApplicationPage
    {
        public CropPage()
        {
            InitializeComponent();
            // Starts the XAML storyboard keyed "Rectangle" as soon as the page is built.
            Rectangle.Begin();
        }

        /// <summary>WPF makes no field for a named resource; this finds it by its key.</summary>
        private Storyboard Rectangle {
            get { return (Storyboard)Resources["Rectangle"]; }
        }

        private Point start;

        private CropPageViewModel ViewModel {
            get { return (CropPageViewModel)DataContext; }
        }

        private void Canvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            start = OnImage(e.GetPosition(MainImage));
            // Capturing keeps move events coming when the finger leaves the canvas;
            // Canvas_MouseMove draws only while the capture holds.
            canvas.CaptureMouse();
        }

        /// <summary>Draws RectCrop from where the drag started, and hands it on in the picture's own pixels.</summary>
        private void Canvas_MouseMove(object sender, MouseEventArgs e) {
            if (!canvas.IsMouseCaptured)
                return;

            // Rect built from two points puts its corner at the smaller coordinates, so a drag up
            // or to the left still gives a positive width and height.
            var rect = new Rect(start, OnImage(e.GetPosition(MainImage)));
            Canvas.SetLeft(RectCrop, rect.X);
            Canvas.SetTop(RectCrop, rect.Y);
            RectCrop.Width = rect.Width;
            RectCrop.Height = rect.Height;

            // The width ratio is used for both axes. For example, a 960-pixel bitmap shown 480
            // wide gives scale 2, so (10,20,100,50) on screen becomes (20,40,200,100).
            var scale = ((BitmapSource)MainImage.Source).PixelWidth / MainImage.ActualWidth;
            ViewModel.CropRect = new Int32Rect((int)(rect.X * scale), (int)(rect.Y * scale), (int)(rect.Width * scale), (int)(rect.Height * scale));
        }

        private void Canvas_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            canvas.ReleaseMouseCapture();
        }

        /// <summary>The point kept within the shown picture.</summary>
        private Point OnImage(Point point) {
            return new Point(Math.Max(0, Math.Min(point.X, MainImage.ActualWidth)), Math.Max(0, Math.Min(point.Y, MainImage.ActualHeight)));
        }

        private void Crop_Click(object sender, RoutedEventArgs e) {
            // Crops with the last CropRect set by a drag.
            ViewModel.Crop();
        }
    }
}
