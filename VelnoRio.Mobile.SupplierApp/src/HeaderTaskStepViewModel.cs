/*
 * A step that only shows a heading text. It always counts as done, and setting Done does nothing.
 */
namespace VelnoRio.Mobile.SupplierApp
{
    public class HeaderTaskStepViewModel : TaskStepViewModel
    {
        private string _header;
        public HeaderTaskStepViewModel(string header)
        {
            this._header = header;
        }

        public override bool Done
        {
            get
            {
                return true;
            }
            set
            {

            }
        }

        public override string Name => _header;
    }
}
