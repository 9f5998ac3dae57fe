using UnityEngine;
using System;
using System.Globalization;

namespace Google2u
{
  [Serializable]
	/// <summary>
	/// Health row.
	/// This is the 'data definition' class for defining each row
	/// of the Health table, defining C# representation of the data.
	///
	/// This file was automatically generated, and any manual changes will
	/// be lost in future auto-generation.
	/// </summary>
	public class GSHealthRow : IGoogle2uRow
	{
		#region Accessor and Mutators
		public int HealthPoints;
		public float DropProbability;
		#endregion

		#region Constructors
		/// <summary>
		/// A failed parse logs an error and leaves the field at 0, so the row is still created.
		/// </summary>
		public GSHealthRow( string _ID, string _HealthPoints, string _DropProbability)
		{
			int HealthPoints_base;
			if (int.TryParse(_HealthPoints, NumberStyles.Any, CultureInfo.InvariantCulture, out HealthPoints_base)) {
				HealthPoints = HealthPoints_base;
			}
			else {
				Debug.LogError("Failed To Convert HealthPoints string: " + _HealthPoints + " to int");
			}
			float DropProbability_base;
			// The value is stored as parsed, with no check that it lies in 0–1. Under the
			// invariant culture "0.25" parses and "0,25" becomes 25.
			if (float.TryParse(_DropProbability, NumberStyles.Any, CultureInfo.InvariantCulture, out DropProbability_base)) {
				DropProbability = DropProbability_base;
			}
			else {
				Debug.LogError("Failed To Convert DropProbability string: " + _DropProbability + " to float");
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
		/// Index 0 is HealthPoints and index 1 is DropProbability. Any other index returns an empty
		/// string.
		/// </summary>
		public string GetStringDataByIndex(int index)
		{
			string value =  string.Empty;
			switch(index) {
				case 0:
					value = HealthPoints.ToString();
					break;
				case 1:
					// ToString uses the current culture, so the output may differ from the
					// invariant text that was read in.
					value = DropProbability.ToString();
					break;
			}
			return value;
		}

		public string GetStringData(string colID)
		{
			string value =  string.Empty;
			switch(colID) {
				case "HealthPoints":
					value = HealthPoints.ToString();
					break;
				case "DropProbability":
					value = DropProbability.ToString();
					break;
			}
			return value;
		}
		#endregion

		public override string ToString ()
		{
            string s = string.Empty;
			s += "{" + "HealthPoints : " + HealthPoints.ToString() + "} ";
			s += "{" + "DropProbability : " + DropProbability.ToString() + "} ";
			return s;
		}
	} // GSHealthRow
} // Google2u
