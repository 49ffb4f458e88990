using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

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
		/// A joined control built with tiling repeats its middle part (here 4 pixels: two black
		/// columns, two white) across its middle instead of stretching it.
		/// </summary>
		[Fact]
		public void JoinedControlRepeatsItsTiledPattern()
		{
			Bitmap[] parts = new Bitmap[9];
			for (int i = 0; i < 9; i++)
			{
				parts[i] = new Bitmap(4, 4);
				for (int x = 0; x < 4; x++)
					for (int y = 0; y < 4; y++)
						parts[i].SetPixel(x, y, i != 4 ? Color.Gray : (x < 2 ? Color.Black : Color.White));
			}
			Bitmap joined = ControlImages.BuildJoinedControl(parts, new Size(48, 48), true);
			Assert.Equal(Color.Black.ToArgb(), joined.GetPixel(4 + 8, 24).ToArgb());
			Assert.Equal(Color.White.ToArgb(), joined.GetPixel(4 + 10, 24).ToArgb());
		}
	}
}
