using UnityEngine;
using System.Collections.Generic;
using System;
using System.Globalization;

namespace Google2u
{
  [Serializable]
	/// <summary>
	/// Enemy introduction row.
	/// This is the 'data definition' class for defining each row
	/// of the EnemyIntroduction table, defining C# representation of the data.
	///
	/// This file was automatically generated, and any manual changes will
	/// be lost in future auto-generation.
	/// </summary>
	public class GSEnemyIntroductionRow : IGoogle2uRow
	{
		#region Accessor and Mutators
		public string EnemyType;
		public List<int> SpawnCount = new List<int>();
		#endregion

		#region Constructors
		/// <summary>
		/// EnemyType is trimmed, so stray spaces in the cell do not affect matching on the name. A
		/// null cell throws on Trim or Split, because neither is guarded.
		/// </summary>
		public GSEnemyIntroductionRow( string _ID, string _EnemyType, string _SpawnCount)
		{
			EnemyType = _EnemyType.Trim();
			int SpawnCount_base;
			// Empty pieces are dropped, so "2,,4" gives [2, 4] and an empty cell gives an empty
			// list.
			string[]SpawnCount_Array = _SpawnCount.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
			for (int i = 0; i < SpawnCount_Array.Length; i++) {
				if (int.TryParse(SpawnCount_Array[i], NumberStyles.Any, CultureInfo.InvariantCulture, out SpawnCount_base)) {
					SpawnCount.Add(SpawnCount_base);
				}
				else {
					// A bad entry becomes 0 instead of being skipped, so each entry keeps its
					// position in the list.
					SpawnCount.Add(0);
					Debug.LogError("Failed To Convert SpawnCount string: " + SpawnCount_Array[i] + " to int");
				}
			}
		}
		#endregion

		#region IGoogle2uRow implementation
		/// <summary>
		/// Must equal the number of cases in GetStringDataByIndex. The _ID column is excluded.
		/// </summary>
		public int Length {
			get {
				return 2;
			}
		}

		public string this[int i] {
			get {
				return GetStringDataByIndex(i);
			}
		}

		/// <summary>
		/// Index 0 is EnemyType and index 1 is SpawnCount. Any other index returns an empty string.
		/// </summary>
		public string GetStringDataByIndex(int index)
		{
			string value =  string.Empty;
			switch(index) {
				case 0:
					value = EnemyType.ToString();
					break;
				case 1:
					value = string.Join(",", SpawnCount);
					break;
			}
			return value;
		}

		/// <summary>
		/// Matching on column names is case-sensitive. Unknown names give an empty string.
		/// </summary>
		public string GetStringData(string colID)
		{
			string value =  string.Empty;
			switch(colID) {
				case "EnemyType":
					value = EnemyType.ToString();
					break;
				case "SpawnCount":
					value = string.Join(",", SpawnCount);
					break;
			}
			return value;
		}
		#endregion

		public override string ToString ()
		{
            string s = string.Empty;
			s += "{" + "EnemyType : " + EnemyType.ToString() + "} ";
			s += "{" + "SpawnCount : " + string.Join(",", SpawnCount) + "} ";
			return s;
		}
	} // GSEnemyIntroductionRow
} // Google2u
