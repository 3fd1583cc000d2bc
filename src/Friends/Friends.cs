using UnityEngine;
using UnityEngine.UI;
using Pathfinding.Serialization.JsonFx;

namespace Friends

{
    [System.Serializable]
    public class Dom
    {
        [Header("Header")]
        public GameObject headerStats;
        public Text pageTitle;
        public Text titleFriends;
        /// <summary>
        /// Each two-element array holds a pair of Text fields for one header stat.
        /// </summary>
        public Text[] points = new Text[2];
        public Text[] coins = new Text[2];
        public Text[] invites = new Text[2];
        public Text[] friendsCount = new Text[2];
        [Header("Table")]
        public RectTransform list;
        public GameObject pagePrefab;
        public GameObject rowPrefab;
        public GameObject cellPrefab;
        public GameObject noResPrefab;
        public GameObject userAvatarPref;
        [Header("Footer")]
        public Text invBtnText;
        public Text invBtnLabel;
        public Text invBtnCoins;
        public Transform pagination;
        public GameObject paginationPref;
    }

    public class Data
    {
        /// <summary>
        /// This is shared by every Data instance because it is static. The pair is 4 and 3; which
        /// one is rows and which is columns is not shown here.
        /// </summary>
        public static int[] tableDim = {4,3};
        public FriendsList list;
        public string username = string.Empty;
        public bool hasPag;
        public bool ownFriends;
        public int space;
        public int prevPag;
        public float pageHeight;
    }
}
