// Stand-in for the Android host: boots the device stand-in on a data folder, launches the app's MainLauncher activity
// and hands each line of standard input to the screen as a command, printing the screen after each.
using System;
using System.IO;
using System.Reflection;
using Android.StandIn;

var at = Array.IndexOf(args, "--data");
Phone.Boot(at >= 0 ? args[at + 1] : Path.Combine(Path.GetTempPath(), "velnorio-device"));
Console.Write(Phone.Launch(Assembly.Load("VelnoRio.Mobile.SupplierApp.Droid")));
string line;
// With redirected input (a script or a test) each screen ends with a line "$" and each command is echoed.
while (EndScreen() && (line = Console.ReadLine()) != null && line.Trim() != "quit")
{
    if (Console.IsInputRedirected)
    {
        Console.WriteLine("> " + line);
    }
    Console.Write(Screen.Run(line));
}

static bool EndScreen()
{
    if (Console.IsInputRedirected)
    {
        Console.WriteLine("$");
    }
    return true;
}
