/*
 * Opens the system chooser for any image type and returns a task that MainActivity completes in
 * OnActivityResult with the picked file path, or with null on cancel. Each call replaces the
 * completion source, so an earlier unfinished task is never completed.
 */
using System.Threading.Tasks;
using Android.Content;

namespace VelnoRio.Mobile.SupplierApp.Droid
{
    public class PhotoPickerService : IPhotoPickerService
    {
        public Task<string> GetImagePathAsync()
        {
            var intent = new Intent();
            intent.SetType("image/*");
            intent.SetAction(Intent.ActionGetContent);

            MainActivity.Instance.StartActivityForResult(
                Intent.CreateChooser(intent, "Select Picture"),
                MainActivity.PickImageId);


            MainActivity.Instance.PickImageTaskCompletionSource = new TaskCompletionSource<string>();

            return MainActivity.Instance.PickImageTaskCompletionSource.Task;
        }
    }
}
