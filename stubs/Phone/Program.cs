// Stands in for the phone: it launches the app, passes on the user's taps and drags, runs the
// scheduled background agent and shows the pinned tiles, as commands read from standard input
// ask. Its calendar is the file named on the command line.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using Calendr.Ui;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Scheduler;
using Microsoft.Phone.Shell;
using Microsoft.Phone.UserData;

const string Commands = "commands: start, screen, slide N, tap TEXT, agent, tiles, quit";
var manifest = XElement.Load(Path.Combine(AppContext.BaseDirectory, "Properties", "WMAppManifest.xml")).Descendants();
foreach (var fields in File.ReadAllLines(args[0]).Where(l => l.Trim() != "").Select(l => l.Split(';')))
{
    Appointments.Calendar.Add(new Appointment { StartTime = Time(fields[0]), EndTime = Time(fields[1]), Subject = fields[2], Location = fields[3] });
}

App app = null;
for (string input; (input = Console.ReadLine()) != null && input != "quit";)
{
    var command = input.Split(' ', 2);
    var text = command.Length > 1 ? command[1] : null;
    var page = app?.RootFrame.Content as PhoneApplicationPage;
    if (page == null && command[0] is "screen" or "slide" or "tap")
    {
        Console.WriteLine("The app is not started.");
        continue;
    }
    switch (command[0])
    {
        case "start":
            app = new App();
            PhoneApplicationService.Current.Launch();
            app.RootFrame.Navigate(new Uri("/" + Manifest("DefaultTask", "NavigationPage"), UriKind.Relative));
            break;
        case "screen":
            foreach (var element in Elements(page.Content))
            {
                if (element is TextBlock block)
                    Console.WriteLine(block.Text);
                else if (element is Slider slider)
                    Console.WriteLine($"slider: {slider.Value} ({slider.Minimum} to {slider.Maximum})");
            }
            foreach (var button in page.ApplicationBar.Buttons)
            {
                var there = File.Exists(AppContext.BaseDirectory + button.IconUri) ? "there" : "missing";
                Console.WriteLine($"[{button.Text}] icon {button.IconUri} ({there})");
            }
            break;
        case "slide" when double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var value):
            Elements(page.Content).OfType<Slider>().First().Drag(value);
            break;
        case "tap" when page.ApplicationBar.Buttons.FirstOrDefault(b => b.Text == text) is ApplicationBarIconButton tapped:
            tapped.Tap();
            break;
        // The phone runs a periodic task's agent by itself, roughly every 30 minutes and in a
        // separate process. Here the agent runs only when this command asks, at once, inside this
        // process, and only for the first periodic task found.
        case "agent":
            var task = ScheduledActionService.GetActions<PeriodicTask>().FirstOrDefault();
            if (task == null)
            {
                Console.WriteLine("No task is scheduled.");
                break;
            }
            var type = Assembly.Load(Manifest("BackgroundServiceAgent", "Source")).GetType(Manifest("BackgroundServiceAgent", "Type"));
            ((ScheduledTaskAgent)Activator.CreateInstance(type)).Invoke(task, () => Console.WriteLine($"{task.Name}: NotifyComplete"));
            break;
        case "tiles":
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                foreach (var tile in ShellTile.ActiveTiles)
                {
                    var image = tile.Data.BackgroundImage;
                    var copy = image == null ? "no image" : Path.GetFileName(image.AbsolutePath);
                    if (image != null)
                    {
                        using var source = store.OpenFile(image.AbsolutePath.TrimStart('/'), FileMode.Open);
                        using var target = File.Create(copy);
                        source.CopyTo(target);
                    }
                    Console.WriteLine($"{tile.Data.Title} -> {tile.NavigationUri}: {copy}");
                }
            }
            break;
        default:
            Console.WriteLine(Commands);
            break;
    }
}
PhoneApplicationService.Current?.Close();

DateTime Time(string text) => DateTime.ParseExact(text.Trim(), "yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);

string Manifest(string element, string attribute) => manifest.First(e => e.Name.LocalName == element).Attribute(attribute).Value;

IEnumerable<UIElement> Elements(UIElement element) =>
    new[] { element }.Concat(element is Panel panel ? panel.Children.SelectMany(Elements) : Enumerable.Empty<UIElement>());
