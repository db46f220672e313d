namespace Quasavel.CodeReader.Core.Utils
{
    /// <summary>
    /// The handler receives the sending generator and the new on or off state of the pulse.
    /// </summary>
    public delegate void PulseEventHandler(PulseGenerator sender, bool state);
}

namespace Quasavel.CodeReader.Core.Utils
{
    using System.Threading;

    /// <summary>
    /// Calls PulseMethod on a timer with the state switching between on and off, e.g. to blink an
    /// LED while the reader runs. Stopping ends on the off state.
    /// </summary>
    public class PulseGenerator
    {
        /// <summary>
        /// Time between two switches of the state.
        /// </summary>
        private const int PeriodMilliseconds = 500;

        private readonly object _sync = new object();
        private Timer _timer;
        private bool _state;

        public PulseEventHandler PulseMethod { get; set; }

        public bool Started
        {
            get { lock (_sync) { return _timer != null; } }
        }

        public void StartPulseGenerator()
        {
            lock (_sync)
            {
                if (_timer != null)
                {
                    return;
                }
                _state = false;
                _timer = new Timer(OnTimer, null, 0, PeriodMilliseconds);
            }
        }

        public void StopPulseGenerator()
        {
            lock (_sync)
            {
                if (_timer == null)
                {
                    return;
                }
                _timer.Dispose();
                _timer = null;
                _state = false;
            }
            Pulse(false);
        }

        private void OnTimer(object unused)
        {
            bool state;
            lock (_sync)
            {
                if (_timer == null)
                {
                    return;
                }
                _state = !_state;
                state = _state;
            }
            Pulse(state);
        }

        private void Pulse(bool state)
        {
            var method = PulseMethod;
            if (method != null)
            {
                method(this, state);
            }
        }
    }
}
