/*
 * Holds one security's identifiers and date range together with an ordered list of price entries,
 * each a date and a price kept as strings.
 */
using System;
using System.Collections.Generic;

namespace Mibelix.Banco.Comm
{
	public class clsKurs
	{
		public string Datum;
		public string Kurs;
		public clsKurs()
		{
		}
	}

	public class clsAktie
	{
		public int ID;
		public string WKN;
		public string ISIN;
		public string Name;
		public string VonDatum;
		public string BisDatum;
		private int mDBAktID = 0;

		public void Clear()
		{
			while (mCol.Count > 0) mCol.RemoveAt(0); 
		}
		public clsAktie()
		{
		}

		public int KursCount 
		{ get{ return mCol.Count;}}

		public clsKurs KursAdd(string Datum, string Kurs)
		{
			clsKurs k = new clsKurs();
			k.Datum = Datum;
			k.Kurs = Kurs;
			mCol.Add(k);
			return k;
		}

		/// <summary>
		/// Index is zero-based in insertion order; values outside 0..KursCount-1 throw
		/// ArgumentOutOfRangeException from the list.
		/// </summary>
		public clsKurs Kurs(int Index)
		{
			return (clsKurs)mCol[Index];
		}

		internal int DBAktienID
		{
			set { mDBAktID = value; }
		}

		private List<clsKurs> mCol = new List<clsKurs>();
	}
}
