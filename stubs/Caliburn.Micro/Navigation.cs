// Stand-in for the phone part of Caliburn.Micro: page navigation by view model over the WPF
// NavigationWindow that the application opens.
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Navigation;

namespace Caliburn.Micro {
    public interface INavigationService {
        void GoBack();
        void Navigate(Uri source);
        UriBuilder<TViewModel> UriFor<TViewModel>();
    }

    /// <summary>Builds the navigation to the page of a view model, with values for its properties.</summary>
    public class UriBuilder<TViewModel> {
        private readonly Action<Uri, IDictionary<string, object>> navigate;
        private readonly Dictionary<string, object> parameters = new Dictionary<string, object>();

        public UriBuilder(Action<Uri, IDictionary<string, object>> navigate) {
            this.navigate = navigate;
        }

        public UriBuilder<TViewModel> WithParam<TValue>(Expression<Func<TViewModel, TValue>> property, TValue value) {
            parameters[((MemberExpression)property.Body).Member.Name] = value;
            return this;
        }

        /// <summary>ViewModels.XPageViewModel has its page at Views/XPage.xaml.</summary>
        public void Navigate() {
            var name = typeof(TViewModel).Name;
            // Here the parameters travel as the navigation's extra data, whereas Caliburn.Micro
            // puts them in the page address's query string.
            navigate(new Uri("/Views/" + name.Substring(0, name.Length - "ViewModel".Length) + ".xaml", UriKind.Relative), parameters);
        }
    }

    /// <summary>
    /// Navigates the application's window, and gives each page that has no view model yet its
    /// view model from IoC, with the navigation's parameters set on it, then activates it.
    /// </summary>
    public class FrameAdapter : INavigationService {
        public FrameAdapter() {
            Application.Current.LoadCompleted += OnLoadCompleted;
        }

        private static NavigationWindow Window {
            get { return (NavigationWindow)Application.Current.MainWindow; }
        }

        public void GoBack() {
            Window.GoBack();
        }

        public void Navigate(Uri source) {
            Window.Navigate(source);
        }

        public UriBuilder<TViewModel> UriFor<TViewModel>() {
            return new UriBuilder<TViewModel>((uri, parameters) => Window.Navigate(uri, parameters));
        }

        private static void OnLoadCompleted(object sender, NavigationEventArgs e) {
            var page = e.Content as FrameworkElement;
            if (page == null || page.DataContext != null)
                return;

            var pageType = page.GetType();
            var viewModelType = pageType.Assembly.GetType(pageType.FullName.Replace(".Views.", ".ViewModels.") + "ViewModel");
            if (viewModelType == null)
                return;

            var viewModel = IoC.GetInstance(viewModelType, null);
            var parameters = e.ExtraData as IDictionary<string, object>;
            if (parameters != null)
                foreach (var parameter in parameters)
                    viewModelType.GetProperty(parameter.Key).SetValue(viewModel, parameter.Value);

            page.DataContext = viewModel;
            var activate = viewModel as IActivate;
            if (activate != null)
                activate.ActivateAsync(CancellationToken.None);
        }
    }

    public class ActionExecutionContext {
        /// <summary>The element that raised the action.</summary>
        public FrameworkElement Source { get; set; }
    }

    /// <summary>Runs Caliburn.Micro's UI-thread work on the WPF dispatcher.</summary>
    public class XamlPlatformProvider : IPlatformProvider {
        private static System.Windows.Threading.Dispatcher Dispatcher {
            get { return Application.Current.Dispatcher; }
        }

        public bool InDesignMode {
            // Always false in this stub, whereas Caliburn.Micro checks for a designer.
            get { return false; }
        }

        public bool PropertyChangeNotificationsOnUIThread {
            get { return true; }
        }

        public void BeginOnUIThread(Action action) {
            Dispatcher.BeginInvoke(action);
        }

        public Task OnUIThreadAsync(Func<Task> action) {
            return Dispatcher.InvokeAsync(action).Task.Unwrap();
        }

        public void OnUIThread(Action action) {
            if (Dispatcher.CheckAccess())
                action();
            else
                Dispatcher.Invoke(action);
        }

        public object GetFirstNonGeneratedView(object view) {
            return view;
        }

        public void ExecuteOnFirstLoad(object view, Action<object> handler) {
            // Here the handler runs at once, even for a view that has not loaded yet, whereas
            // Caliburn.Micro waits for the view's Loaded event.
            handler(view);
        }

        public void ExecuteOnLayoutUpdated(object view, Action<object> handler) {
            // Runs at once here, whereas Caliburn.Micro waits for the view's next LayoutUpdated.
            handler(view);
        }

        public Func<CancellationToken, Task> GetViewCloseAction(object viewModel, ICollection<object> views, bool? dialogResult) {
            // Closes nothing here, whereas Caliburn.Micro closes or hides the view.
            return token => Task.FromResult(0);
        }
    }
}
