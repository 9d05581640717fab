using System;
using ObtaNo.IO;

namespace ObtaNo.Devices
{
    /// <summary>
    /// Represents a {@link EventArgs} that carries a {@link TouchSet}, 
    /// which represents all the {@link TouchData} objects for a device.
    /// </summary>
    public class TouchChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Public field, so handlers share the same TouchSet that the device hands to its touch
        /// manager.
        /// </summary>
        public Devices.TouchSet TouchSet;
        /// <summary>
        /// Creates a new {@link TouchChangedEventArgs}.
        /// </summary>
        /// <param name="touches">the {@link TouchData} collection.</param>
        public TouchChangedEventArgs(TouchSet touches)
        {
            this.TouchSet = touches;
        }
    }
}
