namespace DiffControl
{
	using System;
	using System.Reflection;
	using System.Windows.Forms;

	/// <summary>
	/// A ListView that tells when the user scrolls it with its scroll bars or the mouse wheel, and
	/// that another list can scroll by a step without it telling.
	/// </summary>
	public class ScrollableListView : ListView
	{
		private const int WM_HSCROLL = 0x114;
		private const int WM_VSCROLL = 0x115;

		public event ScrollEventHandler ScrollVertical;
		public event ScrollEventHandler ScrollHorizontal;
		public event MouseEventHandler ScrollMouseWheel;

		/// <summary>
		/// The scroll bars send their steps here, the step in the low word of WParam and the thumb
		/// position in the high word.
		/// </summary>
		protected override void WndProc(ref Message m)
		{
			if ((m.Msg == WM_VSCROLL || m.Msg == WM_HSCROLL) && !RepeatedOnMouseUp(m.Msg))
			{
				int wParam = (int)m.WParam.ToInt64();
				ScrollEventArgs e = new ScrollEventArgs((ScrollEventType)(wParam & 0xFFFF), wParam >> 16);
				if (m.Msg == WM_VSCROLL && ScrollVertical!=null)
					ScrollVertical(this, e);
				else if (m.Msg == WM_HSCROLL && ScrollHorizontal!=null)
					ScrollHorizontal(this, e);
			}
			base.WndProc(ref m);
		}

		/// <summary>
		/// Mono's bar sends an arrow's step when the mouse goes down and again when it comes up,
		/// while the bar still holds the mouse: the second is no new step.
		/// </summary>
		private bool RepeatedOnMouseUp(int msg)
		{
			ScrollBar bar = Bar(msg);
			return bar != null && bar.Capture && Control.MouseButtons == MouseButtons.None;
		}

		/// <summary>
		/// Mono's ListView keeps its scroll bars in internal fields; on Windows there are none.
		/// </summary>
		private ScrollBar Bar(int msg)
		{
			FieldInfo field = typeof(ListView).GetField(msg == WM_VSCROLL ? "v_scroll" : "h_scroll", BindingFlags.Instance | BindingFlags.NonPublic);
			return field == null ? null : (ScrollBar)field.GetValue(this);
		}

		protected override void OnMouseWheel(MouseEventArgs e)
		{
			if (ScrollMouseWheel!=null)
				ScrollMouseWheel(this, e);
			base.OnMouseWheel(e);
		}

		public void performScrollVertical(ScrollEventType type)
		{
			performScroll(WM_VSCROLL, type);
		}

		public void performScrollHorizontal(ScrollEventType type)
		{
			performScroll(WM_HSCROLL, type);
		}

		/// <summary>
		/// Mono's ListView ignores scroll messages, so its bar is moved; the native Windows list
		/// scrolls on the message. Neither goes through WndProc above, so this list raises no
		/// event of its own.
		/// </summary>
		private void performScroll(int msg, ScrollEventType type)
		{
			ScrollBar bar = Bar(msg);
			if (bar == null)
			{
				Message m = Message.Create(Handle, msg, (IntPtr)(int)type, IntPtr.Zero);
				base.WndProc(ref m);
				return;
			}
			int value = bar.Value;
			switch (type)
			{
				case ScrollEventType.SmallDecrement:
					value -= bar.SmallChange;
					break;
				case ScrollEventType.SmallIncrement:
					value += bar.SmallChange;
					break;
				case ScrollEventType.LargeDecrement:
					value -= bar.LargeChange;
					break;
				case ScrollEventType.LargeIncrement:
					value += bar.LargeChange;
					break;
				case ScrollEventType.First:
					value = bar.Minimum;
					break;
				case ScrollEventType.Last:
					value = bar.Maximum;
					break;
			}
			// The bar's highest value leaves one page, LargeChange, showing.
			bar.Value = Math.Max(bar.Minimum, Math.Min(value, bar.Maximum - bar.LargeChange + 1));
		}
	}
}
