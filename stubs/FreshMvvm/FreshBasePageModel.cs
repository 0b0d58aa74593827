// Stand-in for FreshMvvm's FreshBasePageModel: the page model base with Init, ReverseInit, ViewIsAppearing and PageWasPopped.
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace FreshMvvm
{
    public abstract class FreshBasePageModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler PageWasPopped;

        public Page CurrentPage { get; set; }

        public IPageModelCoreMethods CoreMethods { get; set; }

        public virtual void Init(object initData)
        {
        }

        public virtual void ReverseInit(object returnedData)
        {
        }

        protected virtual void ViewIsAppearing(object sender, EventArgs e)
        {
        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Only Appearing is hooked here, whereas FreshMvvm also hooks the page's Disappearing
        /// event to a ViewIsDisappearing method, which this stub lacks.
        /// </summary>
        internal void WireEvents(Page page)
        {
            page.Appearing += ViewIsAppearing;
            WatchPopped(page);
        }

        // Raises PageWasPopped when the page leaves its NavigationPage (pop) or its modal NavigationPage leaves the application's modal stack.
        internal void WatchPopped(Element element)
        {
            var parent = element.Parent;
            element.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName != nameof(Element.Parent))
                {
                    return;
                }
                if (element.Parent == null && (parent is NavigationPage || (parent is Application && element is NavigationPage)))
                {
                    PageWasPopped?.Invoke(this, EventArgs.Empty);
                }
                parent = element.Parent;
            };
        }
    }
}
