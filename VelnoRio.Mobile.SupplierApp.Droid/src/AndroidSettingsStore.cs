/*
 * Persists environment, login, push-registration and archive-timestamp strings in one private
 * Android SharedPreferences file, and reads each key back as null when it is absent. Save writes
 * four keys in one editor, and Remove clears those four plus the archive timestamp in one editor.
 * Each editor is committed synchronously, so its keys change together. Also returns the
 * app-specific external pictures directory.
 */
using Android.Content;
using Android.OS;
using Application = Android.App.Application;

namespace VelnoRio.Mobile.SupplierApp.Droid
{
    internal class AndroidSettingsStore : ISettingsStore
    {
        /// <summary>
        /// Every read and write goes through this one file name; a different name would read a
        /// separate file that has none of the stored values.
        /// </summary>
        private const string PREFS_NAME = "SharedPreferences";

        public string GetEnvironmentName() => InternalGetSetting("environment");

        public string GetPushRegistrationId() => InternalGetSetting("pushRegistrationId");

        public string GetUserToken() => InternalGetSetting("userToken");

        public string GetUserName() => InternalGetSetting("userName");

        /// <summary>
        /// Also clears archivedTimestamp, which SaveEnvironmentSettings never writes, so an
        /// environment switch starts with no archive time.
        /// </summary>
        public void RemoveEnvironmentSettings()
        {
            GetSharedPreferences().Edit()
                .Remove("environment")
                .Remove("pushRegistrationId")
                .Remove("userToken")
                .Remove("userName")
                .Remove("archivedTimestamp")
                .Commit();
        }

        public void SaveEnvironmentSettings(string environment, string userName, string userToken, string pushRegistrationId)
        {
            GetSharedPreferences().Edit()
                .PutString("environment", environment)
                .PutString("pushRegistrationId", pushRegistrationId)
                .PutString("userToken", userToken)
                .PutString("userName", userName)
                .Commit();
        }

        /// <summary>
        /// GetExternalFilesDir returns null when shared storage is unavailable, and reading Path
        /// then throws.
        /// </summary>
        public string GetPicturesStorage() => Application.Context.GetExternalFilesDir(Environment.DirectoryPictures).Path;

        public string GetLastArchivedTimeStamp() => InternalGetSetting("archivedTimestamp");

        public void SetLastArchivedTimeStamp(string timeStamp)
        {
            // Both branches leave timeStamp stored, because Android applies an editor's removals
            // before its puts on commit, so Remove followed by PutString still ends with the new
            // value.
            if (string.IsNullOrEmpty(GetLastArchivedTimeStamp()))
            {
                GetSharedPreferences().Edit().PutString("archivedTimestamp", timeStamp).Commit();
            }
            else
            {
                GetSharedPreferences().Edit()
                    .Remove("archivedTimestamp")
                    .PutString("archivedTimestamp", timeStamp)
                    .Commit();
            }
        }

        private string InternalGetSetting(string settingKey) => GetSharedPreferences().GetString(settingKey, null);

        private ISharedPreferences GetSharedPreferences() => Application.Context.GetSharedPreferences(PREFS_NAME, FileCreationMode.Private);
    }
}
