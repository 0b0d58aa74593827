// Stand-in for FreshMvvm's FreshPageModelResolver: builds the page model through FreshIOC and the page named after it.
using System;
using Xamarin.Forms;

namespace FreshMvvm
{
    public static class FreshPageModelResolver
    {
        public static Page ResolvePageModel<T>(object initData) where T : FreshBasePageModel
        {
            var pageModel = FreshIOC.Container.Resolve<T>();
            var pageName = typeof(T).AssemblyQualifiedName.Replace("PageModel", "Page").Replace("ViewModel", "Page");
            var pageType = Type.GetType(pageName) ?? throw new InvalidOperationException($"No page found for {typeof(T).FullName}");
            var page = (Page)FreshIOC.Container.Resolve(pageType);
            pageModel.CurrentPage = page;
            pageModel.CoreMethods = new PageModelCoreMethods(page);
            pageModel.WireEvents(page);
            pageModel.Init(initData);
            page.BindingContext = pageModel;
            return page;
        }
    }
}
