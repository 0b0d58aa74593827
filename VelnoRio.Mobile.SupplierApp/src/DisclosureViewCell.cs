/*
 * An empty ViewCell subtype that adds no behaviour, only a distinct type.
 */
using Xamarin.Forms;

namespace VelnoRio.Mobile.SupplierApp
{
    public class DisclosureViewCell : ViewCell
    {
        public DisclosureViewCell()
        {
        }
    }
}
