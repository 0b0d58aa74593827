/*
 * Reads the installed package's version name and version code from the PackageManager, and caches
 * the application context on first use.
 */
using Android.Content;
using Android.Content.PM;

namespace VelnoRio.Mobile.SupplierApp.Droid
{
	public class BundleData : IBundleData
	{
        private Context context;

        private Context Context { get => context ?? (context = Android.App.Application.Context); }

        public string GetVersionName()
		{
            // Reading the Context property first fills the field, so the later bare
            // context.PackageName is not null.
            return Context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionName;
        }

		public string GetVersionCode()
		{
            return Context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionCode.ToString();
        }
    }
}
