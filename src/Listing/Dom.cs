using System;
using UnityEngine;
using UnityEngine.UI;

namespace Listing
{
	/// <summary>
	/// Scene references for the ranking lists, set in the inspector.
	/// </summary>
	[Serializable]
	public class Dom
	{
		public Text pageTitle;
		public Text topDesc;
		public Text typeList;
		public Text provincesList;

		[Header("Table")]
		public RectTransform list;
		public Transform listWrapper;
		public GameObject header3Pref, header4Pref;
		public GameObject tablePref;
		public GameObject row3Pref, row4Pref;
		public GameObject noResultPref;

		[Header("Pagination")]
		public Transform pagination;
		public GameObject paginationPref;

		[Header("Popups")]
		public Transform typesPopup;
		public Transform provincesPopup;
		public GameObject checkboxPref;

		/// <summary>
		/// The pagination bar in view, set at runtime.
		/// </summary>
		[HideInInspector]
		public GameObject prevPag;
	}
}
