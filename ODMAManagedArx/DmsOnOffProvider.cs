using System;

namespace ODMAManagedArx
{
    /// <summary>
    /// Tells the managed side that the DMS was switched on or off.
    /// </summary>
    public static class DmsOnOffProvider
    {
        public static event EventHandler Update;

        public static void RaiseUpdateEvent()
        {
            var handler = Update;
            if (handler != null) handler(null, EventArgs.Empty);
        }
    }
}
