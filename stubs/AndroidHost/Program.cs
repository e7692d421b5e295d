// Does the device's part, as a tap on the app's icon does: starts the activity marked
// MainLauncher on the Android stand-in, runs its main loop and prints the page on screen each
// time its visible text changes. At the end of input, or on an interrupt, the app leaves the
// screen and goes to sleep, as Android sends it.
using System;
using System.Reflection;
using System.Threading;
using StandIn;

var leave = new Action(() =>
{
    Phone.Leave();
    Phone.Loop.Quit();
});
Console.CancelKeyPress += (s, e) =>
{
    e.Cancel = true;
    Phone.Loop.Post(leave);
};
new Thread(() =>
{
    while (Console.In.ReadLine() != null)
    {
    }
    Phone.Loop.Post(leave);
}) { IsBackground = true }.Start();

string shown = null;
Phone.Loop.Post(() =>
{
    Phone.Launch(Assembly.Load("FlightStatusApp.Droid"));
    Phone.Loop.StartTimer(TimeSpan.FromMilliseconds(250), () =>
    {
        string text = Phone.VisibleText();
        if (text != shown)
        {
            shown = text;
            Console.WriteLine("-----");
            Console.Write(text);
            Console.Out.Flush();
        }
        return true;
    });
});
Phone.Loop.Run();
