/*
 * Builds a master-detail root whose menu lists the pages added to it. Init creates the menu page
 * and must run before AddPage. Each AddPage registers a navigation page under its title, and the
 * menu's selection event later uses that title to swap the detail.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using FreshMvvm;
using Xamarin.Forms;

namespace VelnoRio.Mobile.SupplierApp
{
    /// <summary>
    /// Master-detail root: the menu page of TMenu as master and one navigation page per added page
    /// model as detail, switched by the menu's MenuItemSelected. Titles are resource keys.
    /// </summary>
    public class MasterDetailNavigationContainer<TMenu> : MasterDetailPage where TMenu : FreshBasePageModel, IMenuPageModel
    {
        private readonly Dictionary<string, Page> pages = new Dictionary<string, Page>();
        private IMenuPageModel menu;

        public void Init(string menuTitle, string menuIcon)
        {
            var menuPage = FreshPageModelResolver.ResolvePageModel<TMenu>(null);
            menuPage.Title = menuTitle;
            menuPage.IconImageSource = menuIcon;
            // The menu's page model, whose Pages and selection event the container drives.
            menu = (IMenuPageModel)menuPage.BindingContext;
            menu.Pages = new ObservableCollection<IMenuPageItemModel>();
            menu.MenuItemSelected += (sender, e) =>
            {
                // A title that was never added throws KeyNotFoundException.
                Detail = pages[e.Title];
                // Closes the menu after a choice.
                IsPresented = false;
            };
            Master = menuPage;
        }

        public void AddPage<TPageModel>(string title, string icon) where TPageModel : FreshBasePageModel
        {
            var page = new NavigationPage(FreshPageModelResolver.ResolvePageModel<TPageModel>(null));
            // Titles must be unique; adding the same one twice throws.
            pages.Add(title, page);
            menu.Pages.Add(new MenuPageItemModel { Title = title, ImageResourceName = icon });
            // The first added page is the one shown at start.
            if (Detail == null)
                Detail = page;
        }
    }

    /// <summary>
    /// One menu row; both properties notify, so a bound row updates when they change.
    /// </summary>
    public class MenuPageItemModel : BaseViewModel, IMenuPageItemModel
    {
        private string title;
        private string imageResourceName;

        public string Title
        {
            get => title;
            set
            {
                title = value;
                RaisePropertyChanged();
            }
        }

        public string ImageResourceName
        {
            get => imageResourceName;
            set
            {
                imageResourceName = value;
                RaisePropertyChanged();
            }
        }
    }
}
