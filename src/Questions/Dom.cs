using System;
using UnityEngine;
using UnityEngine.UI;

namespace Questions {
	/// <summary>
	/// Scene references for the suggested-questions list, set in the inspector.
	/// </summary>
	[Serializable]
	public class Dom {
		public Text title;
		public Text countLabel, countNum;
		public Text gainLabel, gainNum;
		public Text[] tableHeaders = new Text[4];
		public Pagination.Pagination pag;
		public Transform list;
		/// <summary>
		/// Tables need a CanvasGroup and a LayoutElement for the fade.
		/// </summary>
		public GameObject tablePref;
		public GameObject rowPref;
		public GameObject noResPref;

		/// <summary>
		/// The table in view, set at runtime.
		/// </summary>
		[HideInInspector]
		public Transform curTable;
	}
}
