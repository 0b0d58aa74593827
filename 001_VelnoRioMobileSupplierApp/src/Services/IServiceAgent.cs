namespace VelnoRio.Mobile.SupplierApp.Services
{
    /// <summary>
    /// Registers services; the first flag is passed through with each one.
    /// </summary>
    public interface IServiceAgent
    {
        void Subscribe(IService service, bool first);
    }
}
