using UnityEngine;
using System;
using System.Globalization;

namespace Google2u
{
  [Serializable]
	/// <summary>
	/// Settings row.
	/// This is the 'data definition' class for defining each row
	/// of the Settings table, defining C# representation of the data.
	///
	/// This file was automatically generated, and any manual changes will
	/// be lost in future auto-generation.
	/// </summary>
	public class GSSettingsRow : IGoogle2uRow
	{
		#region Accessor and Mutators
		public float Value;
		#endregion

		#region Constructors
		/// <summary>
		/// The row is identified by _ID, and only Value is stored. A failed parse logs an error and
		/// leaves Value at 0f.
		/// </summary>
		public GSSettingsRow( string _ID, string _Value)
		{
			float Value_base;
			// With the invariant culture, ',' is read as a thousands separator, so "2,5" becomes
			// 25.
			if (float.TryParse(_Value, NumberStyles.Any, CultureInfo.InvariantCulture, out Value_base)) {
				Value = Value_base;
			}
			else {
				Debug.LogError("Failed To Convert Value string: " + _Value + " to float");
			}
		}
		#endregion

		#region IGoogle2uRow implementation
		/// <summary>
		/// Must equal the number of cases in GetStringDataByIndex.
		/// </summary>
		public int Length {
			get {
				return 1;
			}
		}

		public string this[int i] {
			get {
				return GetStringDataByIndex(i);
			}
		}

		public string GetStringDataByIndex(int index)
		{
			string value =  string.Empty;
			switch(index) {
				case 0:
					value = Value.ToString();
					break;
			}
			return value;
		}

		/// <summary>
		/// Only the exact name "Value" matches. Any other name returns an empty string.
		/// </summary>
		public string GetStringData(string colID)
		{
			string value =  string.Empty;
			switch(colID) {
				case "Value":
					value = Value.ToString();
					break;
			}
			return value;
		}
		#endregion

		public override string ToString ()
		{
            string s = string.Empty;
			s += "{" + "Value : " + Value.ToString() + "} ";
			return s;
		}
	} // GSSettingsRow
} // Google2u
