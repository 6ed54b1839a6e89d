using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows.Media;
using Calendr.Ui;
using Microsoft.Phone.Scheduler;
using Microsoft.Phone.Shell;
using Microsoft.Phone.UserData;
using SkiaSharp;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Calendr.Tests
{
    public class JobTests
    {
        private readonly StringWriter _shown = new StringWriter();

        // Each test starts on a new phone: nothing pinned, scheduled, saved or in the calendar.
        public JobTests()
        {
            Console.SetOut(_shown);
            ShellTile.ActiveTiles.Clear();
            Appointments.Calendar.Clear();
            ScheduledActionService.Remove("Calendr");
            ScheduledActionService.BackgroundTasksAllowed = true;
            IsolatedStorageSettings.ApplicationSettings.Remove("fontSize");
            // Saving after the removal rewrites the settings file, so a size saved by an earlier
            // test is not read back. The page then falls back to 15.
            IsolatedStorageSettings.ApplicationSettings.Save();
        }

        // The phone launches the app and navigates its frame to the default page.
        private static MainPage Start()
        {
            // A new App replaces Application.Current. After Navigate, the frame is expected to be
            // the root visual already.
            var app = new App();
            app.RootFrame.Navigate(new Uri("/MainPage.xaml", UriKind.Relative));
            Assert.Same(app.RootFrame, app.RootVisual);
            return (MainPage)app.RootFrame.Content;
        }

        private static byte[] Jpeg(ShellTile tile)
        {
            using var store = IsolatedStorageFile.GetUserStoreForApplication();
            // BackgroundImage is an isostore:/ URI whose AbsolutePath is
            // /Shared/ShellContent/tileN.jpg. The leading slash is trimmed to get the store's
            // relative path.
            using var file = store.OpenFile(tile.Data.BackgroundImage.AbsolutePath.TrimStart('/'), FileMode.Open);
            var bytes = new MemoryStream();
            file.CopyTo(bytes);
            return bytes.ToArray();
        }

        // The tile's image, checked to be 173x173; true when white text is drawn on it.
        private static bool HasText(ShellTile tile)
        {
            using var image = SKBitmap.Decode(Jpeg(tile));
            Assert.Equal((173, 173), (image.Width, image.Height));
            // The blue background's red channel is 27, so a red value above 150 is taken as white
            // text.
            return image.Pixels.Any(p => p.Red > 150);
        }

        [Fact]
        public void StartShowsSettingsPageWithFirstRunHint()
        {
            var page = Start();

            Assert.Equal("CALENDR", page.ApplicationTitle.Text);
            Assert.Equal("settings", page.PageTitle.Text);
            Assert.Equal("Font size: 15", page.FontSizeLabel.Text);
            Assert.Equal((10, 30, 15), (page.FontSize.Minimum, page.FontSize.Maximum, page.FontSize.Value));
            var add = Assert.Single(page.ApplicationBar.Buttons);
            Assert.Equal(("add tile", "/Icons/appbar.add.rest.png"), (add.Text, add.IconUri.ToString()));
            Assert.Contains("This seems to be the first time you are running CALENDR. Please add tiles below.", _shown.ToString());
        }

        [Fact]
        public void AddTilePinsNumberedTilesAndEndsFirstRunHint()
        {
            Start().ApplicationBar.Buttons[0].Tap();
            Start().ApplicationBar.Buttons[0].Tap();
            _shown.GetStringBuilder().Clear();
            // Each Start is a fresh app and page, as when the app is reopened. This third Start,
            // with two tiles pinned, must print nothing, so the hint stops once tiles exist.
            Start();

            Assert.Equal(new[] { "/MainPage.xaml?id=1", "/MainPage.xaml?id=2" }, ShellTile.ActiveTiles.Select(t => t.NavigationUri.ToString()));
            Assert.Equal("Tilendar tile 2", ShellTile.ActiveTiles[1].Data.Title);
            Assert.Empty(_shown.ToString());

            // The user unpins tile 1: the next tile takes a number that no pinned tile has.
            ShellTile.ActiveTiles.RemoveAt(0);
            // With id=2 still pinned, the new tile is expected to be id 3 and not the freed 1. It
            // sits at index 1, after the remaining tile.
            Start().ApplicationBar.Buttons[0].Tap();
            Assert.Equal(("Tilendar tile 3", "/MainPage.xaml?id=3"), (ShellTile.ActiveTiles[1].Data.Title, ShellTile.ActiveTiles[1].NavigationUri.ToString()));
        }

        [Fact]
        public void SliderRewritesLabelAndLettingGoSavesSizeAndRedrawsTiles()
        {
            var page = Start();
            page.ApplicationBar.Buttons[0].Tap();
            // Setting Value directly raises only ValueChanged. The label shows 20 for 20.7,
            // dropping the fraction.
            page.FontSize.Value = 20.7;
            Assert.Equal("Font size: 20", page.FontSizeLabel.Text);

            page.FontSize.Drag(25);
            // A fresh page reading 25 shows the size was saved. The tile has a 173-pixel image but
            // no text, because the calendar is empty.
            Assert.Equal("Font size: 25", Start().FontSizeLabel.Text);
            Assert.False(HasText(ShellTile.ActiveTiles[0]));

            Start().FontSize.Drag(12);
            // The setting is read as an int. Reading it would fail if the page had saved the
            // slider's double, since the cast from the stored object would throw.
            Assert.True(IsolatedStorageSettings.ApplicationSettings.TryGetValue("fontSize", out int saved));
            Assert.Equal(12, saved);
        }

        [Fact]
        public void PageSchedulesTheCalendrTaskOnce()
        {
            Start();
            Start();

            // Two starts leave a single task named Calendr. The stub's Add would throw on a second
            // action with the same name.
            Assert.Equal("Calendr", Assert.Single(ScheduledActionService.GetActions<PeriodicTask>()).Name);

            // With background tasks turned off for the app, the page still starts.
            ScheduledActionService.BackgroundTasksAllowed = false;
            Start();
            // The empty list shows that the page removes its existing task before adding it again,
            // and that the refused Add does not escape Start.
            Assert.Empty(ScheduledActionService.GetActions<PeriodicTask>());
        }

        [Fact]
        public void EveryAgentRunDrawsTheNextTwoWeeksSortedAndCompletes()
        {
            var now = DateTime.Now;
            Appointment At(int days, string subject) =>
                new Appointment { StartTime = now.AddDays(days), EndTime = now.AddDays(days).AddHours(1), Subject = subject, Location = "Office" };
            Appointments.Calendar.AddRange(new[] { At(2, "Later"), At(1, "Sooner"), At(20, "Too far") });
            ShellTile.Create(new Uri("/MainPage.xaml?id=1", UriKind.Relative), new StandardTileData());
            var tile = ShellTile.ActiveTiles[0];
            // Take(2) gives Later and Sooner, and Reverse gives Sooner then Later. The agent's
            // image must match this one, so the agent has to sort by start time and leave out the
            // appointment 20 days ahead.
            TileUpdater.UpdateTile(Appointments.Calendar.Take(2).Reverse()
                .Select(a => new Entry { Begin = a.StartTime, Text = a.Subject + ", " + a.Location }).ToList());
            var expected = Jpeg(tile);

            for (int run = 0; run < 2; run++)
            {
                using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                    store.DeleteFile(tile.Data.BackgroundImage.AbsolutePath.TrimStart('/'));
                var completed = false;
                // completed turns true only if the agent calls NotifyComplete, which the stub's
                // Invoke passes on to this callback.
                new ScheduledAgent().Invoke(new PeriodicTask("Calendr"), () => completed = true);

                Assert.True(completed);
                Assert.Equal(expected, Jpeg(tile));
            }
        }

        [Theory]
        [InlineData(30, true)]
        [InlineData(10, false)]
        public void UpdateTileGoesOnFromTileToTile(int fontSize, bool secondTileHasText)
        {
            // Add changes the settings in memory without Save, and UpdateTile reads them from
            // there through TryGetValue.
            IsolatedStorageSettings.ApplicationSettings.Add("fontSize", fontSize);
            ShellTile.Create(new Uri("/MainPage.xaml?id=1", UriKind.Relative), new StandardTileData());
            ShellTile.Create(new Uri("/MainPage.xaml?id=2", UriKind.Relative), new StandardTileData());

            // At size 30, 4 lines fit per tile, so tile 2 gets entries 4-7. At size 10, 13 fit, so
            // all ten go on tile 1 and tile 2 is background only.
            TileUpdater.UpdateTile(Enumerable.Range(0, 10)
                .Select(i => new Entry { Begin = DateTime.Today.AddHours(i), Text = "Meeting " + i }).ToList());

            Assert.True(HasText(ShellTile.ActiveTiles[0]));
            Assert.Equal(secondTileHasText, HasText(ShellTile.ActiveTiles[1]));
            // Each tile points at its own file, tile1.jpg or tile2.jpg.
            Assert.NotEqual(ShellTile.ActiveTiles[0].Data.BackgroundImage, ShellTile.ActiveTiles[1].Data.BackgroundImage);
        }

        [Fact]
        public void ToIntPacksArgb()
        {
            // ToInt packs A, R, G and B from the high byte down.
            Assert.Equal(0x12345678, Color.FromArgb(0x12, 0x34, 0x56, 0x78).ToInt());
            // An alpha of 0x80 sets the top bit, so the packed int is negative.
            Assert.True(Color.FromArgb(0x80, 0, 0, 0).ToInt() < 0);
        }
    }
}
