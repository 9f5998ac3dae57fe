using UnityEngine;
using System.Collections.Generic;
using System;

namespace Google2u
{
	/// <summary>
	/// Shared part of the generated tables. Rows are stored in rowIds order and rowNames are the
	/// rowIds names, so a row is found by its position.
	/// </summary>
	public abstract class GSTable<TRow, TIds> : IGoogle2uDB where TRow : class where TIds : struct, Enum
	{
		public readonly string[] rowNames = Enum.GetNames(typeof(TIds));
		public readonly List<TRow> Rows = new List<TRow>();

		public TRow GetRow(TIds in_RowID)
		{
			return Rows[Convert.ToInt32(in_RowID)];
		}

		/// <summary>
		/// The name must match a rowIds name exactly; any other logs an error and returns null.
		/// </summary>
		public TRow GetRow(string in_RowString)
		{
			int i = Array.IndexOf(rowNames, in_RowString);
			if (i >= 0)
				return Rows[i];
			Debug.LogError(in_RowString + " is not a member of the rowIds enumeration.");
			return null;
		}
	}
}
