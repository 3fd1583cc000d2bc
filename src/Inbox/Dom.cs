using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace Inbox {
	[Serializable]
	public class Dom {
		/* Table. */

		// Tab buttons.
		public GameObject[] tabObjs;

		// Tab sprites.
		public Sprite activeTabSprite;
		public Sprite normalTabSprite;

		// Table wrapper.
		public RectTransform wrapper;

		// Table headers.
		public Text[] tableHeaders;

		// Table holder.
		public Transform tableHolder;

		// Row prefabs.
		public GameObject rowGroupPrefab;
		public GameObject rowPrefab;

		// Pagination.
		[HideInInspector]
		public GameObject pagin;
		public Transform pagCont;
		public GameObject pagePrefab;

		// Tabs.
		public Dictionary<int, GameObject> tabs = new Dictionary<int, GameObject>();

		/* Detail. */

		// Detail page parent.
		[Header("Message Details")]
		public GameObject detParent;

		// Title.
		public Text detTitle;

		// Message container.
		public Transform detMsgCont;

		// Messages.
		public GameObject detRigthMsg;
		public GameObject detLeftMsg;

		// Reply input.
		public InputField input;
	}
}
