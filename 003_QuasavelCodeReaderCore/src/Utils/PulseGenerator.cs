namespace Quasavel.CodeReader.Core.Utils
{
    /// <summary>
    /// The handler receives the sending generator and the new on or off state of the pulse.
    /// </summary>
    public delegate void PulseEventHandler(PulseGenerator sender, bool state);
}
