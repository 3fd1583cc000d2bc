/*
 * Inspector references for the categories screen; cats is filled at runtime, mapping each category
 * id to its spawned button.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Categories {
    [Serializable]
    public class Dom {
        public Text cards;
        public Text random;
        public Text randomCoins;
        public Text hint;
        public GameObject prfCatButton;
        public Transform panel;
        public Material greyMaterial;

        [HideInInspector] public Dictionary<int, GameObject> cats = new Dictionary<int, GameObject>();
    }
}
