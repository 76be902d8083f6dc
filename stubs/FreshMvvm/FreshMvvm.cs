// Stand-in for the FreshMvvm package (not served here): the page-model base, the page resolver
// and the container, with only the members that the app calls.
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using FreshTinyIoC;
using Xamarin.Forms;

namespace FreshMvvm
{
    /// <summary>
    /// Empty in this stub. FreshMvvm's interface carries the navigation and alert methods, such as
    /// PushPageModel, PopPageModel and DisplayAlert.
    /// </summary>
    public interface IPageModelCoreMethods
    {
    }

    public class PageModelCoreMethods : IPageModelCoreMethods
    {
    }

    public abstract class FreshBasePageModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public IPageModelCoreMethods CoreMethods { get; set; }

        public virtual void Init(object initData)
        {
        }

        protected virtual void ViewIsAppearing(object sender, EventArgs e)
        {
        }

        protected virtual void ViewIsDisappearing(object sender, EventArgs e)
        {
        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        internal void WireEvents(Page page)
        {
            page.Appearing += (s, e) => ViewIsAppearing(s, e);
            page.Disappearing += (s, e) => ViewIsDisappearing(s, e);
        }
    }

    public static class FreshPageModelResolver
    {
        public static Page ResolvePageModel<T>() where T : FreshBasePageModel
        {
            return ResolvePageModel<T>(null);
        }

        /// <summary>
        /// Builds the page model from the container and the page named after it
        /// (Calendar.ViewModels.XViewModel → Calendar.Pages.XPage), binds them and calls Init.
        /// </summary>
        public static Page ResolvePageModel<T>(object data) where T : FreshBasePageModel
        {
            var pageModel = FreshIOC.Container.Resolve<T>();
            var modelType = typeof(T);
            var pageName = modelType.FullName.Replace(".ViewModels.", ".Pages.").Replace("ViewModel", "Page");
            var pageType = modelType.Assembly.GetType(pageName)
                ?? throw new InvalidOperationException("No page " + pageName + " for " + modelType.FullName);
            var page = (Page)FreshTinyIoCContainer.Current.Resolve(pageType);

            page.BindingContext = pageModel;
            pageModel.WireEvents(page);
            pageModel.CoreMethods = new PageModelCoreMethods();
            pageModel.Init(data);
            return page;
        }
    }

    public interface IFreshIOC
    {
        void Register<TInterface, TImplementation>() where TInterface : class where TImplementation : class, TInterface;
        T Resolve<T>() where T : class;
    }

    public static class FreshIOC
    {
        public static IFreshIOC Container => FreshTinyIoCContainer.Current;
    }

    /// <summary>
    /// Empty in this stub. FreshMvvm's tabbed container adds members such as AddTab, which creates
    /// a tab from a page model.
    /// </summary>
    public class FreshTabbedNavigationContainer : TabbedPage
    {
    }
}

namespace FreshTinyIoC
{
    using System.Collections.Concurrent;
    using FreshMvvm;

    /// <summary>
    /// Registered interfaces resolve to one shared instance each, made on first use; unregistered
    /// concrete types are built through their widest constructor, its parameters filled from here.
    /// </summary>
    public class FreshTinyIoCContainer : IFreshIOC
    {
        public static FreshTinyIoCContainer Current { get; } = new FreshTinyIoCContainer();

        private readonly ConcurrentDictionary<Type, Lazy<object>> _registrations = new ConcurrentDictionary<Type, Lazy<object>>();

        public void Register<TInterface, TImplementation>() where TInterface : class where TImplementation : class, TInterface
        {
            _registrations[typeof(TInterface)] = new Lazy<object>(() => Build(typeof(TImplementation)));
        }

        public T Resolve<T>() where T : class
        {
            return (T)Resolve(typeof(T));
        }

        public object Resolve(Type type)
        {
            if (_registrations.TryGetValue(type, out var registration))
            {
                return registration.Value;
            }

            return Build(type);
        }

        private object Build(Type type)
        {
            if (type.IsInterface || type.IsAbstract)
            {
                throw new InvalidOperationException("Nothing registered for " + type.FullName);
            }

            var constructor = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).First();
            var arguments = constructor.GetParameters().Select(p => Resolve(p.ParameterType)).ToArray();
            return constructor.Invoke(arguments);
        }
    }
}
