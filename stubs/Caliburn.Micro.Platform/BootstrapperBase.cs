// Stand-in for Caliburn.Micro's WPF platform package (not served here): the bootstrapper base that sets the WPF
// platform provider, hands IoC to the subclass's container and starts the subclass on Application.Startup.
using System.Windows;

namespace Caliburn.Micro
{
    public abstract class BootstrapperBase
    {
        private bool isInitialized;

        public void Initialize()
        {
            if (isInitialized)
                return;
            isInitialized = true;
            PlatformProvider.Current = new XamlPlatformProvider();
            Configure();
            IoC.GetInstance = GetInstance;
            IoC.GetAllInstances = GetAllInstances;
            IoC.BuildUp = BuildUp;
            if (Application.Current != null)
            {
                Application.Current.Startup += OnStartup;
            }
        }

        protected virtual void Configure()
        {
        }

        protected virtual object GetInstance(Type service, string key) => Activator.CreateInstance(service);

        protected virtual IEnumerable<object> GetAllInstances(Type service) => new[] { Activator.CreateInstance(service) };

        protected virtual void BuildUp(object instance)
        {
        }

        protected virtual void OnStartup(object sender, StartupEventArgs e)
        {
        }

        /// <summary>Shows the view model resolved through IoC as the application's first window.</summary>
        protected Task DisplayRootViewForAsync<TViewModel>(IDictionary<string, object> settings = null) =>
            IoC.Get<IWindowManager>().ShowWindowAsync(IoC.GetInstance(typeof(TViewModel), null), null, settings);
    }
}
