using System.Reflection;
using System.Windows.Forms;
using Xunit;

using Quarevel;
using Quarevel.Misc;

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
	}
}
