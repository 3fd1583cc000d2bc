/*
 * Inspector sprites for normal and active page buttons, plus the template, arrows and page-button
 * list that Pagination fills in at Start.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace Pagination
{
    [System.Serializable]
    public class Dom
    {
        public Sprite normalSprite;
        public Sprite activeSprite;
        [HideInInspector]
        public GameObject page;
        [HideInInspector]
        public Button next;
        [HideInInspector]
        public Button prev;

        [HideInInspector]
        public List<GameObject> pages = new List<GameObject>();
    }
}
