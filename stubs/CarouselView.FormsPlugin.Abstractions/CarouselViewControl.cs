// Stand-in for the CarouselView.FormsPlugin carousel: shows the ItemTemplate's content for the item at Position,
// with < and > buttons beside it when ShowArrows is set.
using System.Collections;
using System.Collections.Specialized;
using System.Linq;
using Xamarin.Forms;

namespace CarouselView.FormsPlugin.Abstractions
{
    public enum CarouselViewOrientation
    {
        Horizontal,
        Vertical
    }

    /// <summary>
    /// Unlike the plugin's carousel, which builds a view per item and lets the user swipe between
    /// them, this stub holds only the current item's view and changes Position only through its two
    /// buttons.
    /// </summary>
    public class CarouselViewControl : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(CarouselViewControl), null, propertyChanged: OnItemsSourceChanged);

        public static readonly BindableProperty PositionProperty = BindableProperty.Create(nameof(Position), typeof(int), typeof(CarouselViewControl), 0, BindingMode.TwoWay, propertyChanged: (b, o, n) => ((CarouselViewControl)b).Show());

        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(CarouselViewControl), null, propertyChanged: (b, o, n) => ((CarouselViewControl)b).Show());

        public static readonly BindableProperty ShowArrowsProperty = BindableProperty.Create(nameof(ShowArrows), typeof(bool), typeof(CarouselViewControl), false);

        /// <summary>
        /// Orientation is stored but never read here, so the layout is the same either way, while
        /// the plugin's carousel scrolls along it.
        /// </summary>
        public static readonly BindableProperty OrientationProperty = BindableProperty.Create(nameof(Orientation), typeof(CarouselViewOrientation), typeof(CarouselViewControl), CarouselViewOrientation.Horizontal);

        object _shownItem;

        DataTemplate _shownTemplate;

        readonly Button _back = new Button { Text = "<" };

        readonly Button _next = new Button { Text = ">" };

        public CarouselViewControl()
        {
            _back.Clicked += (s, e) => Position--;
            _next.Clicked += (s, e) => Position++;
        }

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public int Position
        {
            get => (int)GetValue(PositionProperty);
            set => SetValue(PositionProperty, value);
        }

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        public bool ShowArrows
        {
            get => (bool)GetValue(ShowArrowsProperty);
            set => SetValue(ShowArrowsProperty, value);
        }

        public CarouselViewOrientation Orientation
        {
            get => (CarouselViewOrientation)GetValue(OrientationProperty);
            set => SetValue(OrientationProperty, value);
        }

        static void OnItemsSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var carousel = (CarouselViewControl)bindable;
            if (oldValue is INotifyCollectionChanged oldCollection)
            {
                oldCollection.CollectionChanged -= carousel.OnCollectionChanged;
            }
            if (newValue is INotifyCollectionChanged newCollection)
            {
                newCollection.CollectionChanged += carousel.OnCollectionChanged;
            }
            carousel.Show();
        }

        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Show();
        }

        // Rebuilds the content when the item at Position or the template changed.
        void Show()
        {
            _back.IsEnabled = Position > 0;
            _next.IsEnabled = Position < (ItemsSource?.Cast<object>().Count() ?? 0) - 1;
            var item = ItemsSource?.Cast<object>().ElementAtOrDefault(Position);
            if (item == _shownItem && ItemTemplate == _shownTemplate)
            {
                return;
            }
            _shownItem = item;
            _shownTemplate = ItemTemplate;
            var template = ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, this) : ItemTemplate;
            var view = item == null ? null : template?.CreateContent() as View;
            if (view != null)
            {
                view.BindingContext = item;
            }
            Content = ShowArrows && view != null ? new StackLayout { Orientation = StackOrientation.Horizontal, Children = { _back, view, _next } } : view;
        }
    }
}
