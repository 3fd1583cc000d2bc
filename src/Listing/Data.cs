using System.Collections.Generic;

namespace Listing
{
	public class Data
	{
		public static int perPage = 10;
		public static int maxPages = 10;
		/// <summary>
		/// List types 1..7; 3 is the province list.
		/// </summary>
		public static int types = 7;

		/// <summary>
		/// Extra column titles per list type.
		/// </summary>
		public Dictionary<int, string[]> headers = new Dictionary<int, string[]>();
		/// <summary>
		/// Rows per list type, keyed by the type number as a string.
		/// </summary>
		public Dictionary<string, ListingRecord[]> list;
		public Dictionary<string, ListingRecord[]> provList = new Dictionary<string, ListingRecord[]>();
		public string curProvince;
		public int curType = 0;
		public int initialSection = 1;
		public int prevPag;
		public bool hasPag;
	}
}
