// Stand-in for Prism.Mvvm: BindableBase and the ViewModelLocator that gives a page its view model by naming convention.
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Microsoft.Practices.Unity;
using Prism.Navigation;
using Prism.Unity;
using Xamarin.Forms;

namespace Prism.Mvvm
{
    public abstract class BindableBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value))
                return false;
            storage = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public static class ViewModelLocator
    {
        public static readonly BindableProperty AutowireViewModelProperty = BindableProperty.CreateAttached(
            "AutowireViewModel", typeof(bool), typeof(ViewModelLocator), false,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                if ((bool)newValue)
                    Autowire((Page)bindable);
            });

        public static bool GetAutowireViewModel(BindableObject bindable)
        {
            return (bool)bindable.GetValue(AutowireViewModelProperty);
        }

        public static void SetAutowireViewModel(BindableObject bindable, bool value)
        {
            bindable.SetValue(AutowireViewModelProperty, value);
        }

        private static void Autowire(Page page)
        {
            var view = page.GetType();
            // Here "ViewModel" is always appended, so a page named LoginView looks for
            // LoginViewViewModel. Prism, for names that end in View, appends only "Model".
            var viewModel = view.Assembly.GetType(view.FullName.Replace(".Views.", ".ViewModels.") + "ViewModel");
            if (viewModel == null)
                return;
            var navigation = new PageNavigationService { Page = page };
            page.BindingContext = ((PrismApplication)Application.Current).Container.Resolve(viewModel,
                new DependencyOverride<INavigationService>(navigation));
        }
    }
}
