// Stands in for the Algorithm.Diff library, which no package registry serves: a line diff by the
// longest common subsequence, with only the members that DiffControl's DiffView calls.
namespace Algorithm.Diff
{
	using System;
	using System.Collections;
	using System.IO;

	/// <summary>
	/// One side of a hunk: Count items of a list from Start on.
	/// </summary>
	public class Range : IEnumerable
	{
		private IList list;
		private int start;
		private int count;

		internal Range(IList list, int start, int count)
		{
			this.list = list;
			this.start = start;
			this.count = count;
		}

		public int Count
		{
			get { return count; }
		}

		/// <summary>
		/// The first line's number in unified form: the line before it when the range is empty.
		/// </summary>
		internal int FirstLine
		{
			get { return count == 0 ? start : start + 1; }
		}

		public IEnumerator GetEnumerator()
		{
			for (int i = start; i < start + count; i++)
				yield return list[i];
		}
	}

	public class Diff : IEnumerable
	{
		/// <summary>
		/// A run of equal lines (Same) or of changed lines, either side of which may be empty.
		/// </summary>
		public class Hunk
		{
			private bool same;
			private Range left;
			private Range right;

			internal Hunk(bool same, Range left, Range right)
			{
				this.same = same;
				this.left = left;
				this.right = right;
			}

			public bool Same
			{
				get { return same; }
			}

			public Range Left
			{
				get { return left; }
			}

			public Range Right
			{
				get { return right; }
			}
		}

		private IList left;
		private IList right;
		private IComparer comparer;
		private ArrayList hunks = new ArrayList();

		/// <summary>
		/// comparer decides equality when given, else Equals. hashCoder is not needed here.
		/// </summary>
		public Diff(IList left, IList right, IComparer comparer, IHashCodeProvider hashCoder)
		{
			this.left = left;
			this.right = right;
			this.comparer = comparer;

			// lcs[l, r] is the length of the longest common subsequence of left[l..] and right[r..].
			int[,] lcs = new int[left.Count + 1, right.Count + 1];
			for (int l = left.Count - 1; l >= 0; l--)
				for (int r = right.Count - 1; r >= 0; r--)
					lcs[l, r] = Match(l, r) ? lcs[l + 1, r + 1] + 1 : Math.Max(lcs[l + 1, r], lcs[l, r + 1]);

			int lineLeft = 0;
			int lineRight = 0;
			while (lineLeft < left.Count || lineRight < right.Count)
			{
				int startLeft = lineLeft;
				int startRight = lineRight;
				bool same = Match(lineLeft, lineRight);
				while ((lineLeft < left.Count || lineRight < right.Count) && Match(lineLeft, lineRight) == same)
				{
					if (same)
					{
						lineLeft++;
						lineRight++;
					}
					else if (lineRight == right.Count || (lineLeft < left.Count && lcs[lineLeft + 1, lineRight] >= lcs[lineLeft, lineRight + 1]))
						lineLeft++;
					else
						lineRight++;
				}
				hunks.Add(new Hunk(same, new Range(left, startLeft, lineLeft - startLeft), new Range(right, startRight, lineRight - startRight)));
			}
		}

		private bool Match(int l, int r)
		{
			if (l >= left.Count || r >= right.Count)
				return false;
			return comparer != null ? comparer.Compare(left[l], right[r]) == 0 : Equals(left[l], right[r]);
		}

		public IEnumerator GetEnumerator()
		{
			return hunks.GetEnumerator();
		}

		public void WriteUnifiedDiff(TextWriter writer)
		{
			foreach (Hunk hunk in hunks)
			{
				writer.WriteLine("@@ -{0},{1} +{2},{3} @@", hunk.Left.FirstLine, hunk.Left.Count, hunk.Right.FirstLine, hunk.Right.Count);
				WriteLines(writer, hunk.Same ? ' ' : '-', hunk.Left);
				if (!hunk.Same)
					WriteLines(writer, '+', hunk.Right);
			}
		}

		private static void WriteLines(TextWriter writer, char lead, Range range)
		{
			foreach (object line in range)
				writer.WriteLine(lead + line.ToString());
		}
	}
}
