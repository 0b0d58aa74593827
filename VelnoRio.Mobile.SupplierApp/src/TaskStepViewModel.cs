/*
 * Base for task step rows. Each step has a settable Done flag and a display Name.
 */
namespace VelnoRio.Mobile.SupplierApp
{
    public abstract class TaskStepViewModel : BaseViewModel
    {
        public abstract bool Done { get; set; }

        public abstract string Name { get; }        
    }
}
