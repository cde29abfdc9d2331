/*
 * Registers the app's services and page view models at construction: one shared navigation
 * service, one shared search service built from the StuServiceUrl setting, and a new view model
 * per request. Setting IoC.GetInstance afterwards makes lookups through IoC read from this
 * container.
 */
using System.Configuration;
using Caliburn.Micro;
using Stu.Services;
using Stu.ViewModels;

namespace Stu {
    /// <summary>Registers the services and the view models, and hands the container to IoC.</summary>
    public class Bootstrapper {
        private readonly SimpleContainer container = new SimpleContainer();

        public Bootstrapper() {
            PlatformProvider.Current = new XamlPlatformProvider();

            container.Instance<INavigationService>(new FrameAdapter());
            // A missing StuServiceUrl setting gives null, which the Uri constructor in StuService
            // rejects, so the app cannot start without it.
            container.Instance<IStuService>(new StuService(ConfigurationManager.AppSettings["StuServiceUrl"]));
            container.PerRequest<MainPageViewModel>();
            container.PerRequest<CropPageViewModel>();
            container.PerRequest<ResultPageViewModel>();
            container.PerRequest<ShowImagePageViewModel>();

            IoC.GetInstance = container.GetInstance;
        }
    }
}
