/*
 * Two end-to-end tests on a Device. The first writes an event note with a camera photo and the
 * same photo picked from the gallery. It then checks the resized files, the server data file after
 * an app restart and the note's read-only view. The second checks the pins of a day, the picture
 * gallery with its sketch, and map navigation.
 */
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using SkiaSharp;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Event notes with photos, the house gallery and the maps (jobs 7, 8, 9, 10, 11).
    /// </summary>
    public class NoteTests
    {
        [Fact]
        public void ANoteWithACameraAndAGalleryPhotoIsSavedUploadedAndShownReadOnly()
        {
            using (var device = new Device())
            {
                device.Tap("\"Garden care\"");
                device.Tap("toolbar \"New note\"");
                // Done with an empty title must raise the "Title missing" alert; answer OK
                // dismisses it.
                device.Tap("button \"Done\"");
                Assert.Contains("alert \"Title missing\"", device.Screen);
                device.Run("answer OK");

                device.Type("(Title)", "Gutter loose");
                device.Tap("button \"Take picture\"");
                // Take picture must leave exactly one .jpg under the app's external folder. Single
                // fails on zero or several, and that file is then picked from the gallery.
                var photo = Directory.GetFiles(Path.Combine(device.DataFolder, "external"), "*.jpg", SearchOption.AllDirectories).Single();
                device.Tap("button \"Pick photo\"");
                device.Run($"pick {photo}");
                // Each image line is expected to end in a local file path, taken from its first
                // '/'. SkiaSharp reads each file's header to check it is at most 1000 pixels wide.
                var resized = device.Screen.Split('\n').Where(l => l.Contains(" image ")).Select(l => l.Substring(l.IndexOf('/'))).ToList();
                Assert.Equal(2, resized.Count);
                Assert.All(resized, file => Assert.True(SKCodec.Create(file).Info.Width <= 1000));
                device.Tap("button \"Done\"");
                Assert.Contains("row \"Gutter loose\"", device.Screen);

                device.Stop();
                // After the app restart the server file must already hold the note with both
                // images.
                device.Start();
                var note = JsonNode.Parse(File.ReadAllText(device.ServerData))["EventNotes"].AsArray().Single(n => (string)n["Title"] == "Gutter loose");
                Assert.Equal(105, (int)note["EventId"]);
                Assert.Equal(2, note["Images"].AsArray().Count);

                device.Tap("\"Garden care\"");
                // Exactly one row, so the note is not listed twice after the restart.
                Assert.Single(device.Screen.Split('\n'), l => l.Contains("row \"Gutter loose\""));
                device.Tap("row \"Gutter loose\"");
                Assert.Contains("entry \"Gutter loose\" (Title) (disabled)", device.Screen);
                Assert.StartsWith("! cannot type", device.Type("(Title)", "Gutter fixed"));
                // The server names note pictures note{id}_{n} and prefixes its own host. So note2_
                // means the note got Id 2, one above the highest note Id in the data file.
                Assert.Contains("image http://localhost:5081/images/note2_", device.Screen);
                Assert.DoesNotContain("button \"Done\"", device.Screen);

                device.Run("back");
                device.Run("back");
                device.Run("menu");
                device.Tap("button \"Log off\"");
                device.Run("answer Yes");
                // Log off must empty the Receipts pictures folder; GetFiles would throw if the
                // folder did not exist.
                Assert.Empty(Directory.GetFiles(Path.Combine(device.DataFolder, "external", "Pictures", "Receipts"), "*", SearchOption.AllDirectories));
            }
        }

        [Fact]
        public void GalleryGoesToTheSketchAndTheMapsShowPinsAndNavigate()
        {
            using (var device = new Device())
            {
                // Taps the element numbered three past today's day header; the screen it opens
                // must show three pins.
                device.Run($"tap {device.Number($"header \"{Device.Day(0)}\"") + 3}");
                Assert.Equal(3, device.Screen.Split('\n').Count(l => l.Contains(" pin ")));
                device.Run("back");

                device.Tap("\"Cleaning and meter reading\"");
                device.Tap("button \"Pictures\"");
                Assert.Contains("image http://localhost:5081/images/house1.png", device.Screen);
                Assert.Contains("button \"<\" (disabled)", device.Screen);
                // Tap returns the new screen, so each step of the arrows can be asserted directly:
                // house1, then house4, then back to house1.
                Assert.Contains("image http://localhost:5081/images/house4.png", device.Tap("button \">\""));
                Assert.Contains("image http://localhost:5081/images/house1.png", device.Tap("button \"<\""));
                device.Tap("button \"Go to sketch\"");
                Assert.Contains("image http://localhost:5081/images/sketch1.png", device.Screen);

                device.Run("back");
                device.Tap("toolbar \"Map\"");
                Assert.Contains("pin \"H-101\" \"Strandvejen 12\" 57.7209, 10.5839", device.Screen);
                device.Tap("toolbar \"Navigate\"");
                // Navigate must hand the pin's coordinates to a geo: VIEW intent.
                Assert.Contains("intent android.intent.action.VIEW geo:57.7209,10.5839", device.Screen);
            }
        }
    }
}
