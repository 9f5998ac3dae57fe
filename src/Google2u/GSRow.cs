using UnityEngine;
using System.Collections.Generic;
using System;
using System.Globalization;

namespace Google2u
{
	/// <summary>
	/// Shared part of the Weapons, Waves and BossBomb rows. The cells are kept as read, in the
	/// order of the row's column names, and parsed with the rules of the generated rows.
	/// </summary>
	[Serializable]
	public abstract class GSRow : IGoogle2uRow
	{
		private readonly string[] _columns;
		private readonly string[] _cells;

		protected GSRow(string[] columns, string[] cells)
		{
			_columns = columns;
			_cells = cells;
		}

		#region IGoogle2uRow implementation
		/// <summary>
		/// The number of cells, the _ID column excluded.
		/// </summary>
		public int Length {
			get {
				return _cells.Length;
			}
		}

		public string this[int i] {
			get {
				return GetStringDataByIndex(i);
			}
		}

		/// <summary>
		/// The cell text as read, so numbers keep their invariant form. Any other index returns an
		/// empty string.
		/// </summary>
		public string GetStringDataByIndex(int index)
		{
			return index >= 0 && index < _cells.Length ? _cells[index] : string.Empty;
		}

		/// <summary>
		/// Column names are matched exactly, including case. An unknown name returns an empty
		/// string, and so does an empty cell.
		/// </summary>
		public string GetStringData(string colID)
		{
			return GetStringDataByIndex(Array.IndexOf(_columns, colID));
		}
		#endregion

		#region Cell parsing
		// As in the generated rows: invariant culture with NumberStyles.Any, and a failed parse
		// logs an error and leaves the type default.
		protected string Text(string col)
		{
			return GetStringData(col).Trim();
		}

		protected float Float(string col)
		{
			return ParseFloat(col, GetStringData(col), 0f);
		}

		protected int Int(string col)
		{
			return ParseInt(col, GetStringData(col));
		}

		// Lists split on commas with empty pieces dropped; a bad entry keeps its slot as NaN
		// (floats) or 0 (ints).
		protected List<float> Floats(string col)
		{
			var list = new List<float>();
			foreach (string s in Split(col))
				list.Add(ParseFloat(col, s, Single.NaN));
			return list;
		}

		protected List<int> Ints(string col)
		{
			var list = new List<int>();
			foreach (string s in Split(col))
				list.Add(ParseInt(col, s));
			return list;
		}

		private string[] Split(string col)
		{
			return GetStringData(col).Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
		}

		private static float ParseFloat(string col, string s, float failed)
		{
			float value;
			if (float.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out value))
				return value;
			Debug.LogError("Failed To Convert " + col + " string: " + s + " to float");
			return failed;
		}

		private static int ParseInt(string col, string s)
		{
			int value;
			if (int.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out value))
				return value;
			Debug.LogError("Failed To Convert " + col + " string: " + s + " to int");
			return 0;
		}
		#endregion
	}
}
