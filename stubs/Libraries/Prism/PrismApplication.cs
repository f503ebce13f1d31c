// Stand-in for Prism.Unity.Forms' PrismApplication and its RegisterTypeForNavigation extension.
using Microsoft.Practices.Unity;
using Prism.Events;
using Prism.Navigation;
using Xamarin.Forms;

namespace Prism.Unity
{
    public abstract class PrismApplication : Application
    {
        protected PrismApplication()
        {
            Container = new UnityContainer();
            // Only two services are registered here; Prism's container setup also registers
            // others, such as IPageDialogService.
            Container.RegisterInstance<IEventAggregator>(new EventAggregator());
            NavigationService = new PageNavigationService();
            Container.RegisterInstance<INavigationService>(NavigationService);
            RegisterTypes();
            OnInitialized();
        }

        public IUnityContainer Container { get; }

        protected INavigationService NavigationService { get; }

        protected abstract void RegisterTypes();

        protected abstract void OnInitialized();
    }

    public static class UnityExtensions
    {
        public static IUnityContainer RegisterTypeForNavigation<TView>(this IUnityContainer container) where TView : Page
        {
            return container.RegisterType(typeof(object), typeof(TView), typeof(TView).Name);
        }
    }
}
