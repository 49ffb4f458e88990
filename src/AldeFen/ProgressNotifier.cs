/*
 * Forwards progress text, counts and start/stop signals to whatever handlers are subscribed. A
 * lazily created shared instance exists alongside ordinary construction.
 */
namespace AldeFen
{
	/// <summary>
	/// Summary description for ProgressNotifier.
	/// </summary>
	public class ProgressNotifier
	{
		public delegate void SetProgressHandler(string text, int progress, int total);
		public delegate void StartStopHandler();

		public event SetProgressHandler NotifyProgress;
		public event StartStopHandler NotifyStartProgress;
		public event StartStopHandler NotifyStopProgress;

		private static ProgressNotifier instance = null;
		public static ProgressNotifier Instance
		{
			get
			{
				if (instance == null) instance = new ProgressNotifier();
				return instance;
			}
		}

		public ProgressNotifier()
		{
		}

		public void SetProgress(string text, int progress, int total)
		{
			// With no subscribers, raising progress does nothing.
			if (NotifyProgress != null) NotifyProgress(text, progress, total);
		}

		public void SetProgress(string text)
		{
			// A text-only update reports zero of one, so listeners showing a bar see it empty.
			SetProgress(text, 0, 1);
		}

		public void StartProgress()
		{
			if (NotifyStartProgress != null) NotifyStartProgress();
		}

		public void StopProgress()
		{
			if (NotifyStopProgress != null) NotifyStopProgress();
		}

	}
}
