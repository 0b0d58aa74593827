namespace VelnoRio.Mobile.SupplierApp
{
    public static class DevelopmentHelper
    {
        /// <summary>
        /// Picture addresses come from the server of the environment logged in to, which serves
        /// them itself, so the path is used as it is.
        /// </summary>
        public static string ToProductionPath(string path) => path;
    }
}
