/*
 * Builds image previews on background threads and hands each one to a caller-supplied callback.
 * AddPhoto queues a request holding the photo, the callback and the preview size, and takes a lock
 * on the queue. A listener thread started by the constructor polls the queue. For each request it
 * starts a worker thread that dequeues one item, renders the preview and fires the callback. It
 * joins that worker before starting the next, so requests are handled one at a time in FIFO order.
 * Dispose aborts both threads.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Threading;
using Quarevel.Misc;

namespace AldeFen
{
	/// <summary>
	/// Summary description for Previewer.
	/// </summary>
	public class Previewer: IDisposable
	{
		public delegate void PreviewLoadedHandler(Bitmap preview);

		/// <summary>
		/// One pending request: the photo to render, who to notify, and the target size; the
		/// two-argument constructor fills in the default preview dimensions.
		/// </summary>
		private class PreviewQueueItem
		{
			private PreviewLoadedHandler callBack;
			private PhotoImage photo;
			private int w, h;

			public PhotoImage Photo
			{
				get { return photo; }
			}

			public PreviewLoadedHandler CallBack
			{
				get { return callBack; }
			}

			public int Width
			{
				get { return w; }
			}

			public int Height
			{
				get { return h; }
			}

			internal PreviewQueueItem(PhotoImage photo, PreviewLoadedHandler callBack, int w, int h)
			{
				this.photo = photo;
				this.callBack = callBack;
				this.w = w;
				this.h = h;
			}

			internal PreviewQueueItem(PhotoImage photo, PreviewLoadedHandler callBack): this(photo, callBack, QuarevelConstants.DefaultPreviewWidth, QuarevelConstants.DefaultPreviewHeight)
			{
			}
		}

		private Queue photoQueue;
		private Thread mainThread;
		private Thread workerThread;

		public Previewer()
		{
			photoQueue = new Queue();
			mainThread = new Thread(new ThreadStart(ImageListener));
			// The listener runs until Dispose; as a background thread it does not keep the
			// process alive when the previewer is never disposed.
			mainThread.IsBackground = true;
			mainThread.Start();
		}

		public void AddPhoto (PhotoImage photo, PreviewLoadedHandler callBack)
		{
			AddPhoto(photo, callBack, QuarevelConstants.DefaultPreviewWidth, QuarevelConstants.DefaultPreviewHeight);
		}


		public void AddPhoto (PhotoImage photo, PreviewLoadedHandler callBack, int w, int h)
		{
			// Worker threads dequeue from the same queue, so every access from callers goes
			// through this lock.
			lock (photoQueue) photoQueue.Enqueue(new PreviewQueueItem(photo, callBack, w, h));
		}

		public void AddPhoto(string photoFileName, PreviewLoadedHandler callBack)
		{
			AddPhoto(photoFileName, callBack, QuarevelConstants.DefaultPreviewWidth, QuarevelConstants.DefaultPreviewHeight);
		}

		public void AddPhoto(string photoFileName, PreviewLoadedHandler callBack, int w, int h)
		{
			// The PhotoImage is created on the caller's thread before queuing.
			PhotoImage photo = new PhotoImage(photoFileName, false);
			AddPhoto(photo, callBack, w, h);
		}

		/// <summary>
		/// If the photo is null or GetPreview throws, preview stays null, and the callback is still
		/// raised from the finally block with that null. BeginInvoke runs the callback
		/// asynchronously on a thread-pool thread, not on the thread that queued the request.
		/// </summary>
		private void ImageLoader()
		{
			PreviewQueueItem pqi = null;
			Bitmap preview = null;
			try
			{
				lock (photoQueue)
				{
					pqi = (PreviewQueueItem) photoQueue.Dequeue();
				}
				PhotoImage photo = pqi.Photo;
				if (photo != null) preview = photo.GetPreview(pqi.Width, pqi.Height);
			}
			catch (Exception e)
			{
				string s = e.ToString();
			}
			finally
			{
				pqi.CallBack.BeginInvoke(preview, null, null);
			}
		}

		private void ImageListener()
		{
			// Loops until Dispose aborts this thread.
			while(mainThread.IsAlive)
				if (photoQueue.Count > 0)
				{
					workerThread = new Thread(new ThreadStart(ImageLoader));
					workerThread.Start();
					// Joining makes previews render strictly one after another.
					workerThread.Join();
					workerThread = null;
				}
		}

		#region IDisposable Members

		/// <summary>
		/// The worker is aborted before the listener. Requests still in the queue are never
		/// processed.
		/// </summary>
		public void Dispose()
		{
			if (workerThread != null)
			{
				workerThread.Abort();
				workerThread = null;
			}
			if (mainThread != null)
			{
				mainThread.Abort();
				mainThread = null;
			}
		}

		#endregion
	}


}
