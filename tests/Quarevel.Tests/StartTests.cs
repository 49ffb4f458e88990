using System.Reflection;
using System.Windows.Forms;
using Xunit;

using AldeFen;
using Quarevel;
using Quarevel.Misc;
using ZaltaNix;

// The windows share Mono's one Windows Forms thread: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Quarevel.Tests
{
	public class StartTests
	{
		[Fact]
		public void MainWindowIsCreatedAndShown()
		{
			RegistryAccess.MainAssembly = typeof(MainForm).Assembly;
			using (MainForm form = new MainForm())
			{
				form.Show();
				Application.DoEvents();
				Assert.True(form.Visible);
				Assert.Equal(3, form.Menu.MenuItems.Count);
				Assert.Null(form.CurrentImage);
				form.Close();
			}
		}

		/// <summary>
		/// The Images list shows the selected image reduced to its preview box, not as a bitmap
		/// of the whole image (under Mono one of a large image stops all drawing).
		/// </summary>
		[Fact]
		public void ImagesListPreviewIsReducedToItsBox()
		{
			PhotoImage photo = new PhotoImage(640, 480, 3, 8);
			photo.ImageBuffer = new byte[photo.RowStride * photo.Height];
			ImageListBox list = new ImageListBox();
			list.Images = new PhotoImage[] { photo };
			list.SelectedImage = photo;
			PictureBox preview = null;
			foreach (Control control in list.Controls)
				if (control is PictureBox)
					preview = (PictureBox)control;
			Assert.Equal(new System.Drawing.Size(56, 42), preview.Image.Size);
			list.Dispose();
		}
	}
}
