/*
 * Event data holding a ControllerStatus, assigned through its public setter after construction.
 */
using System;

namespace Quasavel.CodeReader.Core
{
    public class StatusChangedEventArgs : EventArgs
    {
        public ControllerStatus ControllerStatus { get; set; }
    }
}
