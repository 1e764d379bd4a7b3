namespace DiffControl.Example
{
	using System;
	using System.Windows.Forms;

	/// <summary>
	/// Shows the two files named on the command line side by side: Example.exe left.txt right.txt
	/// </summary>
	public class Program
	{
		[STAThread]
		public static void Main(string[] args)
		{
			Form form = new Form();
			DiffView diffView = new DiffView();
			diffView.Dock = DockStyle.Fill;
			form.Controls.Add(diffView);
			diffView.Init(args[0], args[1], true);
			Application.Run(form);
		}
	}
}
