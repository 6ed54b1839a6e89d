// Stands in for the Windows Phone SDK: the Microsoft.Phone types that the app calls. The phone's
// state (pinned tiles, scheduled tasks, calendar) lives here for as long as the process does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Navigation;
using Microsoft.Phone.Shell;

namespace Microsoft.Phone.Controls
{
    public class PhoneApplicationFrame : FrameworkElement
    {
        public UIElement Content { get; set; }

        public event EventHandler<NavigationEventArgs> Navigated;
        public event EventHandler<NavigationFailedEventArgs> NavigationFailed;

        // Creates the page class whose XAML the path names.
        public bool Navigate(Uri source)
        {
            // On the phone, navigation finishes after Navigate returns. This stub builds the page
            // and raises Navigated and then Loaded before returning, and it reports an unknown
            // page by returning false as well as raising NavigationFailed.
            var assembly = Application.Current.GetType().Assembly;
            var xaml = Xaml.Read(assembly, source);
            var type = xaml == null ? null : assembly.GetType((string)xaml.Attribute(Xaml.X + "Class"));
            if (type == null)
            {
                NavigationFailed?.Invoke(this, new NavigationFailedEventArgs());
                return false;
            }
            var page = (PhoneApplicationPage)Activator.CreateInstance(type);
            Content = page;
            Navigated?.Invoke(this, new NavigationEventArgs());
            page.RaiseLoaded();
            return true;
        }
    }

    public class PhoneApplicationPage : FrameworkElement
    {
        public UIElement Content { get; set; }
        public ApplicationBar ApplicationBar { get; set; }
    }
}

namespace Microsoft.Phone.Shell
{
    public class PhoneApplicationService
    {
        public PhoneApplicationService()
        {
            Current = this;
        }

        public static PhoneApplicationService Current { get; private set; }
        public IdleDetectionMode UserIdleDetectionMode { get; set; }

        public event EventHandler<LaunchingEventArgs> Launching;
        public event EventHandler<ClosingEventArgs> Closing;
        public event EventHandler<ActivatedEventArgs> Activated;
        public event EventHandler<DeactivatedEventArgs> Deactivated;

        // The phone launches and closes the app.
        public void Launch() => Launching?.Invoke(this, new LaunchingEventArgs());
        public void Close() => Closing?.Invoke(this, new ClosingEventArgs());
    }

    public enum IdleDetectionMode { Enabled, Disabled }

    public class LaunchingEventArgs : EventArgs { }

    public class ClosingEventArgs : EventArgs { }

    public class ActivatedEventArgs : EventArgs { }

    public class DeactivatedEventArgs : EventArgs { }

    public class ApplicationBar
    {
        public List<ApplicationBarIconButton> Buttons { get; } = new List<ApplicationBarIconButton>();
    }

    public class ApplicationBarIconButton
    {
        public string Text { get; set; }
        public Uri IconUri { get; set; }

        public event EventHandler Click;

        // The user taps the button.
        public void Tap() => Click?.Invoke(this, EventArgs.Empty);
    }

    public class StandardTileData
    {
        public string Title { get; set; }
        public int? Count { get; set; }
        public Uri BackgroundImage { get; set; }
    }

    /// <summary>
    /// On the phone, ActiveTiles always begins with the app's own tile, whose NavigationUri is "/",
    /// whether or not it is pinned. This stub's list holds only tiles added through Create.
    /// </summary>
    public class ShellTile
    {
        // The tiles pinned so far; a new phone has none.
        public static List<ShellTile> ActiveTiles { get; } = new List<ShellTile>();

        public Uri NavigationUri { get; private set; }
        // What the start screen shows
        public StandardTileData Data { get; } = new StandardTileData();

        public static void Create(Uri navigationUri, StandardTileData initialData)
        {
            if (ActiveTiles.Any(t => t.NavigationUri == navigationUri))
                throw new InvalidOperationException("Tiles can only be created once for each uri.");
            var tile = new ShellTile { NavigationUri = navigationUri };
            tile.Update(initialData);
            ActiveTiles.Add(tile);
        }

        public void Update(StandardTileData data)
        {
            Data.Title = data.Title ?? Data.Title;
            Data.Count = data.Count ?? Data.Count;
            Data.BackgroundImage = data.BackgroundImage ?? Data.BackgroundImage;
        }
    }
}

namespace Microsoft.Phone.Scheduler
{
    public abstract class ScheduledAction
    {
        protected ScheduledAction(string name)
        {
            Name = name;
        }

        public string Name { get; }
        public string Description { get; set; }
    }

    public abstract class ScheduledTask : ScheduledAction
    {
        protected ScheduledTask(string name) : base(name) { }
    }

    public class PeriodicTask : ScheduledTask
    {
        public PeriodicTask(string name) : base(name) { }
    }

    public static class ScheduledActionService
    {
        private static readonly Dictionary<string, ScheduledAction> Actions = new Dictionary<string, ScheduledAction>();

        public static ScheduledAction Find(string name) => Actions.TryGetValue(name, out var action) ? action : null;
        // The user's setting: while background tasks are off for the app, Add refuses its tasks.
        public static bool BackgroundTasksAllowed { get; set; } = true;

        public static void Add(ScheduledAction action)
        {
            if (!BackgroundTasksAllowed)
                throw new InvalidOperationException("Background tasks are turned off for this app.");
            Actions.Add(action.Name, action);
        }
        public static void Remove(string name) => Actions.Remove(name);
        public static IEnumerable<T> GetActions<T>() where T : ScheduledAction => Actions.Values.OfType<T>();
    }

    public abstract class ScheduledTaskAgent
    {
        private Action _completed;

        // The phone runs the agent for a task; completed tells it that the agent called NotifyComplete.
        public void Invoke(ScheduledTask task, Action completed)
        {
            _completed = completed;
            OnInvoke(task);
        }

        protected abstract void OnInvoke(ScheduledTask task);

        protected void NotifyComplete() => _completed();
    }
}

namespace Microsoft.Phone.UserData
{
    public class Appointment
    {
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public string Subject { get; set; }
        public string Location { get; set; }
    }

    public class AppointmentsSearchEventArgs : EventArgs
    {
        public IEnumerable<Appointment> Results { get; set; }
        public object State { get; set; }
    }

    public class Appointments
    {
        // The phone's calendar
        public static List<Appointment> Calendar { get; } = new List<Appointment>();

        /// <summary>
        /// The phone raises SearchCompleted some time after SearchAsync returns. This stub raises
        /// it inside the call itself, with the results already filtered.
        /// </summary>
        public event EventHandler<AppointmentsSearchEventArgs> SearchCompleted;

        // The appointments that overlap start..end, at most maximumItems of them.
        public void SearchAsync(DateTime startTimeInclusive, DateTime endTimeInclusive, int maximumItems, object state) =>
            SearchCompleted?.Invoke(this, new AppointmentsSearchEventArgs
            {
                Results = Calendar.Where(a => a.EndTime >= startTimeInclusive && a.StartTime <= endTimeInclusive).Take(maximumItems).ToList(),
                State = state
            });
    }
}
