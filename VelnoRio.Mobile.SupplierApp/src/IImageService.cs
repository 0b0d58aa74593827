/*
 * Writes a resized copy of an image within size limits at a given compression quality.
 */
namespace VelnoRio.Mobile.SupplierApp
{
    public interface IImageService
    {
        void ResizeImage(string sourceFile, string targetFile, float maxWidth, float maxHeight, int compressionQuality);
    }
}
