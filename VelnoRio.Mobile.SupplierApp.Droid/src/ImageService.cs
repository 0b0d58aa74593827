/*
 * Writes a downscaled copy of an image file that fits inside a maximum width and height and keeps
 * the aspect ratio. It never overwrites an existing target and does nothing when the source is
 * missing. Images that barely need shrinking are copied byte for byte, and others are re-encoded
 * as PNG or JPEG according to the target's extension.
 */
using System.IO;
using Android.Graphics;
using Xamarin.Forms;
using Math = System.Math;

namespace VelnoRio.Mobile.SupplierApp.Droid
{
	public class ImageService : IImageService
	{
		public void ResizeImage(string sourceFile, string targetFile, float maxWidth, float maxHeight, int compressionQuality)
		{
            if (File.Exists(targetFile))
            {
                return;
            }

            if (!File.Exists(sourceFile))
            {
                return;
            }

			var options = new BitmapFactory.Options
			{
				InJustDecodeBounds = false,
				InPurgeable = true
			};

		    using (var image = BitmapFactory.DecodeFile(sourceFile, options))
		    {
		        if (image != null)
		        {
		            var imageSize = new Size(image.GetBitmapInfo().Width, image.GetBitmapInfo().Height);

		            // The smaller ratio keeps both sides inside the bounds: a 4000x3000 image with
		            // a 1000x1000 limit gives min(0.25, 0.333) = 0.25, so the result is 1000x750.
		            double resizeFactor = Math.Min(maxWidth / imageSize.Width, maxHeight / imageSize.Height);

		            string dir = Path.GetDirectoryName(targetFile);
		            if (!Directory.Exists(dir))
		            {
		                Directory.CreateDirectory(dir);
                    }

		            // Factors above 0.9 skip re-encoding, so an image up to about 11% larger than
		            // the bounds is copied at its original size, and so is any smaller image.
		            if (resizeFactor > 0.9) // image already small enough
		            {
		                File.Copy(sourceFile, targetFile);
		            }
		            else
		            {
		                // The casts truncate, so both sides round down.
		                int width = (int)(resizeFactor * imageSize.Width);
		                int height = (int)(resizeFactor * imageSize.Height);
		                using (Bitmap resizedImage = Bitmap.CreateScaledBitmap(image, width, height, true))
		                {
		                    using (var stream = File.Create(targetFile))
		                    {
		                        // Any name ending in png, in any letter case, gets lossless PNG,
		                        // where the quality of 100 has no effect; compressionQuality
		                        // applies only to JPEG.
		                        if (targetFile.ToLower().EndsWith("png"))
		                        {
		                            resizedImage.Compress(Bitmap.CompressFormat.Png, 100, stream);
		                        }
		                        else
		                        {
		                            resizedImage.Compress(Bitmap.CompressFormat.Jpeg, compressionQuality, stream);
		                        }
		                    }

		                    resizedImage.Recycle();
		                }
		            }

		            image.Recycle();
		        }
		        else
		        {
		            new LogcatLogger().Log($"Image scaling failed: {sourceFile}");
		        }
		    }
        }
	}
}
