namespace VelnoRio.Mobile.SupplierApp
{
    /// <summary>
    /// Platform hook to exit the application.
    /// </summary>
    public interface IApplicationControl
    {
        // Exits the application
        void Exit();
    }
}
