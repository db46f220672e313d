/*
 * Shared command shape: name, request and lock ids, a sync step returning SiLAReturnValue, an
 * async step tracked by a Task, and log text.
 */
using System.Threading.Tasks;
using Quasavel.SiLA.Common;

namespace Quasavel.SiLA.ServiceProvider.Commands
{
	public interface ISiLACommand
	{
		string Name { get; }

		int RequestId { get; set; }

		string LockId { get; }

		bool IsAsyncPartExecutionUnrecoverableErrorOccured { get; }

		Task ExecuteAsyncPartTask { get; }

		SiLAReturnValue ExecuteSyncPart();

		void ExecuteAsyncPart();

		string GetShortLogMessage();

		string GetVerboseLogMessage();
	}
}
