/*
 * Holds shop configuration and state: fixed tab titles with a static per-tab counter array, item
 * and sale collections, enabled and disabled tab colours, a purchase callback, and icon offsets
 * keyed by item id that are filled in the constructor.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Shop {
	public class Data {

		// contents
		public static string[] tabTitles = new string[] {
			"diamond", "coin", "life", "extra"
        };
		
		/// <summary>
		/// Static and sized from tabTitles, so it holds one counter per tab (four) shared by every
		/// instance.
		/// </summary>
		public static int[] bought = new int[tabTitles.Length];
		
		// payments
		public ShopItem shop;
		
		public Dictionary<string, Dictionary<string, string>> items;

		public List<int> sales;
		
		public Color tabEnColor;
		public Color tabEnBorder;
		
		public Color tabDisColor;
		public Color tabDisBorder;

		public int activeTab;
		public int initialTab;

		public Dictionary<string, Vector2> iconPos;
		
		// callback
		public PurchaseCB buyCB;

		public Data() {
			items = new Dictionary<string, Dictionary<string, string>> ();
			sales = new List<int> ();

			// Enabled and disabled tab fill and border colours in 0–1 RGBA.
			tabEnColor = new Color (0f, 0.611f, 1f, 1f);
			tabEnBorder = new Color (0f, 0.305f, 0.505f, 1f);
			tabDisColor = new Color (0.094f, 0.568f, 0f, 1f);
			tabDisBorder = new Color (0.145f, 0.882f, 0f, 1f);

			iconPos = new Dictionary<string, Vector2> ();
			// Each entry is an icon offset for one item key; keys not listed here have no entry.
			iconPos.Add ("103", new Vector2 (0f, 130f));
			iconPos.Add ("104", new Vector2 (0f, 150f));
			iconPos.Add ("105", new Vector2 (0f, 145f));
			iconPos.Add ("106", new Vector2 (0f, 145f));
			iconPos.Add ("121", new Vector2 (0f, 80f));
			iconPos.Add ("124", new Vector2 (0f, 150f));
			iconPos.Add ("125", new Vector2 (0f, 145f));
			iconPos.Add ("126", new Vector2 (0f, 145f));
			iconPos.Add ("ld", new Vector2 (0f, 130f));
			iconPos.Add ("frm1", new Vector2 (0f, 140f));
			iconPos.Add ("frm2", new Vector2 (0f, 140f));
			iconPos.Add ("frm3", new Vector2 (0f, 140f));
		}

	}
}
