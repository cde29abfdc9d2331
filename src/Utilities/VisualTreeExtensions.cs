using System.Windows;
using System.Windows.Media;

namespace Stu.Utilities {
    public static class VisualTreeExtensions {
        /// <summary>The first element of type T below this one in the visual tree, or null.</summary>
        public static T FindChildOfType<T>(this FrameworkElement root) where T : class {
            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(root); i++) {
                var child = VisualTreeHelper.GetChild(root, i);
                var found = child as T ?? (child is FrameworkElement ? ((FrameworkElement)child).FindChildOfType<T>() : null);
                if (found != null)
                    return found;
            }
            return null;
        }
    }
}
