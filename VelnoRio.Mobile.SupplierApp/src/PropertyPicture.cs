/*
 * SQLite row for one picture of a property. The copy constructor reassigns the picture to another
 * property, and Picture wraps Uri in a Xamarin.Forms Image.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace VelnoRio.Mobile.SupplierApp
{
    public class PropertyPicture
    {
        [SQLite.PrimaryKey]
        public Guid Id { get; set; }

        public Guid PropertyId { get; set; }

        public int Order { get; set; }

        public string Uri { get; set; }

        public string Category { get; set; }

        public PropertyPicture()
        {

        }

        public PropertyPicture(PropertyPicture picture, Guid propertyId)
        {
            Id = picture.Id;
            Order = picture.Order;
            Uri = picture.Uri;
            Category = picture.Category;
            PropertyId = propertyId;
        }

        public Image Picture()
        {
            // If Uri is not absolute, uri stays null and the image gets no source.
            System.Uri.TryCreate(Uri, UriKind.Absolute, out var uri);

            // Task<ImageSource> binds to System.Threading.Tasks because this namespace's own Task
            // class is not generic. Reading Result blocks until the delegate has run.
            var t = Task<ImageSource>
                .Factory
                .StartNew(() => uri == null ? null : ImageSource.FromUri(uri));

            return new Image() { Source = t.Result };
        }
    }
}
