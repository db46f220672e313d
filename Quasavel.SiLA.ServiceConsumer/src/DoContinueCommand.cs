using Quasavel.SiLA.Common;

namespace Quasavel.SiLA.ServiceConsumer {
    /// <summary>
    /// Implementation of the DoContinue command.
    /// </summary>
    public sealed class DoContinueCommand : SiLACommand {

		/// <summary>
		/// Initializes a new instance of the <see cref="DoContinueCommand" /> class.
		/// </summary>
		public DoContinueCommand()
			: base("DoContinue") {
        }
    }
}
