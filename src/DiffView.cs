/*
 * A side-by-side diff viewer control with two list-view panes. The Init overloads turn both inputs
 * into line lists, run Diff over them, and walk the hunks to write rows into each pane. Changed
 * hunks are padded with blank rows so both panes always hold the same number of rows. Because of
 * that shared row count, the scroll, wheel and selection handlers can mirror one pane onto the
 * other by index. Copy commands map selected rows back to the stored line lists, while Copy All
 * uses the full text kept by Init.
 */
namespace DiffControl
{
	using System;
	using System.Collections;
	using System.ComponentModel;
	using System.Drawing;
	using System.Text;
	using System.Windows.Forms;
	using System.IO;

	using Algorithm.Diff;

	public class DiffView : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Chooses row styling in WriteBlock: Same keeps the pane's font and colours, while Left
		/// and Right rows are bold on light yellow, in red or dark green.
		/// </summary>
		private enum DiffType
		{
			Same,
			Left,
			Right
		};

		public delegate void DiffScrollEventHandler(object sender, DiffScrollEventArgs e);

		public event DiffScrollEventHandler ScrollVertical;
		public event DiffScrollEventHandler ScrollHorizontal;
		public event DiffScrollEventHandler ScrollMouseWheel;

		private Splitter splitter1;
		private ScrollableListView lvLeft;
		private ScrollableListView lvRight;
		private ColumnHeader chLeft;
		private ColumnHeader chRight;
		private ColumnHeader chNumberLeft;
		private ColumnHeader chNumberRight;
		private ContextMenu contextMenu1;
		private MenuItem menuItemCopy;
		/// <summary>
		/// Full text of each side, kept for Copy All; the file overload rejoins lines with CRLF,
		/// while the string overload keeps the text as given.
		/// </summary>
		private string fullLeft;
		private string fullRight;
		private MenuItem menuItemCopyAll;
		/// <summary>
		/// One bold font for the changed rows of both panes, made anew by each Init.
		/// </summary>
		private Font boldFont;

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Line lists the panes were built from; copySelected indexes them with a row's line number
		/// minus one.
		/// </summary>
		private System.Collections.IList linesLeft = new string[]{};
		private System.Collections.IList linesRight = new string[]{};

		public DiffView()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			// Each pane's scroll and wheel events are mirrored onto the other pane and re-raised
			// as this control's events, tagged with the side they came from.
			lvLeft.ScrollVertical += new ScrollEventHandler(LeftScrollVertical);
			lvRight.ScrollVertical += new ScrollEventHandler(RightScrollVertical);
			lvLeft.ScrollHorizontal += new ScrollEventHandler(LeftScrollHorizontal);
			lvRight.ScrollHorizontal += new ScrollEventHandler(RightScrollHorizontal);
		
			lvLeft.ScrollMouseWheel += new MouseEventHandler(LeftScrollMouseWheel);
			lvRight.ScrollMouseWheel += new MouseEventHandler(RightScrollMouseWheel);
		}

		private void LeftScrollVertical(object sender, ScrollEventArgs e)
		{
			// Only the scroll type is passed on, not e.NewValue, so the other pane moves by the
			// same kind of step; equal row counts keep the rows aligned.
			lvRight.performScrollVertical(e.Type);
			if (ScrollVertical!=null)
				ScrollVertical(sender, new DiffScrollEventArgs(e.Type, e.NewValue, DiffSide.Left));
		}

		private void RightScrollVertical(object sender, ScrollEventArgs e)
		{
			lvLeft.performScrollVertical(e.Type);
			if (ScrollVertical!=null)
				ScrollVertical(sender, new DiffScrollEventArgs(e.Type, e.NewValue, DiffSide.Right));
		}

		private void LeftScrollHorizontal(object sender, ScrollEventArgs e)
		{
			lvRight.performScrollHorizontal(e.Type);
			if (ScrollHorizontal!=null)
				ScrollHorizontal(sender, new DiffScrollEventArgs(e.Type, e.NewValue, DiffSide.Left));
		}

		private void RightScrollHorizontal(object sender, ScrollEventArgs e)
		{
			lvLeft.performScrollHorizontal(e.Type);
			if (ScrollHorizontal!=null)
				ScrollHorizontal(sender, new DiffScrollEventArgs(e.Type, e.NewValue, DiffSide.Right));
		}


		private void LeftScrollMouseWheel (object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// Worked example: a Delta of 120 gives 3 upward steps, and -120 gives -3, so the loop
			// runs for i = 0, -1 and -2, making three downward steps. A delta smaller than 40 in
			// size gives no steps but still raises the event, which carries the raw Delta.
			int numOfLines = e.Delta / 40;
			if(e.Delta >= 0)
			{
				for(int i = 0; i < numOfLines; i++)
					lvRight.performScrollVertical(ScrollEventType.SmallDecrement);
			}
			else
			{
				for(int i = 0; i > numOfLines; i--)
					lvRight.performScrollVertical(ScrollEventType.SmallIncrement);
			}
			if (ScrollMouseWheel!=null)
				ScrollMouseWheel(sender, new DiffScrollEventArgs(e.Delta >= 0 ? ScrollEventType.SmallDecrement : ScrollEventType.SmallIncrement, e.Delta, DiffSide.Left));
		}
		
		/// <summary>
		/// Same as LeftScrollMouseWheel, with the left pane following the right.
		/// </summary>
		private void RightScrollMouseWheel (object sender, System.Windows.Forms.MouseEventArgs e)
		{
			int numOfLines = e.Delta / 40;
			if(e.Delta >= 0)
			{
				for(int i = 0; i < numOfLines; i++)
					lvLeft.performScrollVertical(ScrollEventType.SmallDecrement);
			}
			else
			{
				for(int i = 0; i > numOfLines; i--)
					lvLeft.performScrollVertical(ScrollEventType.SmallIncrement);
			}
			if (ScrollMouseWheel!=null)
				ScrollMouseWheel(sender, new DiffScrollEventArgs(e.Delta >= 0 ? ScrollEventType.SmallDecrement : ScrollEventType.SmallIncrement, e.Delta, DiffSide.Right));
		}
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
				// The bold font made by Init belongs to this control and is released here with the
				// designer components.
				if (boldFont != null)
					boldFont.Dispose();
			}
			base.Dispose( disposing );
		}


		#region Windows Form Designer

		private void InitializeComponent() {
      this.lvLeft = new DiffControl.ScrollableListView();
      this.chNumberLeft = new System.Windows.Forms.ColumnHeader();
      this.chLeft = new System.Windows.Forms.ColumnHeader();
      this.splitter1 = new System.Windows.Forms.Splitter();
      this.lvRight = new DiffControl.ScrollableListView();
      this.chNumberRight = new System.Windows.Forms.ColumnHeader();
      this.chRight = new System.Windows.Forms.ColumnHeader();
      this.contextMenu1 = new System.Windows.Forms.ContextMenu();
      this.menuItemCopy = new System.Windows.Forms.MenuItem();
      this.menuItemCopyAll = new System.Windows.Forms.MenuItem();
      this.SuspendLayout();
			// 
			// lvLeft
			// 
      this.lvLeft.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																			  this.chNumberLeft,
																			  this.chLeft});
      this.lvLeft.Dock = System.Windows.Forms.DockStyle.Left;
      this.lvLeft.FullRowSelect = true;
      this.lvLeft.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
      this.lvLeft.HideSelection = false;
      this.lvLeft.Location = new System.Drawing.Point(0, 0);
      this.lvLeft.Name = "lvLeft";
      this.lvLeft.Size = new System.Drawing.Size(145, 305);
      this.lvLeft.TabIndex = 0;
      this.lvLeft.View = System.Windows.Forms.View.Details;
      this.lvLeft.SelectedIndexChanged += new System.EventHandler(this.lvLeft_SelectedIndexChanged);
      this.lvLeft.KeyDown += new System.Windows.Forms.KeyEventHandler(this.lv_KeyDown);
      this.lvLeft.MouseDown += new System.Windows.Forms.MouseEventHandler(this.lvLeft_MouseDown);
			// 
			// chNumberLeft
			// 
      this.chNumberLeft.Text = "Line";
      this.chNumberLeft.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
      this.chNumberLeft.Width = 50;
			// 
			// chLeft
			// 
      this.chLeft.Text = "Left";
      this.chLeft.Width = 1000;
			// 
			// splitter1
			// 
      this.splitter1.Location = new System.Drawing.Point(145, 0);
      this.splitter1.Name = "splitter1";
      this.splitter1.Size = new System.Drawing.Size(3, 305);
      this.splitter1.TabIndex = 1;
      this.splitter1.TabStop = false;
			// 
			// lvRight
			// 
      this.lvRight.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																				 this.chNumberRight,
																				 this.chRight});
      this.lvRight.Dock = System.Windows.Forms.DockStyle.Fill;
      this.lvRight.FullRowSelect = true;
      this.lvRight.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
      this.lvRight.HideSelection = false;
      this.lvRight.Location = new System.Drawing.Point(148, 0);
      this.lvRight.Name = "lvRight";
      this.lvRight.Size = new System.Drawing.Size(277, 305);
      this.lvRight.TabIndex = 2;
      this.lvRight.View = System.Windows.Forms.View.Details;
      this.lvRight.SelectedIndexChanged += new System.EventHandler(this.lvRight_SelectedIndexChanged);
      this.lvRight.KeyDown += new System.Windows.Forms.KeyEventHandler(this.lv_KeyDown);
      this.lvRight.MouseDown += new System.Windows.Forms.MouseEventHandler(this.lvRight_MouseDown);
			// 
			// chNumberRight
			// 
      this.chNumberRight.Text = "Line";
      this.chNumberRight.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
      this.chNumberRight.Width = 50;
			// 
			// chRight
			// 
      this.chRight.Text = "Right";
      this.chRight.Width = 1000;
			// 
			// contextMenu1
			// 
      this.contextMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																				  this.menuItemCopy,
																				  this.menuItemCopyAll});
			// 
			// menuItemCopy
			// 
      this.menuItemCopy.Index = 0;
      this.menuItemCopy.Text = "Copy";
      this.menuItemCopy.Click += new System.EventHandler(this.menuItemCopy_Click);
			// 
			// menuItemCopyAll
			// 
      this.menuItemCopyAll.Index = 1;
      this.menuItemCopyAll.Text = "Copy All";
      this.menuItemCopyAll.Click += new System.EventHandler(this.menuItemCopyAll_Click);
			// 
			// DiffView
			// 
      this.Controls.Add(this.lvRight);
      this.Controls.Add(this.splitter1);
      this.Controls.Add(this.lvLeft);
      this.Name = "DiffView";
      this.Size = new System.Drawing.Size(425, 305);
      this.SizeChanged += new System.EventHandler(this.DiffView_SizeChanged);
      this.ResumeLayout(false);
    }
		#endregion

		/// <summary>
		/// Reads both files line by line, keeps their CRLF-joined text for Copy All, then builds
		/// the panes from the line arrays.
		/// </summary>
		public void Init(string leftFileName, string rightFileName, bool readFromFiles)
		{
			string[] fileLinesLeft = LoadFileLines(leftFileName);
			string[] fileLinesRight = LoadFileLines(rightFileName);

			fullLeft = string.Join("\r\n", fileLinesLeft);
			fullRight = string.Join("\r\n", fileLinesRight);
			
			Init(fileLinesLeft, fileLinesRight);
		}
		public void Init(string leftText, string rightText)
		{
			fullLeft = leftText;
			fullRight = rightText;

			// Removing every CR before splitting on LF makes CRLF and LF input produce the same
			// lines; text ending in a newline yields a final empty line.
			leftText = leftText.Replace("\r", "");
			rightText = rightText.Replace("\r", "");

			Init(leftText.Split(new char[]{'\n'}),
				rightText.Split(new char[]{'\n'}));
		}

		public void Init(IList linesLeft, IList linesRight)
		{
			this.linesLeft = linesLeft;
			this.linesRight = linesRight;

			lvLeft.Items.Clear();
			lvRight.Items.Clear();
			// The cleared rows held the last bold font, so it is released before the next is made.
			if(boldFont != null)
				boldFont.Dispose();
			boldFont = new Font(lvLeft.Font, FontStyle.Bold);

			Diff diff = new Diff(linesLeft, linesRight, (IComparer)null, (IHashCodeProvider)null);
			StringWriter s = new StringWriter();
			diff.WriteUnifiedDiff(s);
			
			// Each pane counts its own side's line numbers; padding rows do not advance them.
			int lineCountLeft = 0;
			int lineCountRight = 0;
			foreach (Diff.Hunk hunk in diff) 
			{
				if(hunk.Same)
				{
					// In a Same hunk both sides hold equal lines, so both panes are written from
					// hunk.Left.
					WriteBlock(ref lineCountLeft, lvLeft, hunk.Left);
					WriteBlock(ref lineCountRight, lvRight, hunk.Left);
				}
				else
				{
					// Example: a changed hunk with 2 left lines and 5 right lines gives fillUp 5,
					// so the left pane gets 2 bold rows plus 3 blank rows, the right pane gets 5
					// rows, and both grow by 5.
					int fillUp = (hunk.Left.Count > hunk.Right.Count) ? hunk.Left.Count : hunk.Right.Count;

					WriteBlock(ref lineCountLeft, lvLeft, hunk.Left, fillUp, DiffType.Left);
					WriteBlock(ref lineCountRight, lvRight, hunk.Right, fillUp, DiffType.Right);
				}
			}
		}

		/// <summary>
		/// ReadLine drops the line terminators, and errors from opening or reading the file are
		/// passed to the caller.
		/// </summary>
		private string[] LoadFileLines(string file)
		{
			ArrayList al = new ArrayList();
			using(StreamReader rd = new StreamReader(file))
			{
				string s;
				while((s = rd.ReadLine()) != null)
					al.Add(s);
			}
			return (string[])al.ToArray(typeof(string));
		}
		
		private void WriteBlock(ref int lineCount, ListView lv, Range range)
		{
			WriteBlock(ref lineCount, lv, range, 0, DiffType.Same);
		}

		private void WriteBlock(ref int lineCount, ListView lv, Range range, int fillUp, DiffType type)
		{
			// count tracks the rows written from the range, so the padding loop adds fillUp minus
			// count blank rows; Same blocks pass a fillUp of 0 and get none.
			int count = 0;
			Font f;
			switch(type)
			{
				case DiffType.Left:
				case DiffType.Right:
					f = boldFont;
					break;
				default:
					f = lv.Font;
					break;
			}

			foreach(object o in range)
			{
				string line = o.ToString();

				// Replacement because the TAB will be replaced by 4 " ".
				line = line.Replace("\t", "    ");

				lineCount++;
				// The row's text is its line number, which copySelected parses back to find the
				// source line.
				ListViewItem li = lv.Items.Add(lineCount.ToString());
				// Makes the row's colours and font apply to the text column as well.
				li.UseItemStyleForSubItems = true;
				li.SubItems.Add(line);
				
				if(type == DiffType.Left)
				{
					li.BackColor = Color.LightGoldenrodYellow;
					li.ForeColor = Color.Red;
					li.Font = f;
				}
				else if(type ==  DiffType.Right)
				{
					li.BackColor = Color.LightGoldenrodYellow;
					li.ForeColor = Color.DarkGreen;
					li.Font = f;
				}
				count ++;
			}

			for(; count < fillUp; count ++)
			{
				// Padding rows have empty text, which is how copySelected tells them apart from
				// real lines.
				ListViewItem li = lv.Items.Add("");
				li.BackColor = Color.LightGoldenrodYellow;
			}
		}
		
		private void menuItemCopyAll_Click(object sender, System.EventArgs e)
		{
			// SourceControl is the pane the menu was opened on by the MouseDown handlers.
			if(contextMenu1.SourceControl == lvLeft)
				Clipboard.SetDataObject(fullLeft);
			else if(contextMenu1.SourceControl == lvRight)
				Clipboard.SetDataObject(fullRight);
		}

		private void menuItemCopy_Click(object sender, System.EventArgs e)
		{
			ListView lv = (ListView) contextMenu1.SourceControl;
			copySelected(lv);
		}

		private void lv_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if(e.KeyCode == Keys.C && e.Control)
			{
				ListView lv = (ListView) sender;
				copySelected(lv);
			}
		}

		private void copySelected(ListView lv)
		{
			int countFrom = int.MaxValue;
			int countTo = int.MinValue;
			foreach(ListViewItem li in lv.SelectedItems)
			{
				if(li.Text == "")
					continue;
				int count = Convert.ToInt32(li.Text);

				if(countFrom > count)
					countFrom = count;
				if(countTo < count)
					countTo = count;
			}
			if(countFrom == int.MaxValue || countTo == int.MinValue)
				return;

			// switch it from 1 to 0 based
			countFrom--;
			countTo--;
				
			StringBuilder text = new StringBuilder(countTo - countFrom + 1);
			// Any pane other than lvLeft reads from linesRight.
			if(lv == lvLeft)
				for(int i = countFrom; i <= countTo; i++)
				{
					text.Append(linesLeft[i]);
					text.Append("\r\n");
				}
			else
				for(int i = countFrom; i <= countTo; i++)
				{
					text.Append(linesRight[i]);
					text.Append("\r\n");
				}
			Clipboard.SetDataObject(text.ToString());
		}

		private void lvRight_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if(e.Button == MouseButtons.Right)
				contextMenu1.Show(lvRight, new Point(e.X, e.Y));
		}

		private void lvLeft_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if(e.Button == MouseButtons.Right)
				contextMenu1.Show(lvLeft, new Point(e.X, e.Y));
		}

		private void DiffView_SizeChanged(object sender, System.EventArgs e)
		{
			// Keeps the splitter at half the control's width on every resize.
			splitter1.SplitPosition = this.Size.Width/2;
		}


		/// <summary>
		/// Selecting a row selects the same row index in the left pane and scrolls it into view;
		/// equal row counts keep that index valid. Only the first selected index is mirrored, and
		/// clearing the selection here clears the left pane's too.
		/// </summary>
		private void lvRight_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if(lvRight.SelectedIndices.Count > 0)
			{
				int index = lvRight.SelectedIndices[0];
				lvLeft.Items[index].Selected = true;
				lvLeft.EnsureVisible(index);
			}
			else
			{
				foreach(ListViewItem li in lvLeft.SelectedItems)
					li.Selected = false;
			}
		}

		/// <summary>
		/// Same as lvRight_SelectedIndexChanged, with the right pane following the left.
		/// </summary>
		private void lvLeft_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if(lvLeft.SelectedIndices.Count > 0)
			{
				int index = lvLeft.SelectedIndices[0];
				lvRight.Items[index].Selected = true;
				lvRight.EnsureVisible(index);
			}
			else
			{
				foreach(ListViewItem li in lvRight.SelectedItems)
					li.Selected = false;
			}
		}
	}
}
