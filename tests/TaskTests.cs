/*
 * Tests check the task list order, accepting or rejecting everything under a day or house header,
 * a full accept-start-complete flow on the details screen, and rejection of a task the server
 * considers stale. Controls are found with Number, and an offset is added before tapping or
 * typing. Results are checked in the screen text and in TaskStatus on the server. One test edits
 * the server data file before logging in, so that the login sync picks up the change.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The task list, its day and house commands, and the task details (jobs 3, 5, 6).
    /// </summary>
    public class TaskTests
    {
        [Fact]
        public void TaskListShowsDaysWithTheirHousesAndTasksInOrder()
        {
            using (var device = new Device())
            {
                // The regex captures the quoted text of each header or row, skipping an optional
                // house image, which reduces the screen to days, houses and task names in display
                // order.
                var rows = Regex.Matches(device.Screen, "(header|row) (image House.png \\| )?\"([^\"]*)\"").Select(m => m.Groups[3].Value);

                // Days run 0, 1, 5 and 14, each followed by its houses and their tasks; Day(0) has
                // three houses.
                Assert.Equal(new[]
                {
                    Device.Day(0), "H-103, East Coast", "Garden care", "H-102, North Coast", "* x Replace light bulbs", "H-101, North Coast", "Cleaning and meter reading",
                    Device.Day(1), "H-103, East Coast", "Final cleaning",
                    Device.Day(5), "H-101, North Coast", "Final cleaning",
                    Device.Day(14), "H-102, North Coast", "Chimney inspection"
                }, rows);
            }
        }

        [Fact]
        public void AcceptAllOfADayAsksFirstAndRejectAllOfAHouseRejectsOnlyItsOpenTasks()
        {
            using (var device = new Device())
            {
                // The day header's number plus two is the accept-all control. Answering No leaves
                // task 106 at status 2; repeating the tap and answering Yes raises it to 3.
                device.Run($"tap {device.Number($"header \"{Device.Day(1)}\"") + 2}");
                Assert.Contains("alert \"Accept tasks\"", device.Screen);
                device.Run("answer No");
                Assert.Equal(2, (int)device.ServerTask(106)["TaskStatus"]);
                device.Run($"tap {device.Number($"header \"{Device.Day(1)}\"") + 2}");
                device.Run("answer Yes");
                Assert.Equal(3, (int)device.ServerTask(106)["TaskStatus"]);

                // The house header's number plus one is the reject-all control. Confirming sets
                // task 104 to 6, while task 108, the H-102 task under Day(14), keeps status 2.
                device.Run($"tap {device.Number("\"H-102, North Coast\"") + 1}");
                Assert.Contains("alert \"Reject tasks\" \"Reject all open tasks at H-102, North Coast?\"", device.Screen);
                device.Run("answer Yes");

                Assert.Matches("\"\\* x Replace light bulbs\" .* \"Rejected\"", device.Screen);
                Assert.Equal(6, (int)device.ServerTask(104)["TaskStatus"]);
                Assert.Equal(2, (int)device.ServerTask(108)["TaskStatus"]);
            }
        }

        [Fact]
        public void ATaskIsAcceptedStartedTickedReadAndCompleted()
        {
            // Login is deferred so the server data can be edited first.
            using (var device = new Device(logIn: false))
            {
                // The note also has a text in a language the device does not prefer, and the task starts tomorrow.
                var data = JsonNode.Parse(File.ReadAllText(device.ServerData));
                // A note text in a language the device does not prefer is put first, so the hose
                // sentence shown below proves the preferred text is picked.
                data["Properties"][0]["InternalServiceNotes"][0]["LanguageContent"].AsArray()
                    .Insert(0, new JsonObject { ["LanguageId"] = "6f1d0c1e-2b7a-4c3e-9f10-000000000009", ["Content"] = "Slangen ligger i boden." });
                // StartAfter becomes tomorrow 10:00 relative to BaseDate, in sortable "s" format,
                // so starting now must raise the Early start alert.
                data["Tasks"].AsArray().First(t => (int)t["EventId"] == 103)["StartAfter"] = DateTime.Parse((string)data["BaseDate"]).AddDays(1).AddHours(10).ToString("s");
                File.WriteAllText(device.ServerData, data.ToJsonString());
                device.LogIn("anna@@@test", "secret1");

                device.Tap("\"Cleaning and meter reading\"");
                Assert.Contains("\"Key box: 4711\"", device.Screen);
                Assert.Contains("\"The garden hose is stored in the shed.\"", device.Screen);
                Assert.Contains("\"14 days / 6 persons\"", device.Screen);

                device.Tap("button \"Accept\"");
                device.Tap("button \"Start\"");
                Assert.Contains("alert \"Early start\"", device.Screen);
                device.Run("answer Yes");
                // A Late start alert may also appear; it is confirmed when present, so the test
                // passes either way.
                if (device.Screen.Contains("alert \"Late start\""))
                    device.Run("answer Yes");
                Assert.Contains("\"In progress for 0:00\"", device.Screen);
                // Complete stays disabled until the checklist and the meter readings are filled
                // in.
                Assert.Contains("button \"Complete\" (disabled)", device.Screen);

                foreach (var step in new[] { "Clean the oven", "Wipe the fridge", "Change towels" })
                    device.Run($"tap {device.Number(step) + 1}");
                device.Run($"type {device.Number("Water (m³)") + 1} 123.456");
                // Leaving and reopening the task checks that the typed reading was kept.
                device.Run("back");
                device.Tap("\"Cleaning and meter reading\"");
                Assert.Contains("entry \"123.456\"", device.Screen);
                // A non-numeric reading keeps Complete disabled; typing 4567 then enables it.
                device.Run($"type {device.Number("Electricity (kWh)") + 1} abc");
                Assert.Contains("button \"Complete\" (disabled)", device.Screen);
                device.Run($"type {device.Number("Electricity (kWh)") + 1} 4567");
                device.Tap("button \"Complete\"");
                device.Run("answer Yes");

                Assert.Contains("\"Done ", device.Screen);
                var task = device.ServerTask(103);
                Assert.Equal(5, (int)task["TaskStatus"]);
                // The server must hold both readings as decimals, in checklist order.
                Assert.Equal(new[] { 123.456m, 4567m }, task["MeterReadings"].AsArray().Select(r => (decimal)r["Reading"]));
            }
        }

        [Fact]
        public void RejectAsksAndAStaleTaskIsRefusedByTheServer()
        {
            using (var device = new Device())
            {
                device.Tap("\"Chimney inspection\"");
                device.Tap("button \"Reject\"");
                device.Run("answer Yes");
                Assert.Equal(6, (int)device.ServerTask(108)["TaskStatus"]);

                // Changing task 106 on the server without editing a field is enough to make the
                // device's copy stale. Accepting it then brings a Server error, and the server
                // keeps status 2.
                device.ChangeServerTask(106, (task, stamp) => { });
                device.Run("back");
                device.Tap("\"Final cleaning\"");
                device.Tap("button \"Accept\"");

                Assert.Contains("alert \"Server error\"", device.Screen);
                Assert.Equal(2, (int)device.ServerTask(106)["TaskStatus"]);
            }
        }
    }
}
