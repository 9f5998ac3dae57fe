/*
 * Turns one row of an enemy table, given as strings, into typed enemy settings, and turns those
 * fields back into strings. The constructor parses each column with the invariant culture and logs
 * any value it cannot convert. Twelve of its thirteen parameters feed the twelve fields. Two
 * columns hold comma-separated lists. The Length, the indexer, GetStringDataByIndex and
 * GetStringData read the same twelve fields in one fixed column order, by position or by name.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Globalization;

namespace Google2u
{
  /// <summary>
  /// Because the class is Serializable and its fields are public, Unity can serialize all twelve
  /// fields, the two List columns included.
  /// </summary>
  [Serializable]
	/// <summary>
	/// Enemies row.
	/// This is the 'data definition' class for defining each row
	/// of the Enemies table, defining C# representation of the data.
	///
	/// This file was automatically generated, and any manual changes will
	/// be lost in future auto-generation.
	/// </summary>
	public class GSEnemiesRow : IGoogle2uRow
	{
		#region Accessor and Mutators
		public float MaxSpeed;
		public float StopDistanceMin;
		public float StopDistanceMax;
		public int Health;
		public bool CanSpawnInCrater;
		public bool SpawnWhenNotNearBomb;
		public float AutoDestroyDistance;
		/// <summary>
		/// This list starts empty rather than null, and the constructor only appends to it, so
		/// callers always get a list, even when the column is blank.
		/// </summary>
		public List<int> ChangePositionAfterShots = new List<int>();
		public float MinDistanceBetweenShootingPositions;
		public int MaxCountPerWave;
		public float EscapeDistance;
		public List<float> CustomValue = new List<float>();
		#endregion

		#region Constructors
		/// <summary>
		/// Each scalar column is parsed on its own, so one bad value does not stop the other fields
		/// from loading. The two list arguments are split with Split, so they must not be null.
		/// </summary>
		public GSEnemiesRow( string _ID, string _MaxSpeed, string _StopDistanceMin, string _StopDistanceMax, string _Health, string _CanSpawnInCrater, string _SpawnWhenNotNearBomb, string _AutoDestroyDistance, string _ChangePositionAfterShots, string _MinDistanceBetweenShootingPositions, string _MaxCountPerWave, string _EscapeDistance, string _CustomValue)
		{
			float MaxSpeed_base;
			// NumberStyles.Any with the invariant culture accepts forms such as "1,000" (read as
			// 1000), "2.5e1" (read as 25) and a leading or trailing sign.
			if (float.TryParse(_MaxSpeed, NumberStyles.Any, CultureInfo.InvariantCulture, out MaxSpeed_base)) {
				MaxSpeed = MaxSpeed_base;
			}
			else {
				// On failure the field keeps its default of 0. Construction still completes, and
				// only the logged error reports the bad value.
				Debug.LogError("Failed To Convert MaxSpeed string: " + _MaxSpeed + " to float");
			}
			float StopDistanceMin_base;
			if (float.TryParse(_StopDistanceMin, NumberStyles.Any, CultureInfo.InvariantCulture, out StopDistanceMin_base)) {
				StopDistanceMin = StopDistanceMin_base;
			}
			else {
				Debug.LogError("Failed To Convert StopDistanceMin string: " + _StopDistanceMin + " to float");
			}
			float StopDistanceMax_base;
			if (float.TryParse(_StopDistanceMax, NumberStyles.Any, CultureInfo.InvariantCulture, out StopDistanceMax_base)) {
				StopDistanceMax = StopDistanceMax_base;
			}
			else {
				Debug.LogError("Failed To Convert StopDistanceMax string: " + _StopDistanceMax + " to float");
			}
			int Health_base;
			// With NumberStyles.Any an integer column accepts "3.0" as 3 but rejects "3.5",
			// because the fractional digits must be zero.
			if (int.TryParse(_Health, NumberStyles.Any, CultureInfo.InvariantCulture, out Health_base)) {
				Health = Health_base;
			}
			else {
				Debug.LogError("Failed To Convert Health string: " + _Health + " to int");
			}
			bool CanSpawnInCrater_base;
			// bool.TryParse takes only "true" or "false", in any letter case. Values such as "1"
			// or "yes" fail and leave the field false.
			if (bool.TryParse(_CanSpawnInCrater, out CanSpawnInCrater_base)) {
				CanSpawnInCrater = CanSpawnInCrater_base;
			}
			else {
				Debug.LogError("Failed To Convert CanSpawnInCrater string: " + _CanSpawnInCrater + " to bool");
			}
			bool SpawnWhenNotNearBomb_base;
			if (bool.TryParse(_SpawnWhenNotNearBomb, out SpawnWhenNotNearBomb_base)) {
				SpawnWhenNotNearBomb = SpawnWhenNotNearBomb_base;
			}
			else {
				Debug.LogError("Failed To Convert SpawnWhenNotNearBomb string: " + _SpawnWhenNotNearBomb + " to bool");
			}
			float AutoDestroyDistance_base;
			if (float.TryParse(_AutoDestroyDistance, NumberStyles.Any, CultureInfo.InvariantCulture, out AutoDestroyDistance_base)) {
				AutoDestroyDistance = AutoDestroyDistance_base;
			}
			else {
				Debug.LogError("Failed To Convert AutoDestroyDistance string: " + _AutoDestroyDistance + " to float");
			}
			// The column is split on commas and empty pieces are dropped, so "2,,4" gives [2, 4]
			// and an empty string gives an empty list.
			string[]ChangePositionAfterShots_Array = _ChangePositionAfterShots.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
			int ChangePositionAfterShots_base;
			for (int i = 0; i < ChangePositionAfterShots_Array.Length; i++) {
				if (int.TryParse(ChangePositionAfterShots_Array[i], NumberStyles.Any, CultureInfo.InvariantCulture, out ChangePositionAfterShots_base)) {
					ChangePositionAfterShots.Add(ChangePositionAfterShots_base);
				}
				else {
					// A piece that fails to parse still adds an entry, 0 here, so "2,x,4" gives
					// [2, 0, 4] and later entries keep their positions.
					ChangePositionAfterShots.Add(0);
					Debug.LogError("Failed To Convert ChangePositionAfterShots string: " + ChangePositionAfterShots_Array[i] + " to int");
				}
			}
			float MinDistanceBetweenShootingPositions_base;
			if (float.TryParse(_MinDistanceBetweenShootingPositions, NumberStyles.Any, CultureInfo.InvariantCulture, out MinDistanceBetweenShootingPositions_base)) {
				MinDistanceBetweenShootingPositions = MinDistanceBetweenShootingPositions_base;
			}
			else {
				Debug.LogError("Failed To Convert MinDistanceBetweenShootingPositions string: " + _MinDistanceBetweenShootingPositions + " to float");
			}
			int MaxCountPerWave_base;
			if (int.TryParse(_MaxCountPerWave, NumberStyles.Any, CultureInfo.InvariantCulture, out MaxCountPerWave_base)) {
				MaxCountPerWave = MaxCountPerWave_base;
			}
			else {
				Debug.LogError("Failed To Convert MaxCountPerWave string: " + _MaxCountPerWave + " to int");
			}
			float EscapeDistance_base;
			if (float.TryParse(_EscapeDistance, NumberStyles.Any, CultureInfo.InvariantCulture, out EscapeDistance_base)) {
				EscapeDistance = EscapeDistance_base;
			}
			else {
				Debug.LogError("Failed To Convert EscapeDistance string: " + _EscapeDistance + " to float");
			}
			string[]CustomValue_Array = _CustomValue.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
			float CustomValue_base;
			for (int i = 0; i < CustomValue_Array.Length; i++) {
				if (float.TryParse(CustomValue_Array[i], NumberStyles.Any, CultureInfo.InvariantCulture, out CustomValue_base)) {
					CustomValue.Add(CustomValue_base);
				}
				else {
					// A failed float piece adds NaN rather than 0, so "1.5,abc" gives [1.5, NaN].
					// Code that reads this list can tell a bad piece from a real zero.
					CustomValue.Add(System.Single.NaN);
					Debug.LogError("Failed To Convert CustomValue string: " + CustomValue_Array[i] + " to float");
				}
			}
		}
		#endregion

		#region IGoogle2uRow implementation
		/// <summary>
		/// The count of 12 matches index cases 0 to 11 below, so a loop from 0 to Length - 1
		/// reaches every field.
		/// </summary>
		public int Length {
			get {
				return 12;
			}
		}

		/// <summary>
		/// The indexer forwards to GetStringDataByIndex, so row[3] returns the Health text.
		/// </summary>
		public string this[int i] {
			get {
				return GetStringDataByIndex(i);
			}
		}

		public string GetStringDataByIndex(int index)
		{
			string value =  string.Empty;
			// The index order follows the field declaration order. Any index outside 0 to 11
			// matches no case and returns an empty string.
			switch(index) {
				case 0:
					// Numbers are formatted with ToString() and the current culture, while the
					// constructor parses with the invariant culture.
					value = MaxSpeed.ToString();
					break;
				case 1:
					value = StopDistanceMin.ToString();
					break;
				case 2:
					value = StopDistanceMax.ToString();
					break;
				case 3:
					value = Health.ToString();
					break;
				case 4:
					value = CanSpawnInCrater.ToString();
					break;
				case 5:
					value = SpawnWhenNotNearBomb.ToString();
					break;
				case 6:
					value = AutoDestroyDistance.ToString();
					break;
				case 7:
					// List columns are joined back with commas, so [2, 0, 4] becomes "2,0,4". This
					// has the same shape the constructor splits.
					value = string.Join(",", ChangePositionAfterShots);
					break;
				case 8:
					value = MinDistanceBetweenShootingPositions.ToString();
					break;
				case 9:
					value = MaxCountPerWave.ToString();
					break;
				case 10:
					value = EscapeDistance.ToString();
					break;
				case 11:
					value = string.Join(",", CustomValue);
					break;
			}
			return value;
		}

		public string GetStringData(string colID)
		{
			string value =  string.Empty;
			// The match on colID is exact and case-sensitive: "maxspeed" or any other unknown name
			// returns an empty string.
			switch(colID) {
				case "MaxSpeed":
					value = MaxSpeed.ToString();
					break;
				case "StopDistanceMin":
					value = StopDistanceMin.ToString();
					break;
				case "StopDistanceMax":
					value = StopDistanceMax.ToString();
					break;
				case "Health":
					value = Health.ToString();
					break;
				case "CanSpawnInCrater":
					value = CanSpawnInCrater.ToString();
					break;
				case "SpawnWhenNotNearBomb":
					value = SpawnWhenNotNearBomb.ToString();
					break;
				case "AutoDestroyDistance":
					value = AutoDestroyDistance.ToString();
					break;
				case "ChangePositionAfterShots":
					value = string.Join(",", ChangePositionAfterShots);
					break;
				case "MinDistanceBetweenShootingPositions":
					value = MinDistanceBetweenShootingPositions.ToString();
					break;
				case "MaxCountPerWave":
					value = MaxCountPerWave.ToString();
					break;
				case "EscapeDistance":
					value = EscapeDistance.ToString();
					break;
				case "CustomValue":
					value = string.Join(",", CustomValue);
					break;
			}
			return value;
		}
		#endregion

		/// <summary>
		/// The result holds one "{Name : value} " group for each of the twelve fields, in column
		/// order, and ends with a trailing space. For example, a row starting with a speed of 3
		/// begins "{MaxSpeed : 3} ".
		/// </summary>
		public override string ToString ()
		{
            string s = string.Empty;
			s += "{" + "MaxSpeed : " + MaxSpeed.ToString() + "} ";
			s += "{" + "StopDistanceMin : " + StopDistanceMin.ToString() + "} ";
			s += "{" + "StopDistanceMax : " + StopDistanceMax.ToString() + "} ";
			s += "{" + "Health : " + Health.ToString() + "} ";
			s += "{" + "CanSpawnInCrater : " + CanSpawnInCrater.ToString() + "} ";
			s += "{" + "SpawnWhenNotNearBomb : " + SpawnWhenNotNearBomb.ToString() + "} ";
			s += "{" + "AutoDestroyDistance : " + AutoDestroyDistance.ToString() + "} ";
			s += "{" + "ChangePositionAfterShots : " + string.Join(",", ChangePositionAfterShots) + "} ";
			s += "{" + "MinDistanceBetweenShootingPositions : " + MinDistanceBetweenShootingPositions.ToString() + "} ";
			s += "{" + "MaxCountPerWave : " + MaxCountPerWave.ToString() + "} ";
			s += "{" + "EscapeDistance : " + EscapeDistance.ToString() + "} ";
			s += "{" + "CustomValue : " + string.Join(",", CustomValue) + "} ";
			return s;
		}
	} // GSEnemiesRow
} // Google2u
