/*
 * Asynchronously returns the path of a picked image as a string.
 */
using System.Threading.Tasks;

namespace VelnoRio.Mobile.SupplierApp
{
    public interface IPhotoPickerService
    {
        Task<string> GetImagePathAsync();
    }
}
