/*
 * Stores per-environment settings. The environment name, user name, token and push registration id
 * are saved together and read back one by one, alongside an archive timestamp and a pictures
 * storage location.
 */
namespace VelnoRio.Mobile.SupplierApp
{
    public interface ISettingsStore
    {
        string GetEnvironmentName();

        string GetPushRegistrationId();

        string GetUserName();

        string GetUserToken();

        string GetLastArchivedTimeStamp();
        void SetLastArchivedTimeStamp(string timeStamp);

        void RemoveEnvironmentSettings();

        void SaveEnvironmentSettings(string environment, string userName, string userToken, string pushRegistrationId);

        string GetPicturesStorage();
    }
}
