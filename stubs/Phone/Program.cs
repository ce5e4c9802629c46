// Stand-in for the phone: starts the app on the headless platform and shows it as text. Each
// screen is printed after a command and whenever it changes by itself; commands come from
// standard input. Start: SMARTSENSOR_SERVER=http://127.0.0.1:5080/ dotnet run --project stubs/Phone
using System;
using System.Threading;
using SmartSensor.Phone;

Phone phone = new Phone();
string lastScreen = null;
phone.Platform.UriOpened += uri => Console.WriteLine($"(the phone opens {uri})");
phone.Platform.Idle += () =>
{
    string screen = phone.Screen.Render();
    if (screen != lastScreen)
    {
        Console.WriteLine(screen);
        lastScreen = screen;
    }
};
new Thread(() =>
{
    string line;
    while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
    {
        string command = line;
        phone.Platform.BeginInvokeOnMainThread(() =>
        {
            string reply = phone.Screen.Execute(command);
            if (reply != null)
            {
                Console.WriteLine(reply);
            }
            lastScreen = null;
        });
    }
    phone.Dispose();
}) { IsBackground = true }.Start();
Console.WriteLine(Screen.Help);
phone.Start();
phone.Platform.Run();
