using System;
using PortToPort.Model;
using PortToPort.Services;

namespace PortToPort.UserControls
{
    /// <summary>
    /// Simple class to store the calculation count of something.
    /// </summary>
    public class CheckCalculationCountArgs : EventArgs
    {
        /// <param name="reason">Contains what the event was called with.</param>
        public CheckCalculationCountArgs(CheckCalculationCountAction reason)
        {
            // Reason is set here, but its public setter lets handlers change it afterwards.
            Reason = reason;
        }

        /// <summary>
        /// The event that was called with this.
        /// </summary>
        public CheckCalculationCountAction Reason { get; set; }
    }
}
