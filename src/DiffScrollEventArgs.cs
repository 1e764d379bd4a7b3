namespace DiffControl
{
	using System.Windows.Forms;

	public enum DiffSide
	{
		Left,
		Right
	};

	/// <summary>
	/// A scroll of one pane of a DiffView, and which pane it was.
	/// </summary>
	public class DiffScrollEventArgs : ScrollEventArgs
	{
		private DiffSide side;

		public DiffScrollEventArgs(ScrollEventType type, int newValue, DiffSide side) : base(type, newValue)
		{
			this.side = side;
		}

		public DiffSide Side
		{
			get { return side; }
		}
	}
}
