// Stand-in for FreshMvvm's IPageModelCoreMethods: page-model navigation on the page's Forms INavigation.
using System.Threading.Tasks;
using Xamarin.Forms;

namespace FreshMvvm
{
    public interface IPageModelCoreMethods
    {
        Task PushPageModel<T>(object data, bool modal = false, bool animate = true) where T : FreshBasePageModel;
        Task PushPageModel<T>(bool animate = true) where T : FreshBasePageModel;
        Task PopPageModel(bool modal = false, bool animate = true);
        Task PopToRoot(bool animate);
    }

    class PageModelCoreMethods : IPageModelCoreMethods
    {
        readonly Page _page;

        public PageModelCoreMethods(Page page)
        {
            _page = page;
        }

        // A page outside any NavigationPage (the menu of a flyout page) pushes onto the detail, as FreshMvvm's master-detail container does.
        INavigation Navigation
        {
            get
            {
                for (Element e = _page; e != null && !(e is NavigationPage); e = e.Parent)
                {
                    if (e is FlyoutPage flyout && flyout.Detail is NavigationPage detail)
                    {
                        return detail.Navigation;
                    }
                }
                return _page.Navigation;
            }
        }

        public async Task PushPageModel<T>(object data, bool modal = false, bool animate = true) where T : FreshBasePageModel
        {
            var page = FreshPageModelResolver.ResolvePageModel<T>(data);
            if (modal)
            {
                var container = new NavigationPage(page);
                ((T)page.BindingContext).WatchPopped(container);
                await _page.Navigation.PushModalAsync(container, animate);
            }
            else
            {
                await Navigation.PushAsync(page, animate);
            }
        }

        public Task PushPageModel<T>(bool animate = true) where T : FreshBasePageModel
        {
            return PushPageModel<T>(null, false, animate);
        }

        /// <summary>
        /// Pops without calling ReverseInit on the page model beneath, and there is no overload
        /// taking data, unlike FreshMvvm, whose PopPageModel with data hands it to that model's
        /// ReverseInit.
        /// </summary>
        public async Task PopPageModel(bool modal = false, bool animate = true)
        {
            if (modal)
            {
                await _page.Navigation.PopModalAsync(animate);
            }
            else
            {
                await _page.Navigation.PopAsync(animate);
            }
        }

        public Task PopToRoot(bool animate)
        {
            return _page.Navigation.PopToRootAsync(animate);
        }
    }
}
