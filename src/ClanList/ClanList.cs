/*
 * Holds the state and UI references for a paged, searchable clan list. Data keeps the fetched
 * list, the paging state, the search keyword, the rows per page and the colors for disabled rows.
 * Dom groups the inspector-assigned header, table and pagination objects.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System;

namespace ClanList
{
    public class Data
    {
        public ClansList list;
        public int prevPag;
        public bool hasPag;
        public string keyword = string.Empty;
        public int perPage = 8;

        public Color disRowBG = new Color(75.0f / 255, 79.0f / 255, 82.0f / 255);
        public Color disRowBrd = new Color(34.0f / 255, 37.0f / 255, 38.0f / 255);
    }

    [Serializable]
    public class Dom
    {
        [Header("Header")]
        public Text pageTitle;
        public Text createClan;
        public Text inputCaption;
        public InputField input;

        [Header("Table")]
        public Text[] header = new Text[4];
        public Transform list;
        public Transform listWrapper;
        public GameObject tablePref;
        public GameObject rowPref;
        public GameObject noResults;
        public Text noResultsText;

        [Header("Pagination")]
        public Transform pagination;
        public GameObject paginationPref;
        /// <summary>
        /// Hidden from the inspector, so it is set from code rather than assigned there.
        /// </summary>
        [HideInInspector]
        public GameObject prevPag;
    }
}
