using System;
using System.Threading;
using System.Threading.Tasks;

namespace AGATHA_Resources.Helpers
{
    /// <summary>
    /// Runs work in the background and reports back to the caller's thread.
    /// </summary>
    public static class TaskHelper
    {
        /// <summary>
        /// Runs the work on a background task, then calls completed with the work's exception, or
        /// null, on the caller's synchronization context (the UI thread when called from it).
        /// </summary>
        public static void RunAsync(Action work, Action<Exception> completed)
        {
            var scheduler = SynchronizationContext.Current == null
                ? TaskScheduler.Default
                : TaskScheduler.FromCurrentSynchronizationContext();
            Task.Run(work).ContinueWith(task => completed(task.Exception?.InnerException), scheduler);
        }
    }
}
