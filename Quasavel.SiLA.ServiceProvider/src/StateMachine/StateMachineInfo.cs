namespace Quasavel.SiLA.ServiceProvider.StateMachine
{
    /// <summary>
    /// Provides the current state machine info.
    /// </summary>
    public sealed class StateMachineInfo
    {
        /// <summary>
        /// The lock object
        /// </summary>
        private object lockObject = new object();

        /// <summary>
        /// Backing store for <see cref="PmsId"/>
        /// </summary>
        private string pmsId = "";

        /// <summary>
        /// Backing store for <see cref="LockId"/>
        /// </summary>
        private string lockId = "";

        /// <summary>
        /// Backing store for <see cref="IsSimulationMode"/>
        /// </summary>
        private bool isSimulationMode;

        /// <summary>
        /// Backing store for <see cref="IsAborting"/>
        /// </summary>
        private bool isAborting;

        /// <summary>
        /// Gets PMS identifier.
        /// </summary>
        public string PmsId
        {
            get
            {
                // Each property takes the same lock, so reads and writes from timer, callback and
                // request threads do not interleave; a group of properties read together is not
                // atomic.
                lock (this.lockObject)
                {
                    return this.pmsId;
                }
            }

            internal set
            {
                lock (this.lockObject)
                {
                    this.pmsId = value;
                }
            }
        }

        /// <summary>
        /// Gets lock identifier.
        /// </summary>
        public string LockId
        {
            get
            {
                lock (this.lockObject)
                {
                    return this.lockId;
                }
            }

            // Only the assembly can write the lock ID; device implementations can read it through
            // callback contexts but cannot change it.
            internal set
            {
                lock (this.lockObject)
                {
                    this.lockId = value;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether device is in simulation mode.
        /// </summary>
        /// <value><c>true</c> if simulation mode; otherwise, <c>false</c>.</value>
        public bool IsSimulationMode
        {
            get
            {
                lock (this.lockObject)
                {
                    return this.isSimulationMode;
                }
            }

            internal set
            {
                lock (this.lockObject)
                {
                    this.isSimulationMode = value;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether device is aborting.
        /// </summary>
        /// <value><c>true</c> if is aborting; otherwise, <c>false</c>.</value>
        public bool IsAborting
        {
            get
            {
                lock (this.lockObject)
                {
                    return this.isAborting;
                }
            }

            internal set
            {
                lock (this.lockObject)
                {
                    this.isAborting = value;
                }
            }
        }
    }
}
