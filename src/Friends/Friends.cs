/*
 * Shows a player's friends as pages of avatar cells. The player's id comes from the window
 * parameters, and the friends list is loaded through the API. Viewing one's own list also fills
 * header stats for invitations and friends. When there are more friends than one page holds, a
 * pagination control is added, and each page change builds a new page and slides it in over the
 * old one, which is then destroyed. Tapping a friend opens their profile, and the invite button
 * opens the invite tab of settings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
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
        /// Rows by columns of one page: 4 × 3 gives 12 friends per page.
        /// </summary>
        public static int[] tableDim = {4,3};
        public FriendsList list;
        /// <summary>
        /// The username is used only in the title of another player's list and stays empty when it
        /// is not passed.
        /// </summary>
        public string username = string.Empty;
        public bool hasPag;
        public bool ownFriends;
        /// <summary>
        /// Gap added to the page height, so that a sliding page starts fully outside the visible
        /// list.
        /// </summary>
        public int space;
        /// <summary>
        /// The last page shown through pagination; 0 until the first click, which keeps the initial
        /// page from animating.
        /// </summary>
        public int prevPag;
        public float pageHeight;
    }

    /// <summary>
    /// Friends of one player: own list with invitation stats, or another player's list.
    /// </summary>
    public class Friends : GameScene
    {
        [SerializeField]
        private Dom dom = new Dom();
        private Data data = new Data();

        void Start()
        {
            base.Start();
            GetData();
        }

        private void GetData()
        {
            Dictionary<string, object> prms = WindowManager.GetWinParams(sceneName);
            // "user_id" must be in the window parameters; comparing it with the current user's id
            // decides whether the own-list view is used.
            int userId = Convert.ToInt32(prms["user_id"]);
            if (prms.ContainsKey("username"))
            {
                data.username = (string)prms["username"];
            }
            data.ownFriends = userId == DataManager.initData.user.id;

            APIManager.CallAPI<FriendsList>("ap_get_friends_list", new Dictionary<string, object>()
            {
                {"user_id", userId}
            }, delegate(GeneralResult res, APIRetType ret)
            {
                // Only a successful result builds the page; on failure nothing is built and the
                // loading screen stays.
                if (ret == APIRetType.Success)
                {
                    data.list = res as FriendsList;
                    AfterData();
                }
            });
        }

        private void AfterData()
        {
            // The list height is read here, before any page exists, and used as the slide
            // distance.
            data.pageHeight = dom.list.rect.height;
            data.space = 34;
            SetHeader();
            SetFooter();
            Paginate();
            LoadPage();
            Helpers.HideLoading();
        }

        private void SetHeader()
        {
            dom.pageTitle.text = data.ownFriends ? Helpers.Lang("friends", "title_own", true) : Helpers.Persian(Helpers.Lang("friends", "title_user", false).Replace("{name}", data.username));
            dom.titleFriends.text = Helpers.Lang("friends", "friends", true);
            // The header stats are hidden for other players, and the method returns before reading
            // any invitation data.
            dom.headerStats.SetActive(data.ownFriends);
            if (!data.ownFriends)
            {
                return;
            }
            SetStat(dom.points, "points", data.list.invitations.total_exp);
            SetStat(dom.coins, "coins", data.list.invitations.total_money);
            SetStat(dom.invites, "invites", data.list.invitations.total_count);
            SetStat(dom.friendsCount, "count", data.list.friends_count);
        }

        private void SetStat(Text[] pair, string key, int value)
        {
            // Each pair holds a label in slot 0 and a formatted value in slot 1.
            pair[0].text = Helpers.Lang("friends", key, true);
            pair[1].text = Helpers.NumberFormat(value);
        }

        private void SetFooter()
        {
            dom.invBtnText.text = Helpers.Lang("friends", "invite_friends", true);
            dom.invBtnLabel.text = Helpers.Lang("generic", "prize", true);
            dom.invBtnCoins.text = "+" + Helpers.NumberFormat(DataManager.initData.config.invitation_money);
        }

        private void Paginate()
        {
            int perPage = Data.tableDim[0] * Data.tableDim[1];
            // Pagination is added only when the friends exceed one page; for example, 13 friends
            // give two pages and 12 give none.
            data.hasPag = data.list.friends.Length > perPage;
            data.prevPag = 0;
            if (!data.hasPag)
            {
                return;
            }
            GameObject pag = Instantiate(dom.paginationPref, dom.pagination, false);
            Pagination.Pagination p = pag.GetComponent<Pagination.Pagination>();
            p.itemsCount = data.list.friends.Length;
            p.itemsPerPage = perPage;
            // prevPag is set after LoadPage so it can pick the slide direction.
            p.clickCB = delegate(int page)
            {
                LoadPage(page);
                data.prevPag = page;
            };
            pag.SetActive(true);
        }

        private void LoadPage(int page = 1)
        {
            // The first LoadPage call (prevPag 0, page 1) is not animated; every page change after
            // that is. Going to a lower page than prevPag makes the new page enter from above.
            bool anim = data.prevPag > 0 || page > 1;
            bool backward = data.prevPag > page;
            Friend[] friends = data.list.friends;
            // The index of the first friend on the page: page 2 starts at (2 − 1) × 12 = 12.
            int begin = (page - 1) * Data.tableDim[0] * Data.tableDim[1];

            RectTransform pageObj = Instantiate(dom.pagePrefab, dom.list, false).transform as RectTransform;
            if (anim)
            {
                pageObj.anchoredPosition = new Vector2(0, (!backward ? -1 : 1) * (data.pageHeight + data.space));
            }
            // Rows are added only while friends remain; empty cells pad the last row.
            for (int r = 0; r < Data.tableDim[0] && begin + r * Data.tableDim[1] < friends.Length; r++)
            {
                Transform row = Instantiate(dom.rowPrefab, pageObj, false).transform;
                for (int c = 0; c < Data.tableDim[1]; c++)
                {
                    int index = begin + r * Data.tableDim[1] + c;
                    GameObject cell = Instantiate(dom.cellPrefab, row, false);
                    Text nameTxt = cell.transform.Find("Name").GetComponent<Text>();
                    if (index >= friends.Length)
                    {
                        nameTxt.text = string.Empty;
                        continue;
                    }
                    Friend friend = friends[index];
                    Helpers.Avatar(Instantiate(dom.userAvatarPref, cell.transform, false), friend.photo);
                    nameTxt.text = Helpers.Persian(friend.first_name);
                    cell.AddComponent<Button>().onClick.AddListener(delegate()
                    {
                        ToProfile(friend.id);
                    });
                }
            }
            // An empty list gets a single "no friends" message on the page and no rows.
            if (friends.Length == 0)
            {
                GameObject noRes = Instantiate(dom.noResPrefab, pageObj, false);
                noRes.GetComponentInChildren<Text>().text = Helpers.Lang("friends", "no_friends", true);
            }
            if (anim)
            {
                // Child 0 of the list is taken as the old page, since the new page was appended
                // after it.
                StartCoroutine(AnimatePage(dom.list.GetChild(0) as RectTransform, pageObj));
            }
        }

        private IEnumerator AnimatePage(RectTransform oldPage, RectTransform newPage)
        {
            Vector2 orgPos = newPage.anchoredPosition;
            // The old page leaves in the direction opposite to where the new page came from. For
            // example, going forward, the new page starts at −(height + 34) and the old page moves
            // to +(height + 34).
            Vector2 nxtPos = new Vector2(0, -orgPos.y);
            float tmp = 0f;
            while (tmp <= 1f)
            {
                // The progress advances by frame time over 0.5 s and is eased by SmoothStep, which
                // clamps to 1, so the last frame lands both pages exactly before the old one is
                // destroyed.
                tmp += Time.deltaTime / 0.5f;
                float final = Mathf.SmoothStep(0f, 1f, tmp);
                oldPage.anchoredPosition = Vector2.Lerp(Vector2.zero, nxtPos, final);
                newPage.anchoredPosition = Vector2.Lerp(orgPos, Vector2.zero, final);
                yield return new WaitForEndOfFrame();
            }
            Destroy(oldPage.gameObject);
        }

        private void ToProfile(int userId)
        {
            Helpers.ClickSound();
            Helpers.ShowLoading(delegate()
            {
                WindowManager.LoadWindow("Profile", new Dictionary<string, object>()
                {
                    {"uid", userId}
                });
            });
        }

        public void ToInvitePage()
        {
            Helpers.ClickSound();
            Helpers.ShowLoading(delegate()
            {
                WindowManager.LoadWindow("Settings", new Dictionary<string, object>()
                {
                    {"tab", "invite"}
                });
            });
        }
    }
}
