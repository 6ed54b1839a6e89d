/*
 * Runs the app's settings page. On construction it drops any scheduled periodic task named by
 * TASK_NAME and adds a fresh one. When loaded, it tells the user if no secondary tile is pinned,
 * restores the saved font size (default 15) into the slider and its label, and, under a debugger,
 * passes TileUpdater a list of sample entries sorted by start time. The add handler pins numbered
 * secondary tiles. The font handlers show the slider value as it moves, then store it in isolated
 * storage settings and call TileUpdater once a drag ends.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Scheduler;
using Calendr;

namespace Calendr.Ui
{
    public partial class MainPage : PhoneApplicationPage
    {
        /// <summary>
        /// One name is shared by Find, Remove and the new PeriodicTask, so the remove step matches
        /// the task that an earlier page construction added.
        /// </summary>
        private const string TASK_NAME = "Calendr";

        // Constructor
        public MainPage()
        {
            InitializeComponent();
            // The tile check, settings read and sample data run later, when the page has loaded,
            // not during construction.
            Loaded += OnLoaded;

            // Cleanup task if exists;
            // Make sure that periodic task is removed first
            // even if the background agent haven't stopped.
            StopAgentIfStarted();

            // Try starting background agent
            var periodicTask = new PeriodicTask(TASK_NAME)
                                   {
                                       Description = "Updating Calendr"
                                   };

            // This runs each time the page is built, so the existing task of the same name is
            // removed first to keep the scheduler from holding it twice. Add throws when the user
            // has turned background tasks off for the app or the phone runs as many as it allows;
            // the page then starts without the task.
            try
            {
                ScheduledActionService.Add(periodicTask);
            }
            catch (InvalidOperationException)
            {
            }
        }

        private void StopAgentIfStarted()
        {
            // Find returns null when nothing of that name is scheduled, so Remove is only called
            // for a task that exists.
            if (ScheduledActionService.Find(TASK_NAME) != null)
                ScheduledActionService.Remove(TASK_NAME);
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // ActiveTiles always holds the primary tile, whose uri is "/", so only secondary tiles
            // are counted; zero means none is pinned.
            int numberOfTiles = ShellTile.ActiveTiles.Where(t => t.NavigationUri.ToString() != "/").Count();
            // Because this counts pinned tiles, the message appears on every load while no
            // secondary tile is pinned, not just on the first run.
            if (numberOfTiles == 0)
            {
                MessageBox.Show("This seems to be the first time you are running " + ApplicationTitle.Text + ". Please add tiles below.");
            }

            int savedFontSize;
            // TryGetValue fails when the key was never saved, for example before the slider is
            // first released, and 15 is used instead.
            if (!IsolatedStorageSettings.ApplicationSettings.TryGetValue<int>("fontSize", out savedFontSize))
            {
                savedFontSize = 15;
            }

            // Label and slider both get the same starting value so they agree before the user
            // moves the slider.
            FontSizeLabel.Text = "Font size: " + savedFontSize;
            FontSize.Value = savedFontSize;

            // Sample entries are built only while a debugger is attached, and DateTime.Parse reads
            // their strings with the current culture's date format.
            if (Debugger.IsAttached)
            {
                var entries = new List<Entry>
                                  {
                                      new Entry
                                          {
                                              Begin = DateTime.Parse("01.01.2012 09:00"),
                                              End = DateTime.Parse("01.01.2012 10:00"),
                                              Text = "Internal meeting"
                                          }
                                      ,
                                      new Entry
                                          {
                                              Begin = DateTime.Parse("11.01.2012 11:00"),
                                              End = DateTime.Parse("11.01.2012 12:00"),
                                              Text = "Lunch date"
                                          },
                                      new Entry
                                          {
                                              Begin = DateTime.Parse("11.11.2012 09:00"),
                                              End = DateTime.Parse("11.11.2012 10:00"),
                                              Text = "Telephone meeting with John"
                                          },
                                      new Entry
                                          {
                                              Begin = DateTime.Parse("11.12.2012 09:00"),
                                              End = DateTime.Parse("11.12.2012 10:00"),
                                              Text = "Board meeting"
                                          },
                                      new Entry
                                          {
                                              Begin = DateTime.Parse("11.12.2012 20:00"),
                                              End = DateTime.Parse("11.12.2012 21:00"),
                                              Text = "Soccer practice"
                                          },
                                      new Entry
                                          {
                                              Begin = DateTime.Parse("11.12.2012 11:00"),
                                              End = DateTime.Parse("11.12.2012 12:00"),
                                              Text = "Lunch with J. Sample"
                                          },
                                      new Entry
                                          {
                                              Begin = DateTime.Parse("11.12.2012 12:00"),
                                              End = DateTime.Parse("11.12.2012 13:00"),
                                              Text = "Testing"
                                          },
                                      new Entry
                                          {
                                              Begin = DateTime.Parse("12.12.2012 09:00"),
                                              End = DateTime.Parse("12.12.2012 10:00"),
                                              Text = "Release"
                                          },
                                      new Entry
                                          {
                                              Begin = DateTime.Parse("12.12.2012 10:00"),
                                              End = DateTime.Parse("12.12.2012 11:00"),
                                              Text = "Sprint planning"
                                          },
                                      new Entry
                                          {
                                              Begin = DateTime.Parse("12.12.2012 11:00"),
                                              End = DateTime.Parse("12.12.2012 12:00"),
                                              Text = "Retrospective"
                                          },
                                  };
                // Sorting by Begin puts the 11:00 entry on the same day before the 20:00 entry,
                // even though the list has it after that one.
                var entriesToShow =
                    from entry in entries
                    orderby entry.Begin
                    select entry;
                TileUpdater.UpdateTile(entriesToShow.ToList());
            }
        }

        private void OnAdd(object sender, EventArgs e)
        {
            // The primary tile's uri is "/", so only secondary tiles are counted; with two of them
            // pinned the new tile gets id and title number 3, or the next number after it that no
            // pinned tile has, since an earlier tile may have been unpinned.
            int numberOfTiles = ShellTile.ActiveTiles.Where(t => t.NavigationUri.ToString() != "/").Count();
            // Example: with tiles id=1 and id=3 pinned the count is 2, id=3 is taken so the count
            // becomes 3, and id=4 is free, so the new tile uses 4.
            while (ShellTile.ActiveTiles.Any(t => t.NavigationUri.ToString() == "/MainPage.xaml?id=" + (numberOfTiles + 1)))
            {
                numberOfTiles++;
            }

            // The title carries the same number as the tile's uri, so each pinned tile can be told
            // apart on the start screen.
            var data = new StandardTileData
                           {
                               Title = "Tilendar tile " + (numberOfTiles + 1),
                               Count = null
                           };

            // The uri is relative to the app and points back to MainPage with the chosen id in its
            // query string.
            ShellTile.Create(
                new Uri("/MainPage.xaml?id=" + (numberOfTiles + 1), UriKind.Relative),
                data
            );
        }

        private void OnFontSizeChange(object sender, RoutedPropertyChangedEventArgs<double> routedPropertyChangedEventArgs)
        {
            // Guards against this handler running before the named slider field is assigned, which
            // can happen while the XAML is still being loaded.
            if (FontSize != null)
            {
                // The cast truncates, so a slider value of 15.7 shows as 15.
                FontSizeLabel.Text = "Font size: " + (int)FontSize.Value;
            }
        }

        /// <summary>
        /// This runs when a manipulation of the slider completes, not on each value change, so
        /// storage is written once per gesture.
        /// </summary>
        private void OnFontSizeChanged(object sender, ManipulationCompletedEventArgs e)
        {
            if (FontSize != null)
            {
                // The old value is removed first because Add on an existing key throws.
                if (IsolatedStorageSettings.ApplicationSettings.Contains("fontSize"))
                {
                    IsolatedStorageSettings.ApplicationSettings.Remove("fontSize");
                    IsolatedStorageSettings.ApplicationSettings.Save();
                }
                // Stored as int to match the TryGetValue<int> read in OnLoaded.
                IsolatedStorageSettings.ApplicationSettings.Add("fontSize", (int)FontSize.Value);
                IsolatedStorageSettings.ApplicationSettings.Save();

                // Called only after the new size has been saved, with an empty callback, so
                // nothing runs when the update finishes.
                new TileUpdater().Update(() => { });
            }
        }

    }
}
