/*
 * Registers Ninject bindings: the main view model resolves to itself and each service interface to
 * its concrete class.
 */
using Ninject.Modules;
using MCD200Report.Service;
using MCD200Report.ViewModel;

namespace MCD200Report.IoC
{
    internal class IocModule : NinjectModule
    {
        public override void Load()
        {
            Bind<MainViewModel>().ToSelf();
            Bind<IProjectService>().To<ProjectService>();
            Bind<IDataService>().To<DataService>();
        }
    }
}
