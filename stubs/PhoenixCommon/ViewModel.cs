// Stand-in for the host program's UI library (Dranetia.Phoenix.Common): view model bases and the
// markup extension that resolves view models from a Unity container.
using System;
using System.Runtime.CompilerServices;
using System.Windows.Markup;
using GalaSoft.MvvmLight;
using Unity;

namespace Dranetia.Phoenix.Common.ViewModel
{
    /// <summary>
    /// Base of the view models, over MvvmLight's ViewModelBase.
    /// </summary>
    public class CommonViewModelBase : ViewModelBase
    {
        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            RaisePropertyChanged(propertyName);
        }
    }

    /// <summary>
    /// Base of the observable models, over MvvmLight's ObservableObject.
    /// </summary>
    public class SeObservableObject : ObservableObject
    {
        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            RaisePropertyChanged(propertyName);
        }
    }

    /// <summary>
    /// Gives XAML the view model named by ViewModelName, resolved from Container.
    /// </summary>
    public abstract class ViewModelMarkupExtension : MarkupExtension
    {
        public string ViewModelName { get; set; }

        public abstract IUnityContainer Container { get; }

        protected abstract Type GetTypeByName(string viewModelName);

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return Container.Resolve(GetTypeByName(ViewModelName), null);
        }
    }
}
