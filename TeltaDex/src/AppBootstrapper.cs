using Caliburn.Micro;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Windows;
using TeltaDex.Modules.MainWindow.ViewModels;

namespace TeltaDex
{
    /// <summary>
    /// Builds the MEF container of the app and library parts and shows MainViewModel as the root
    /// window. Declared in App.xaml's resources, so IoC is ready before App.OnStartup needs it.
    /// </summary>
    public class AppBootstrapper : BootstrapperBase
    {
        private CompositionContainer _container;

        public AppBootstrapper()
        {
            Initialize();
        }

        protected override void Configure()
        {
            var catalog = new AggregateCatalog(
                new AssemblyCatalog(typeof(AppBootstrapper).Assembly),
                new AssemblyCatalog(typeof(QUAREFEN.Common.Tool.Implementations.LoginController).Assembly));
            // Parts are resolved from pool and timer threads too.
            _container = new CompositionContainer(catalog, CompositionOptions.IsThreadSafe);
            var batch = new CompositionBatch();
            batch.AddExportedValue<IWindowManager>(new WindowManager());
            batch.AddExportedValue<IEventAggregator>(new EventAggregator());
            _container.Compose(batch);
        }

        protected override object GetInstance(Type service, string key)
        {
            string contract = string.IsNullOrEmpty(key) ? AttributedModelServices.GetContractName(service) : key;
            // Some view models carry two identical exports, so the first one is taken.
            var exports = _container.GetExportedValues<object>(contract);
            var instance = exports.FirstOrDefault();
            if (instance != null)
            {
                return instance;
            }
            throw new Exception($"Could not locate any instances of contract {contract}.");
        }

        protected override IEnumerable<object> GetAllInstances(Type service)
        {
            return _container.GetExportedValues<object>(AttributedModelServices.GetContractName(service));
        }

        protected override void BuildUp(object instance)
        {
            _container.SatisfyImportsOnce(instance);
        }

        protected override async void OnStartup(object sender, StartupEventArgs e)
        {
            await DisplayRootViewForAsync<MainViewModel>();
        }
    }
}
