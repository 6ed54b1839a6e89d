/*
 * Searches the phone's calendar for at most 20 appointments in the next 14 days, turns them into
 * Entry records sorted by start time and hands them to UpdateTile on the UI thread. Update passes
 * its callback as the search state, and the completion handler, attached once in the constructor,
 * invokes it after drawing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Shell;
using System.IO.IsolatedStorage;
using Microsoft.Phone.UserData;

namespace Calendr
{
    public class Entry
    {
        public DateTime Begin
        {
            get;
            set;
        }

        public DateTime End
        {
            get;
            set;
        }

        public string Text
        {
            get;
            set;
        }
    }

    public partial class TileUpdater
    {
        private class Line
        {
            public string First { get; set; }
            public string Second { get; set; }
        }

        /// <summary>
        /// One instance per updater, so the handler wired in the constructor serves every search it
        /// starts.
        /// </summary>
        Appointments _appointments = new Appointments();

        public TileUpdater()
        {
            _appointments.SearchCompleted += appointments_SearchComplete;
        }

        public void Update(Action callback)
        {
            _appointments.SearchAsync(
                DateTime.Now,
                DateTime.Now.AddDays(14),
                20,
                callback);
        }

        void appointments_SearchComplete(object sender, AppointmentsSearchEventArgs e)
        {
            var data = new List<Entry>();
            // With no results the list stays empty and UpdateTile still runs with it.
            if (e.Results.Count() > 0)
            {
                // Text joins subject and location, for example "Standup, Room 4"; a null location
                // gives "Standup, ".
                data.AddRange(e.Results.OrderBy(a => a.StartTime).Select(a =>
                    new Entry
                    {
                        Begin = a.StartTime,
                        End = a.EndTime,
                        Text = a.Subject + ", " + a.Location
                    }));
            }

            // The callback follows UpdateTile on the dispatcher, so completion is reported only
            // after drawing.
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                UpdateTile(data);

                // i know. coupling
                (e.State as Action)?.Invoke();
            });
        }
    }
}
