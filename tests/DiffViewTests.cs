/*
 * Tests show a DiffView in a real Form and drive its two panes through their own non-public input
 * members, as a user's keys, clicks, wheel and scroll bars would. The constructor finds the panes
 * by control name and records each event of the view's three scroll events in one list. Load
 * writes both texts to temporary files and passes them to Init, and Call invokes a pane's hidden
 * member; both pump messages afterwards, so the tests read the panes, clipboard, top rows and
 * events only after the view has reacted.
 */
namespace DiffControl.Tests
{
	using System;
	using System.Collections.Generic;
	using System.Drawing;
	using System.IO;
	using System.Linq;
	using System.Reflection;
	using System.Windows.Forms;
	using Xunit;

	/// <summary>
	/// Each test shows a DiffView in a Form and drives its panes through their own input members.
	/// </summary>
	public class DiffViewTests
	{
		/// <summary>
		/// Finds protected and private instance members, such as OnKeyDown, WndProc and Mono's
		/// scroll bar fields.
		/// </summary>
		private const BindingFlags Hidden = BindingFlags.Instance | BindingFlags.NonPublic;

		private Form form = new Form();
		private DiffView view = new DiffView();
		private ListView lvLeft;
		private ListView lvRight;
		/// <summary>
		/// Tests assert how many events arrived and which side each names, clearing the list
		/// between steps.
		/// </summary>
		private List<DiffScrollEventArgs> events = new List<DiffScrollEventArgs>();

		public DiffViewTests()
		{
			view.Dock = DockStyle.Fill;
			form.Controls.Add(view);
			form.Show();
			lvLeft = (ListView)view.Controls["lvLeft"];
			lvRight = (ListView)view.Controls["lvRight"];
			view.ScrollVertical += (sender, e) => events.Add(e);
			view.ScrollHorizontal += (sender, e) => events.Add(e);
			view.ScrollMouseWheel += (sender, e) => events.Add(e);
		}

		private void Load(string left, string right)
		{
			string leftFile = Path.GetTempFileName();
			string rightFile = Path.GetTempFileName();
			File.WriteAllText(leftFile, left);
			File.WriteAllText(rightFile, right);
			view.Init(leftFile, rightFile, true);
			// Lets messages queued by Init be handled before a test reads the panes.
			Application.DoEvents();
		}

		private static string Lines(int count)
		{
			return string.Concat(Enumerable.Range(1, count).Select(i => "line " + i + "\n"));
		}

		private static void Call(Control target, string method, params object[] args)
		{
			// Pumping after the call lets the view's reaction to the input finish before the test
			// asserts.
			target.GetType().GetMethod(method, Hidden).Invoke(target, args);
			Application.DoEvents();
		}

		/// <summary>
		/// Opens the context menu on the pane as a right click does and clicks the item while it is open.
		/// </summary>
		private void ClickMenu(ListView pane, string text)
		{
			ContextMenu menu = (ContextMenu)typeof(DiffView).GetField("contextMenu1", Hidden).GetValue(view);
			Timer timer = new Timer();
			timer.Interval = 50;
			timer.Tick += delegate
			{
				timer.Stop();
				// Single throws unless exactly one menu item has the given text.
				menu.MenuItems.Cast<MenuItem>().Single(item => item.Text == text).PerformClick();
				typeof(ContextMenu).GetMethod("Hide", Hidden).Invoke(menu, null);
			};
			timer.Start();
			// Mono fires timers only in a message loop, so the click comes through one, as a user's does.
			form.BeginInvoke(new MethodInvoker(() => Call(pane, "OnMouseDown", new MouseEventArgs(MouseButtons.Right, 1, 5, 5, 0))));
			// Runs the queued right click, which opens the menu; the timer then clicks the item
			// and hides the menu.
			Application.DoEvents();
		}

		[Fact]
		public void FilesSideBySide()
		{
			// The right side's tab line and y replace left's b, so the left pane gets one padding
			// row with no number, and c is numbered 3 on the left.
			Load("a\nb\nc\n", "a\n\tx\ny\nc\n");

			Assert.Equal(4, lvLeft.Items.Count);
			Assert.Equal(4, lvRight.Items.Count);
			Assert.Equal(new[] { "1", "a" }, new[] { lvLeft.Items[0].Text, lvLeft.Items[0].SubItems[1].Text });
			Assert.Equal(SystemColors.WindowText, lvLeft.Items[0].ForeColor);
			Assert.Equal(new[] { "2", "b", "", "3" }, new[] { lvLeft.Items[1].Text, lvLeft.Items[1].SubItems[1].Text, lvLeft.Items[2].Text, lvLeft.Items[3].Text });
			Assert.Equal(Color.Red, lvLeft.Items[1].ForeColor);
			Assert.True(lvLeft.Items[1].Font.Bold);
			Assert.Equal(Color.LightGoldenrodYellow, lvLeft.Items[2].BackColor);
			// The tab is expected to show as four spaces.
			Assert.Equal("    x", lvRight.Items[1].SubItems[1].Text);
			Assert.Equal(Color.DarkGreen, lvRight.Items[2].ForeColor);
			Assert.Equal(Color.LightGoldenrodYellow, lvRight.Items[2].BackColor);
			Assert.Equal("c", lvRight.Items[3].SubItems[1].Text);
		}

		[Fact]
		public void EmptyFileIsAllPadding()
		{
			Load("", "x\ny\n");

			// An empty left file gives one unnumbered padding row for each of the right file's two
			// lines.
			Assert.Equal(new[] { "", "" }, lvLeft.Items.Cast<ListViewItem>().Select(item => item.Text));
			Assert.Equal(Color.LightGoldenrodYellow, lvLeft.Items[1].BackColor);
			Assert.Equal(new[] { "1", "2" }, lvRight.Items.Cast<ListViewItem>().Select(item => item.Text));
			Assert.Equal(Color.DarkGreen, lvRight.Items[1].ForeColor);
		}

		[Fact]
		public void CrlfAgainstLfShowsNoDifference()
		{
			// Only the line endings differ here, so no row may have the changed-line back color.
			view.Init("a\r\nb\r\n", "a\nb\n");

			Assert.Equal(3, lvLeft.Items.Count);
			Assert.Equal(3, lvRight.Items.Count);
			Assert.DoesNotContain(lvLeft.Items.Cast<ListViewItem>().Concat(lvRight.Items.Cast<ListViewItem>()), item => item.BackColor == Color.LightGoldenrodYellow);
		}

		[Fact]
		public void CopyPutsSelectedLines()
		{
			Load("a\nb\nc\nd\n", "a\nc\nd\n");
			// Selected out of order; the copy is expected in row order, each line ending in CRLF.
			lvLeft.Items[2].Selected = true;
			lvLeft.Items[1].Selected = true;

			Call(lvLeft, "OnKeyDown", new KeyEventArgs(Keys.Control | Keys.C));
			Assert.Equal("b\r\nc\r\n", Clipboard.GetText());

			// The right pane's rows are a, padding, c, d; with rows 1 and 2 mirrored from the
			// left, adding row 3 copies c and d, while the padding row adds no line.
			lvRight.Items[3].Selected = true;
			ClickMenu(lvRight, "Copy");
			Assert.Equal("c\r\nd\r\n", Clipboard.GetText());
		}

		[Fact]
		public void PaddingOnlyCopiesNothing()
		{
			Load("a\nb\n", "a\n");
			// A known clipboard value shows that copying only a padding row leaves the clipboard
			// unchanged.
			Clipboard.SetText("before");
			lvRight.Items[1].Selected = true;

			Call(lvRight, "OnKeyDown", new KeyEventArgs(Keys.Control | Keys.C));
			Assert.Equal("before", Clipboard.GetText());
		}

		[Fact]
		public void CopyAllPutsThePanesText()
		{
			Load("a\nb\n", "a\nc\n");

			ClickMenu(lvLeft, "Copy All");
			// Copy All joins the pane's lines with CRLF and adds no line break after the last.
			Assert.Equal("a\r\nb", Clipboard.GetText());
		}

		[Fact]
		public void ScrollBarStepMovesTheOtherPaneOnce()
		{
			Load(Lines(100), Lines(100));

			// 0x115 is a vertical scroll with the step in the low word; the other pane moves one
			// row, this pane keeps its top row, and exactly one event names the left side.
			Call(lvLeft, "WndProc", Message.Create(lvLeft.Handle, 0x115, (IntPtr)ScrollEventType.SmallIncrement, IntPtr.Zero));
			Assert.Equal(1, lvRight.TopItem.Index);
			Assert.Equal(0, lvLeft.TopItem.Index);
			DiffScrollEventArgs e = Assert.Single(events);
			Assert.Equal(ScrollEventType.SmallIncrement, e.Type);
			Assert.Equal(DiffSide.Left, e.Side);

			events.Clear();
			int x = lvLeft.Items[0].Bounds.X;
			// 0x114 is a horizontal scroll; a large step moves the left pane's first item left.
			Call(lvRight, "WndProc", Message.Create(lvRight.Handle, 0x114, (IntPtr)ScrollEventType.LargeIncrement, IntPtr.Zero));
			Assert.True(lvLeft.Items[0].Bounds.X < x);
			Assert.Equal(DiffSide.Right, Assert.Single(events).Side);
		}

		[Fact]
		public void ArrowStepRepeatedOnMouseUpIsNoNewStep()
		{
			Load(Lines(100), Lines(100));
			// Mono's arrow sends its step again as the mouse comes up, while its bar still holds the mouse.
			ScrollBar bar = (ScrollBar)typeof(ListView).GetField("v_scroll", Hidden).GetValue(lvLeft);
			// A captured bar with no mouse button down is taken for a repeated step, so nothing is
			// mirrored or raised.
			bar.Capture = true;

			Call(lvLeft, "WndProc", Message.Create(lvLeft.Handle, 0x115, (IntPtr)ScrollEventType.SmallIncrement, IntPtr.Zero));
			bar.Capture = false;
			Assert.Equal(0, lvRight.TopItem.Index);
			Assert.Empty(events);
		}

		[Fact]
		public void WheelScrollsTheOtherPaneByDeltaOver40()
		{
			Load(Lines(100), Lines(100));

			// A delta of -120 moves the other pane 120 / 40 = 3 rows down; the event carries the
			// delta as its NewValue.
			Call(lvLeft, "OnMouseWheel", new MouseEventArgs(MouseButtons.None, 0, 5, 5, -120));
			Assert.Equal(3, lvRight.TopItem.Index);
			DiffScrollEventArgs e = Assert.Single(events);
			Assert.Equal(new object[] { ScrollEventType.SmallIncrement, -120, DiffSide.Left }, new object[] { e.Type, e.NewValue, e.Side });

			// 39 is under 40, so the other pane keeps its top row.
			Call(lvLeft, "OnMouseWheel", new MouseEventArgs(MouseButtons.None, 0, 5, 5, 39));
			Assert.Equal(3, lvRight.TopItem.Index);
		}

		[Fact]
		public void SelectionIsMirrored()
		{
			Load(Lines(100), Lines(100));

			lvLeft.Items[60].Selected = true;
			Application.DoEvents();
			Assert.Equal(new[] { 60 }, lvRight.SelectedIndices.Cast<int>());
			// The range lets row 60 be anywhere within the other pane's visible rows.
			Assert.InRange(lvRight.TopItem.Index, 45, 60);

			lvLeft.Items[60].Selected = false;
			Assert.Empty(lvRight.SelectedIndices);
		}

		[Fact]
		public void ResizePutsTheSplitterInTheMiddle()
		{
			form.Width = 640;
			Application.DoEvents();

			Assert.Equal(view.Width / 2, view.Controls.OfType<Splitter>().Single().SplitPosition);
		}
	}
}
