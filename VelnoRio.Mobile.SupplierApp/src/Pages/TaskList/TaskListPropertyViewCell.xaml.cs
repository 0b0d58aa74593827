/*
 * A list cell whose layout is built from compiled XAML in its constructor. It exposes BaseContext,
 * a one-way bindable property with a null default that bindings can set on each cell.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static VelnoRio.Mobile.SupplierApp.App;

namespace VelnoRio.Mobile.SupplierApp.Pages.TaskList
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TaskListPropertyViewCell : ViewCell
    {
        public static readonly BindableProperty BaseContextProperty =
            BindableProperty.Create("BaseContext", typeof(object), typeof(TaskListPropertyViewCell), null, BindingMode.OneWay, null, OnBaseContextPropertyChanged);

        public object BaseContext
        {
            get => GetValue(BaseContextProperty);
            set => SetValue(BaseContextProperty, value);
        }

        public TaskListPropertyViewCell()
        {
            InitializeComponent();
        }

        private static void OnBaseContextPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // Null values and unchanged references are ignored; any other new value is written
            // back to the cell's own BaseContext.
            if (newValue != oldValue && newValue != null)
                (bindable as TaskListPropertyViewCell).BaseContext = newValue;
        }
    }
}
