/*
 * Empty event-argument type for the adjust-finish event; it carries no data.
 */
using System;

namespace DorsaTra
{
    public class PressureAdjustEventArgs : EventArgs
    {
    }
}
