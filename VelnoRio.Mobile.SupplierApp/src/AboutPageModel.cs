/*
 * Page model that supplies an assembly name and a version string, both set once in the
 * constructor; each setter raises a change notification only when the new value differs from the
 * stored one.
 */
using FreshMvvm;
using System.Linq;
using Xamarin.Forms;

namespace VelnoRio.Mobile.SupplierApp
{
    public class AboutPageModel : FreshBasePageModel
    {
        private string assembly;
        public string Assembly
        {
            get => assembly;
            set
            {
                if (assembly != value)
                {
                    assembly = value;
                    RaisePropertyChanged();
                }
            }
        }

        private string version;
        public string Version
        {
            get => version;
            set
            {
                if (version != value)
                {
                    version = value;
                    RaisePropertyChanged();
                }
            }
        }

        public AboutPageModel()
        {
            // FullName is comma separated with the simple name first, so the first trimmed part is
            // kept and the rest is dropped.
            var parts = GetType().Assembly.FullName.Split(',').Select(s => s.Trim());
            Assembly = parts.FirstOrDefault();
            // Joins the version name and code with a dot, so name "2.1" and code 7 give
            // "Version=2.1.7".
            Version = $"Version={DependencyService.Get<IBundleData>().GetVersionName()}.{DependencyService.Get<IBundleData>().GetVersionCode()}";
        }
    }
}
