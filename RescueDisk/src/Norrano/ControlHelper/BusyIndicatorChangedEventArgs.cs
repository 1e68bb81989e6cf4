using System;

namespace Norrano.ControlHelper
{
    public class BusyIndicatorChangedEventArgs : EventArgs
    {
    }
}
