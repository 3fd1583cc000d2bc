/*
 * Serializable set of shop scene references: materials, textures, prefabs and content transforms
 * set in the Inspector, plus two int-keyed dictionaries for tab buttons and content canvas groups
 * that start empty and are hidden from the Inspector.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

namespace Shop {

	[Serializable]
	public class Dom {

		public GameObject content;
		public Material greyMaterial;
		public Texture smallCoin;
		public Texture smallDiamond;

		[Header("Tabs")]
		public GameObject tabsPref;
		[HideInInspector]
		public Dictionary<int, Button> tabs = new Dictionary<int, Button>();

		public Transform[] contents;
		[Header("Contents")]
		[HideInInspector]
		public Dictionary<int, CanvasGroup> conts = new Dictionary<int, CanvasGroup>();

		public GameObject rowPref;

		public GameObject itemPref;

		public GameObject emptyItemPref;

		[Header("Icons")]
		public Texture[] icons;
	}
}
