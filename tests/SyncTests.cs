/*
 * Tests drive a simulated device through text commands and check its rendered screen text and the
 * server copy of each task. Each test edits a task on the server with ChangeServerTask and then
 * triggers a sync with a pull, a push or the scheduled job. The order matters, because the server
 * change must exist before the sync that should report it. Assertions cover snack counts, the task
 * list, alerts, the archive and the history. Each device lives in a using block, so it is disposed
 * when its test ends.
 */
using System.Text.Json.Nodes;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Synchronisation and its triggers, offline changes, the archive and the history (jobs 4, 12, 13, 16, 17, 18).
    /// </summary>
    public class SyncTests
    {
        [Fact]
        public void RefreshStoresNewChangedAndRemovedTasksAndTheHistoryListsThem()
        {
            using (var device = new Device())
            {
                // The new device already reports eight new tasks, so a pull right after it, with
                // nothing changed on the server, must say there are no updates.
                Assert.Contains("snack \"8 new task(s)\"", device.Screen);
                // The same value from Number is passed to every pull below.
                var list = device.Number("list");
                Assert.Contains("snack \"No updates\"", device.Run($"pull {list}"));

                // Creating task 109 on the server with a user, a name and a type makes the next
                // pull count one new task and list it.
                device.ChangeServerTask(109, (task, stamp) =>
                {
                    task["EventId"] = 109;
                    task["UserName"] = "anna";
                    task["TaskName"] = "Sauna check";
                    task["TaskTypeId"] = 1;
                });
                Assert.Contains("snack \"1 new task(s)\"", device.Run($"pull {list}"));
                Assert.Contains("\"Sauna check\"", device.Screen);

                // Only the description changes, so the pull counts an update rather than a new
                // task, and the history later shows the old and new text.
                device.ChangeServerTask(106, (task, stamp) => task["Description"] = "Cleaning and fresh towels.");
                Assert.Contains("snack \"1 updated task(s)\"", device.Run($"pull {list}"));

                // The task is opened and closed before it is taken away, so the check for no alert
                // below covers a task that was viewed but is not open.
                device.Tap("\"Chimney inspection\"");
                device.Run("back");
                device.ChangeServerTask(108, (task, stamp) =>
                {
                    task["UserName"] = "ben";
                    // Moving the task to another user and recording the stamp under UnassignedFrom
                    // makes the next pull count it as removed and drop it from the list.
                    task["UnassignedFrom"] = new JsonObject { ["anna"] = stamp };
                });
                Assert.Contains("snack \"1 removed task(s)\"", device.Run($"pull {list}"));
                Assert.DoesNotContain("alert", device.Screen);
                Assert.DoesNotContain("Chimney inspection", device.Screen);

                // History must hold one entry for each change the pulls above reported: the update
                // with its old -> new description, the assignment and the unassignment.
                device.Run("menu");
                device.Tap("\"History\"");
                Assert.Contains("\"Task Final cleaning at H-103 updated\" | \"Description: Cleaning between bookings. -> Cleaning and fresh towels.\"", device.Screen);
                Assert.Contains("\"Task Sauna check at H-103 assigned\"", device.Screen);
                Assert.Contains("\"Task Chimney inspection at H-102 unassigned\"", device.Screen);
            }
        }

        [Fact]
        public void AnOpenTaskTakenAwayByTheScheduledJobShowsAnAlertAndReturnsToTheList()
        {
            using (var device = new Device())
            {
                device.Tap("\"Final cleaning\"");
                Assert.StartsWith("--- H-103 ---", device.Screen);
                // With nothing changed on the server, the scheduled job shows no snack.
                Assert.DoesNotContain("snack", device.Run("job"));

                // Task 106 is still open on screen when it is taken away, so the job must raise an
                // alert instead of a snack.
                device.ChangeServerTask(106, (task, stamp) =>
                {
                    task["UserName"] = "ben";
                    task["UnassignedFrom"] = new JsonObject { ["anna"] = stamp };
                });
                device.Run("job");

                Assert.Contains("alert \"Task removed\" \"This task is no longer assigned to you.\"", device.Screen);
                // Answering OK leaves the details and returns to the list, which no longer holds
                // the task.
                Assert.StartsWith("--- Tasks ---", device.Run("answer OK"));
                Assert.DoesNotContain("Cleaning between bookings", device.Screen);
            }
        }

        [Fact]
        public void APushSyncsAtOnce()
        {
            using (var device = new Device())
            {
                device.ChangeServerTask(106, (task, stamp) => task["TaskName"] = "Deep cleaning");
                // No pull is run, so the snack and the new name show that a push alone syncs.
                device.Run("push");

                Assert.Contains("snack \"1 updated task(s)\"", device.Screen);
                Assert.Contains("\"Deep cleaning\"", device.Screen);
            }
        }

        [Fact]
        public void AStatusChangeMadeOfflineIsSentWithTheNextSync()
        {
            using (var device = new Device())
            {
                device.Run("network off");
                // The element two after the task's row accepts it. The screen shows Accepted while
                // the server still holds status 2, because the network is off.
                device.Run($"tap {device.Number("Chimney inspection") + 2}");

                Assert.Contains("\"Chimney inspection\" | \"Any time\" | \"0:45\" | \"Accepted\"", device.Screen);
                Assert.Equal(2, (int)device.ServerTask(108)["TaskStatus"]);

                device.Run("network on");
                // One pull after the network comes back sends the stored change, so the server
                // status becomes 3.
                device.Run($"pull {device.Number("list")}");
                Assert.Equal(3, (int)device.ServerTask(108)["TaskStatus"]);
            }
        }

        [Fact]
        public void ArchiveListsYesterdaysDoneAndRejectedTasks()
        {
            using (var device = new Device())
            {
                device.Run("menu");
                device.Tap("\"Archive\"");

                // The archive must show the rejected Window repair and a done Final cleaning but
                // not Garden care, which the task list shows under Day(0).
                Assert.Matches("\"\\* x Window repair\" .* \"Rejected\"", device.Screen);
                Assert.Matches("\"Final cleaning\" .* \"Done\"", device.Screen);
                Assert.DoesNotContain("Garden care", device.Screen);
            }
        }
    }
}
