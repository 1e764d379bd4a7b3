namespace DiffControl.Tests
{
	using System.Drawing;
	using System.IO;
	using System.Windows.Forms;
	using Xunit;

	public class DiffViewTests
	{
		private Form form = new Form();
		private DiffView view = new DiffView();

		public DiffViewTests()
		{
			view.Dock = DockStyle.Fill;
			form.Controls.Add(view);
			form.Show();
		}

		private ListView Pane(string name)
		{
			return (ListView)view.Controls[name];
		}

		[Fact]
		public void FilesSideBySide()
		{
			string left = Path.GetTempFileName();
			string right = Path.GetTempFileName();
			File.WriteAllText(left, "a\nb\nc\n");
			File.WriteAllText(right, "a\n\tx\ny\nc\n");
			view.Init(left, right, true);

			ListView lvLeft = Pane("lvLeft");
			ListView lvRight = Pane("lvRight");
			Assert.Equal(4, lvLeft.Items.Count);
			Assert.Equal(4, lvRight.Items.Count);
			Assert.Equal(new[] { "1", "a" }, new[] { lvLeft.Items[0].Text, lvLeft.Items[0].SubItems[1].Text });
			Assert.Equal(SystemColors.WindowText, lvLeft.Items[0].ForeColor);
			Assert.Equal(new[] { "2", "b", "", "3" }, new[] { lvLeft.Items[1].Text, lvLeft.Items[1].SubItems[1].Text, lvLeft.Items[2].Text, lvLeft.Items[3].Text });
			Assert.Equal(Color.Red, lvLeft.Items[1].ForeColor);
			Assert.True(lvLeft.Items[1].Font.Bold);
			Assert.Equal(Color.LightGoldenrodYellow, lvLeft.Items[2].BackColor);
			Assert.Equal("    x", lvRight.Items[1].SubItems[1].Text);
			Assert.Equal(Color.DarkGreen, lvRight.Items[2].ForeColor);
			Assert.Equal(Color.LightGoldenrodYellow, lvRight.Items[2].BackColor);
			Assert.Equal("c", lvRight.Items[3].SubItems[1].Text);
		}
	}
}
