// Stand-in for Prism.Navigation: navigation by registered page name or URI, with parameters, on Xamarin.Forms pages.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Practices.Unity;
using Prism.Mvvm;
using Prism.Unity;
using Xamarin.Forms;

namespace Prism.Navigation
{
    public interface INavigationService
    {
        Task Navigate(string name, NavigationParameters navParams = null, bool? useModalNavigation = null,
            bool animated = true, bool forceRoot = false, bool clearNavigationUri = false);

        Task Navigate(Uri uri, NavigationParameters navParams = null, bool? useModalNavigation = null, bool animated = true);

        Task GoBack(NavigationParameters parameters = null, bool? useModalNavigation = null, bool animated = true);
    }

    public interface INavigationAware
    {
        void OnNavigatedFrom(NavigationParameters parameters);

        void OnNavigatedTo(NavigationParameters parameters);
    }

    public interface IConfirmNavigation
    {
        bool CanNavigate(NavigationParameters parameters);
    }

    /// <summary>
    /// Prism's NavigationParameters also has a constructor that parses a query string. This stub
    /// only has the dictionary members.
    /// </summary>
    public class NavigationParameters : Dictionary<string, object>
    {
    }

    internal class PageNavigationService : INavigationService
    {
        public Page Page { get; set; }

        public Task Navigate(string name, NavigationParameters navParams = null, bool? useModalNavigation = null,
            bool animated = true, bool forceRoot = false, bool clearNavigationUri = false)
        {
            return OnUi(() => NavigateOnUi(name, navParams, useModalNavigation, animated, forceRoot || clearNavigationUri));
        }

        public Task Navigate(Uri uri, NavigationParameters navParams = null, bool? useModalNavigation = null, bool animated = true)
        {
            // Prism treats a string name that starts with "/" as absolute and replaces the main
            // page. Here only an absolute Uri or forceRoot does that, and a leading "/" in a
            // string is just dropped by the split.
            return uri.IsAbsoluteUri
                ? Navigate(uri.PathAndQuery, navParams, useModalNavigation, animated, forceRoot: true)
                : Navigate(uri.OriginalString, navParams, useModalNavigation, animated);
        }

        public Task GoBack(NavigationParameters parameters = null, bool? useModalNavigation = null, bool animated = true)
        {
            return OnUi(() => GoBackOnUi(parameters ?? new NavigationParameters(), useModalNavigation, animated));
        }

        private static Task OnUi(Func<Task> navigation)
        {
            return Device.IsInvokeRequired ? Device.InvokeOnMainThreadAsync(navigation) : navigation();
        }

        private async Task NavigateOnUi(string path, NavigationParameters navParams, bool? useModal, bool animated, bool root)
        {
            var parameters = new NavigationParameters();
            if (navParams != null)
            {
                foreach (var parameter in navParams)
                    parameters[parameter.Key] = parameter.Value;
            }
            var query = path.IndexOf('?');
            if (query >= 0)
            {
                foreach (var pair in path.Substring(query + 1).Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    var keyValue = pair.Split(new[] { '=' }, 2);
                    parameters[Uri.UnescapeDataString(keyValue[0])] = keyValue.Length > 1 ? Uri.UnescapeDataString(keyValue[1]) : "";
                }
                path = path.Substring(0, query);
            }

            var container = ((PrismApplication)Application.Current).Container;
            var names = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            // An unregistered name in any segment makes the whole call return without navigating
            // and without an error.
            if (names.Length == 0 || names.Any(name => !container.IsRegistered<object>(name)))
                return;
            var from = Page ?? VisiblePage();
            if (from != null && !CanNavigate(from, parameters))
                return;

            var pages = names.Select(name => CreatePage(container, name)).ToList();
            var shown = new List<Page>();
            NavigationPage holder = null;
            foreach (var page in pages)
            {
                if (holder != null && !(page is NavigationPage))
                    await holder.PushAsync(page, false);
                else
                    shown.Add(page);
                if (page is NavigationPage navigationPage)
                    holder = navigationPage;
            }

            var context = from;
            foreach (var page in shown)
            {
                var main = Application.Current.MainPage;
                if (root || main == null)
                {
                    while (main != null && main.Navigation.ModalStack.Count > 0)
                        await main.Navigation.PopModalAsync(false);
                    Application.Current.MainPage = page;
                    root = false;
                }
                else
                {
                    var navigationPage = useModal == true || page is NavigationPage ? null : FindNavigationPage(context);
                    if (navigationPage != null)
                        await navigationPage.PushAsync(page, animated);
                    else
                        await main.Navigation.PushModalAsync(page, animated);
                }
                context = page;
            }

            if (from != null)
                Notify(from, aware => aware.OnNavigatedFrom(parameters));
            foreach (var page in pages)
                Notify(page, aware => aware.OnNavigatedTo(parameters));
        }

        private async Task GoBackOnUi(NavigationParameters parameters, bool? useModal, bool animated)
        {
            var from = Page ?? VisiblePage();
            if (from == null || !CanNavigate(from, parameters))
                return;
            var navigationPage = FindNavigationPage(from);
            var main = Application.Current.MainPage;
            if (useModal != true && navigationPage != null && navigationPage.Navigation.NavigationStack.Count > 1)
                await navigationPage.PopAsync(animated);
            else if (main.Navigation.ModalStack.Count > 0)
                await main.Navigation.PopModalAsync(animated);
            else
                return;
            Notify(from, aware => aware.OnNavigatedFrom(parameters));
            Notify(VisiblePage(), aware => aware.OnNavigatedTo(parameters));
        }

        private static Page CreatePage(IUnityContainer container, string name)
        {
            var navigation = new PageNavigationService();
            var page = (Page)container.Resolve<object>(name, new DependencyOverride<INavigationService>(navigation));
            navigation.Page = page;
            if (!ViewModelLocator.GetAutowireViewModel(page))
                ViewModelLocator.SetAutowireViewModel(page, true);
            return page;
        }

        private static Page VisiblePage()
        {
            var main = Application.Current.MainPage;
            var page = main?.Navigation.ModalStack.LastOrDefault() ?? main;
            while (page is NavigationPage navigationPage && navigationPage.CurrentPage != null)
                page = navigationPage.CurrentPage;
            return page;
        }

        private static NavigationPage FindNavigationPage(Element element)
        {
            while (element != null && !(element is NavigationPage))
                element = element.Parent;
            return (NavigationPage)element;
        }

        private static bool CanNavigate(Page page, NavigationParameters parameters)
        {
            return (page as IConfirmNavigation)?.CanNavigate(parameters) != false
                && (page.BindingContext as IConfirmNavigation)?.CanNavigate(parameters) != false;
        }

        private static void Notify(Page page, Action<INavigationAware> action)
        {
            if (page is INavigationAware awarePage)
                action(awarePage);
            if (page.BindingContext is INavigationAware awareViewModel)
                action(awareViewModel);
        }
    }
}
