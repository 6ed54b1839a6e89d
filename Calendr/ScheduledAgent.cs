/*
 * A background agent that, whenever the scheduler invokes it, has a TileUpdater search upcoming
 * appointments and redraw the tile, and only then reports completion. The constructor hooks a
 * handler for unhandled exceptions that breaks into an attached debugger, guarded by a static
 * flag.
 */
using System.Diagnostics;
using System.Windows;
using Microsoft.Phone.Scheduler;
using Microsoft.Phone.Shell;
using System;
using Microsoft.Phone.UserData;

namespace Calendr
{
    public class ScheduledAgent : ScheduledTaskAgent
    {
        private TileUpdater _updater;
        /// <summary>
        /// Static so the flag outlives each agent instance; volatile so every thread reads its
        /// latest value.
        /// </summary>
        private static volatile bool _classInitialized;

        public ScheduledAgent()
        {
            // Only the first instance registers the handler; every instance creates its updater.
            if (!_classInitialized)
            {
                _classInitialized = true;
                Deployment.Current.Dispatcher.BeginInvoke(delegate
                {
                    Application.Current.UnhandledException += ScheduledAgent_UnhandledException;
                });
            }
            _updater = new TileUpdater();
        }

        /// Code to execute on Unhandled Exceptions
        private void ScheduledAgent_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            if (Debugger.IsAttached)
            {
                Debugger.Break();
            }
        }

        protected override void OnInvoke(ScheduledTask task)
        {
            // NotifyComplete is passed as the callback, so the agent signals it is finished only
            // after the search returns and the tile is drawn.
            _updater.Update(() => NotifyComplete());
        }
    }
}
