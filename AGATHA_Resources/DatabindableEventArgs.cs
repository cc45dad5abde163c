using System;

namespace AGATHA_Resources
{
    /// <summary>
    /// Event data of view-model events that views subscribe to.
    /// </summary>
    public class DatabindableEventArgs : EventArgs
    {
        /// <summary>
        /// An instance with no data.
        /// </summary>
        public static new readonly DatabindableEventArgs Empty = new DatabindableEventArgs();
    }
}
