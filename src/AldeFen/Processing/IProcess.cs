/*
 * Defines a stoppable processing job that reports progress through a ProgressNotifier and signals
 * completion through a callback with a done state.
 */
using Quarevel.Misc;

namespace AldeFen.Processing
{
	public delegate void ProcessingDoneHandler(IProcess process, EProcessDoneState state);
	public interface IProcess
	{
		void StartProcess(ProcessingDoneHandler callBack);
		void StopProcessing();
		ProgressNotifier ProgressMeter { get; set; }
	}
}
