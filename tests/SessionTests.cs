/*
 * End-to-end tests of the session, each on a fresh Device. They cover the first page, a wrong then
 * a right password, keeping the login over an app restart, the menu pages and debug log, log off
 * with its confirmation, and the login page offered after the server forgets the token. Each
 * page's screen starts with a "--- name ---" line, which most assertions check.
 */
using Xunit;

namespace Tests
{
    /// <summary>
    /// Start, log in, menu, log off and re-login (jobs 1, 2, 14, 15, 19, 20, 21).
    /// </summary>
    public class SessionTests
    {
        [Fact]
        public void StartsOnTheLoginPageAndKeepsTheSessionOverARestart()
        {
            // No automatic login, so the first screen must be the login page.
            using (var device = new Device(logIn: false))
            {
                Assert.StartsWith("--- Log in ---", device.Screen);

                device.LogIn("anna@@@test", "secret1");
                // Only the app restarts; the server still knows the token, and the Tasks page is
                // expected without a new login.
                device.Stop();
                device.Start();

                Assert.StartsWith("--- Tasks ---", device.Screen);
                Assert.Contains("Garden care", device.Screen);
            }
        }

        [Fact]
        public void LogInRefusesAWrongPasswordThenOpensTheTestEnvironment()
        {
            using (var device = new Device(logIn: false))
            {
                device.LogIn("anna@@@test", "wrong");
                Assert.Contains("alert \"Login failed\" \"Wrong user name or password.\"", device.Screen);
                device.Run("answer OK");
                Assert.StartsWith("--- Log in ---", device.Screen);

                // Only the password is typed again: the user name from the failed attempt must
                // still be in its entry.
                device.Type("(Password)", "secret1");
                device.Tap("button \"Log in\"");

                Assert.StartsWith("--- Tasks ---", device.Screen);
                Assert.Contains("snack \"8 new task(s)\"", device.Screen);
                Assert.Contains("\"environment\":\"test\"", device.Settings);
                // The login used "anna@@@test", yet the stored settings must hold environment
                // "test" and userName "anna".
                Assert.Contains("\"userName\":\"anna\"", device.Settings);
            }
        }

        [Fact]
        public void MenuOpensEachPageAndTheLogoOpensTheDebugLog()
        {
            using (var device = new Device())
            {
                device.Run("menu");
                device.Tap("\"Archive\"");
                Assert.StartsWith("--- Archive ---", device.Screen);
                device.Run("menu");
                device.Tap("\"History\"");
                Assert.StartsWith("--- History ---", device.Screen);
                device.Run("menu");
                device.Tap("\"About\"");
                Assert.Contains("\"VelnoRio.Mobile.SupplierApp\"", device.Screen);
                Assert.Contains("\"Version=1.0.1\"", device.Screen);

                device.Run("menu");
                // Tapping the logo must lead to the DEBUG Log page on the next menu; Activate
                // turns it on before the sync below.
                device.Tap("image Logo.png");
                device.Run("menu");
                Assert.StartsWith("--- DEBUG Log ---", device.Screen);
                device.Tap("\"Activate\"");
                device.Run("back");
                device.Run("menu");
                device.Tap("\"Tasks\"");
                // Pulling the task list starts a sync, whose steps must then appear in the debug
                // log.
                device.Run($"pull {device.Number("list")}");
                device.Run("menu");
                device.Tap("image Logo.png");
                device.Run("menu");
                Assert.Contains("SynchronizeAsyncDebugLog", device.Screen);
                Assert.Contains("Sync_SynchronizationService", device.Screen);

                device.Tap("\"Clear\"");
                Assert.DoesNotContain("SynchronizeAsyncDebugLog", device.Screen);
            }
        }

        [Fact]
        public void LogOffAsksThenEndsTheSession()
        {
            using (var device = new Device())
            {
                device.Run("menu");
                device.Tap("button \"Log off\"");
                // No keeps the session and the Tasks page.
                device.Run("answer No");
                Assert.StartsWith("--- Tasks ---", device.Screen);

                device.Run("menu");
                device.Tap("button \"Log off\"");
                device.Run("answer Yes");

                Assert.StartsWith("--- Log in ---", device.Screen);
                // Log off must leave the settings file as an empty JSON object, and a new login
                // must fetch the tasks again.
                Assert.Equal("{}", device.Settings);
                device.LogIn("anna@@@test", "secret1");
                Assert.Contains("snack \"8 new task(s)\"", device.Screen);
            }
        }

        [Fact]
        public void AnExpiredLoginOffersTheLoginPagePrefilled()
        {
            using (var device = new Device())
            {
                // A restarted ServerApp has an empty token table, so the app's saved bearer token
                // gets 401 Unauthorized on the next sync.
                device.StopServer();
                device.StartServer();

                device.Run($"pull {device.Number("list")}");
                Assert.Contains("snack \"Your login has expired\" [Log in]", device.Screen);
                device.Run("snack");

                Assert.StartsWith("--- Log in ---", device.Screen);
                // The login page comes prefilled with the last user name.
                Assert.Contains("entry \"anna@@@test\" (User name)", device.Screen);
            }
        }
    }
}
