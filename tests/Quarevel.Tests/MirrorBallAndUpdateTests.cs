/*
 * Tests two things: the mirror-ball unwrapper and the version feed reader. One test builds a
 * two-coloured ball and checks the halves of the panorama it unwraps into. The others write an RSS
 * feed to a temp file or serve one from a loopback TcpListener on a worker thread. They then drive
 * VersionRssReader and check what it parsed, whether it closed its connection, or what it
 * downloaded. Each test removes its temp files and stops its listener in a finally block.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

using AldeFen;
using AldeFen.Processing;
using Quarevel.Misc;

namespace Quarevel.Tests
{
	public class MirrorBallAndUpdateTests
	{
		/// <summary>
		/// A ball whose upper half is green and lower half blue (BGR rows, black around it)
		/// unwraps into a panorama twice as wide as high, green above and blue below.
		/// </summary>
		[Fact]
		public void MirrorBallUnwrapsIntoPanoramaThatFollowsTheBall()
		{
			int size = 64;
			PhotoImage photo = new PhotoImage(size, size, 3, 8);
			// Sizing by RowStride rather than size * 3 keeps any row padding that PhotoImage
			// expects.
			byte[] buffer = new byte[photo.RowStride * size];
			for (int y = 0; y < size; y++)
			{
				for (int x = 0; x < size; x++)
				{
					// Maps each pixel centre onto -1..1; with size 64, x = 0 gives 0.5 / 64 * 2 -
					// 1 = -0.984.
					double dx = (x + 0.5) / size * 2 - 1, dy = (y + 0.5) / size * 2 - 1;
					if (dx * dx + dy * dy <= 1)
						buffer[y * photo.RowStride + x * 3 + (y < size / 2 ? 1 : 0)] = 255;
				}
			}
			photo.ImageBuffer = buffer;

			MirrorBallUnwrapper unwrapper = new MirrorBallUnwrapper(EInterpolationMethod.Bilinear);
			unwrapper.InputPhoto = photo;
			unwrapper.ExecuteProcess();

			PhotoImage panorama = unwrapper.OutputPhoto;
			Assert.Equal(2 * size, panorama.Width);
			Assert.Equal(size, panorama.Height);
			Assert.Equal(panorama.RowStride * size, panorama.ImageBuffer.Length);
			long greenTop = 0, blueTop = 0, greenBottom = 0, blueBottom = 0;
			for (int x = 0; x < panorama.Width; x++)
			{
				// Only the top and bottom quarters of the rows are summed (16 of 64 each), well
				// away from the middle where the two colours meet.
				for (int y = 0; y < size / 4; y++)
				{
					int top = y * panorama.RowStride + x * 3, bottom = (size - 1 - y) * panorama.RowStride + x * 3;
					blueTop += panorama.ImageBuffer[top];
					greenTop += panorama.ImageBuffer[top + 1];
					blueBottom += panorama.ImageBuffer[bottom];
					greenBottom += panorama.ImageBuffer[bottom + 1];
				}
			}
			// The factor of ten leaves room for bilinear blending to leak a little of the other
			// colour.
			Assert.True(greenTop > 10 * blueTop, string.Format("top: green {0}, blue {1}", greenTop, blueTop));
			Assert.True(blueBottom > 10 * greenBottom, string.Format("bottom: green {0}, blue {1}", greenBottom, blueBottom));
		}

		/// <summary>
		/// The latest version of the feed is the item with the latest date, wherever it stands.
		/// </summary>
		[Fact]
		public void FeedGivesTheItemWithTheLatestDate()
		{
			string feed = Path.GetTempFileName();
			// The newest item sits in the middle of the feed, so only a date comparison, not the
			// items' order, finds it.
			File.WriteAllText(feed, "<?xml version=\"1.0\"?><rss version=\"2.0\" xmlns:rallano=\"urn:quarevel\"><channel><title>Quarevel</title>"
				+ Item("2.0", "10-Jan-2024") + Item("2.5", "03-Mar-2025") + Item("2.1", "20-Jun-2024")
				+ "</channel></rss>");
			try
			{
				VersionRssReader reader = new VersionRssReader(feed);
				Assert.True(reader.ReadVersion());
				Assert.Equal(3, reader.Versions.Count);
				Assert.Equal("2.5", reader.LatestVersion.VersionNumber);
				Assert.Equal("http://127.0.0.1/quarevel-2.5.exe", reader.LatestVersion.DownloadUrl);
				Assert.Equal("http://127.0.0.1/notes-2.5.html", reader.LatestVersion.ReleaseNoteUrl);
			}
			finally
			{
				File.Delete(feed);
			}
		}

		/// <summary>
		/// A missing feed and one that is not XML are reported as unreadable, not thrown.
		/// </summary>
		[Fact]
		public void UnreadableFeedReturnsFalse()
		{
			string feed = Path.GetTempFileName();
			File.WriteAllText(feed, "not a feed");
			try
			{
				Assert.False(new VersionRssReader(feed).ReadVersion());
				// The suffix names a file that does not exist, the second unreadable case.
				Assert.False(new VersionRssReader(feed + ".missing").ReadVersion());
			}
			finally
			{
				File.Delete(feed);
			}
		}

		/// <summary>
		/// A feed served over HTTP, the server closing its side after it (as python's http.server
		/// does): the reader closes the connection once read, so checks do not run out of them.
		/// </summary>
		[Fact]
		public void FeedServedHereLetsItsConnectionGo()
		{
			// Port 0 lets the system pick a free port, which the request URL reads back from
			// LocalEndpoint.
			TcpListener server = new TcpListener(IPAddress.Loopback, 0);
			server.Start();
			byte[] feed = Encoding.UTF8.GetBytes("<rss version=\"2.0\" xmlns:rallano=\"urn:quarevel\"><channel><title>Quarevel</title>"
				+ Item("1.1", "01-Jun-2026") + "</channel></rss>");
			byte[] response = Encoding.ASCII.GetBytes(string.Format("HTTP/1.0 200 OK\r\nContent-Type: text/xml\r\nContent-Length: {0}\r\n\r\n", feed.Length));
			// Stays -1 if the server's last Receive times out or throws. Receive returns 0 once
			// the reader has closed its side.
			int closedByReader = -1;
			Thread serve = new Thread(delegate()
			{
				using (Socket client = server.AcceptSocket())
				{
					byte[] request = new byte[4096];
					client.Receive(request);
					client.Send(response);
					client.Send(feed);
					// Closing the send side marks the end of the response, as such a server does.
					client.Shutdown(SocketShutdown.Send);
					// Bounds the wait so that the thread ends even if the reader keeps the
					// connection open.
					client.ReceiveTimeout = 3000;
					try { closedByReader = client.Receive(request); }
					catch (SocketException) { }
				}
			});
			serve.Start();
			try
			{
				Assert.True(new VersionRssReader(string.Format("http://127.0.0.1:{0}/versions.rss", ((IPEndPoint)server.LocalEndpoint).Port)).ReadVersion());
				// closedByReader is written on the server thread, so it is read only after Join.
				serve.Join();
				Assert.Equal(0, closedByReader);
			}
			finally
			{
				server.Stop();
			}
		}

		/// <summary>
		/// The download served here is saved whole, though the feed gives its length as 10 bytes.
		/// </summary>
		[Fact]
		public void DownloadIsSavedWholeWhateverTheFeedsLength()
		{
			string feed = Path.GetTempFileName();
			File.WriteAllText(feed, "<rss version=\"2.0\" xmlns:rallano=\"urn:quarevel\"><channel><title>Quarevel</title>"
				+ Item("1.1", "01-Jun-2026") + "</channel></rss>");
			// 3000 bytes against the feed's stated length of 10, from a fixed seed so the
			// comparison is repeatable.
			byte[] download = new byte[3000];
			new Random(1).NextBytes(download);
			TcpListener server = new TcpListener(IPAddress.Loopback, 0);
			server.Start();
			Thread serve = new Thread(delegate()
			{
				using (Socket client = server.AcceptSocket())
				{
					client.Receive(new byte[4096]);
					client.Send(Encoding.ASCII.GetBytes(string.Format("HTTP/1.0 200 OK\r\nContent-Length: {0}\r\n\r\n", download.Length)));
					client.Send(download);
				}
			});
			serve.Start();
			// The reader is expected to save under AppDataDirectory with the name from the URL's
			// last segment.
			string saved = RegistryAccess.AppDataDirectory + "quarevel-1.1.exe";
			try
			{
				VersionRssReader reader = new VersionRssReader(feed);
				Assert.True(reader.ReadVersion());
				reader.DownloadUrl(string.Format("http://127.0.0.1:{0}/quarevel-1.1.exe", ((IPEndPoint)server.LocalEndpoint).Port));
				serve.Join();
				Assert.Equal(download, File.ReadAllBytes(saved));
			}
			finally
			{
				server.Stop();
				File.Delete(feed);
				File.Delete(saved);
			}
		}

		/// <summary>
		/// Builds one feed item: the version fills the title, the notes link, the enclosure URL and
		/// its version attribute, and the enclosure length is always 10.
		/// </summary>
		private static string Item(string version, string date)
		{
			return string.Format("<item><title>Quarevel {0}</title><rallano:releaseNotesLink>http://127.0.0.1/notes-{0}.html</rallano:releaseNotesLink>"
				+ "<pubDate>{1} +12:00:00</pubDate><enclosure url=\"http://127.0.0.1/quarevel-{0}.exe\" rallano:version=\"{0}\" length=\"10\" type=\"exe\"/></item>", version, date);
		}
	}
}
