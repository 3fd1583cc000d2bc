/*
 * Shows one clan war. It loads the war through the API, builds one row per game plus grey padding
 * rows, and tallies each clan's won games and round totals from finished games into the top bar.
 * Whether the viewer's clan is the host or the guest decides the result colours and whether the
 * chat button appears. A finished war shows winner colours and a stats button instead. Buttons
 * open clan, profile, game-result, chat and stats windows, and Share hides the bottom bar while a
 * screenshot is taken.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Pathfinding.Serialization.JsonFx;

namespace ClanWar

{
    [System.Serializable]
    public class Dom
    {
        [Header("Top Info")]
        public Text homeName;
        public Text homeScore;
        public GameObject homeAvatar;
        public Text homeRounds;
        public Image homeRoundsBg;
        public Text awayName;
        public Text awayScore;
        public GameObject awayAvatar;
        public Text awayRounds;
        public Image awayRoundsBg;
        public GameObject questions;
        public Text questionsText;
        public GameObject live;
        public GameObject gameDone;
        public Text gameDoneText;
        [Header("Games")]
        public RectTransform gamesContainer;
        public Transform games;
        public GameObject gamePref;
        [Header("Bottom")]
        public GameObject bottomContainer;
        public Text bottomText;
        public GameObject stats;
        public GameObject chats;
        public GameObject chatsNum;
        public Text chatsNumTxt;
    }

    public class Data
    {
        public ClanWarData war;
        /// <summary>
        /// True when the viewer's clan is either the host or the guest of this war.
        /// </summary>
        public bool myClan;
        /// <summary>
        /// True when the viewer's clan is the host; this decides which side counts as "ours" for
        /// colours and chat counts.
        /// </summary>
        public bool amHome;
        /// <summary>
        /// Set when clan_war_status is 2; it switches the bottom bar from chat to stats and turns
        /// on the winner colours.
        /// </summary>
        public bool gameFin;
    }

    public class ClanWar : GameScene
    {
        [SerializeField]
        private Dom dom = new Dom();
        private Data data = new Data();

        private void Start ()
        {
            base.Start();
            GetData();
        }
        
        private void GetData ()
        {
            // With no initial data, both the initial data and the war are deserialized from fixed
            // strings, and no API call is made.
            if (DataManager.initData == null)
            {
                DataManager.initData = JsonReader.Deserialize<InitialData>("");
                AfterData(JsonReader.Deserialize<ClanWarData>(""));
            }
            else
            {
                Dictionary<string,object> param = WindowManager.GetWinParams(sceneName);
                // The war id comes from the "war_id" window parameter; on any result other than
                // success, AfterData never runs and the page stays unbuilt.
                APIManager.CallAPI<ClanWarData>("ap_get_clan_war",new Dictionary<string,object> {{"wid",param["war_id"]}},delegate (GeneralResult res, APIRetType ret)
                {
                    if (ret == APIRetType.Success)
                        AfterData(res as ClanWarData);
                });
            }
        }
        
        private void AfterData (ClanWarData war)
        {
            // The round and score totals are zeroed because SetDom adds them up again from
            // finished games; without this, server values would be counted twice.
            war.clan_host_rounds = 0;
            war.clan_host_score = 0;
            war.clan_guest_rounds = 0;
            war.clan_guest_score = 0;
            data.war = war;
            data.amHome = data.war.clan_host.clan_id == DataManager.initData.clan_id;
            data.myClan = data.amHome || data.war.clan_guest.clan_id == DataManager.initData.clan_id;
            data.gameFin = data.war.clan_war_status == 2;
            SetDom();
            // Whichever cover is up, the splash or the loading screen, is hidden once the page is
            // built.
            if (Helpers.splash != null)
                Helpers.HideSplash();
            else
                Helpers.HideLoading();
        }

        private void SetDom ()
        {
            // At least 8 rows are drawn; rows beyond the game count are greyed placeholders. With
            // 5 games there are 8 rows and 3 are grey; with 10 games there are 10 rows.
            int barCount = Mathf.Max(8,data.war.games.Length);
            #region Colors
            Color green = new Color(0f,0.345f,0.019f,1f);
            Color outGreen = new Color(0f,0.65f,0.035f,1f);
            Color red = new Color(0.552f,0f,0f,1f);
            Color outRed = new Color(0.815f,0f,0f,1f);
            Color grey = new Color(0.294f,0.309f,0.321f,1f);
            Color outGrey = new Color(0.133f,0.145f,0.149f,1f);
            Color orange = new Color(0.271f,0.145f,0f,1f);
            Color gold = new Color(1f,0.816f,0f,1f);
            Color outGold = new Color(0.455f,0.188f,0.086f,1f);
            #endregion
            string left = Helpers.Lang("clan","left_member",true);
            for (int i = 0; i < barCount; i++)
            {
                Transform row = Instantiate(dom.gamePref,dom.games,false).transform;
                GameObject home = row.Find("Home").gameObject;
                GameObject away = row.Find("Away").gameObject;
                if (i < data.war.games.Length)
                {
                    GameData game = data.war.games[i];
                    // A game with status 5 or higher counts as finished and is tallied; lower
                    // statuses show the Live marker instead.
                    bool hasWinner = game.game_status >= 5;
                    Text line = row.Find("Result/Text").GetComponent<Text>();
                    Text hUsr = home.GetComponentInChildren<Text>();
                    int homeId = game.host.id;
                    // Empty first names are shown with the localized "left member" text.
                    hUsr.text = game.host.first_name != string.Empty ? Helpers.Persian(game.host.first_name) : left;
                    home.GetComponent<Button>().onClick.AddListener(delegate
                    {
                        ToProfile(homeId);
                    });
                    // The viewer's own player slot is highlighted gold with orange text.
                    if (homeId == DataManager.initData.user.id)
                    {
                        home.GetComponent<Image>().color = gold;
                        home.GetComponent<Outline>().effectColor = outGold;
                        hUsr.color = orange;
                    }
                    int awayId = game.guest.id;
                    Text gUsr = away.GetComponentInChildren<Text>();
                    gUsr.text = game.guest.first_name != string.Empty ? Helpers.Persian(game.guest.first_name) : left;
                    away.GetComponent<Button>().onClick.AddListener(delegate
                    {
                        ToProfile(awayId);
                    });
                    if (awayId == DataManager.initData.user.id)
                    {
                        away.GetComponent<Image>().color = gold;
                        away.GetComponent<Outline>().effectColor = outGold;
                        gUsr.color = orange;
                    }
                    // Guest rounds are written before host rounds, the same order used for the
                    // questions total below.
                    line.text = game.guest_rounds+" - "+game.host_rounds;
                    GameObject result = row.Find("Result").gameObject;
                    if (hasWinner)
                    {
                        // A winner_id of 0 is a draw; any other winner that is not the host is
                        // counted as a guest win.
                        bool draw = game.winner_id == 0;
                        bool homeWin = !draw && game.winner_id == game.host.id;
                        bool awayWin = !draw && !homeWin;
                        // For the viewer's clan, a decisive game is green when its side won and
                        // red otherwise. For example, amHome true and homeWin false gives red.
                        // Draws, and games in wars the viewer's clan is not part of, are gold.
                        if (data.myClan && !draw)
                        {
                            result.GetComponent<Image>().color = (homeWin != data.amHome) ? red : green;
                            result.GetComponent<Outline>().effectColor = (homeWin != data.amHome) ? outRed : outGreen;
                        }
                        else
                        {
                            line.color = orange;
                            result.GetComponent<Image>().color = gold;
                            result.GetComponent<Outline>().effectColor = outGold;
                        }
                        // Finished games add their round counts to each clan's score, and each
                        // decisive win adds one to that clan's won-game count shown in the top
                        // bar.
                        data.war.clan_host_score += game.host_rounds;
                        data.war.clan_guest_score += game.guest_rounds;
                        if (homeWin)
                            data.war.clan_host_rounds++;
                        if (awayWin)
                            data.war.clan_guest_rounds++;
                    }
                    else
                        result.transform.Find("Live").gameObject.SetActive(true);
                    // A Button is added at runtime so that tapping the result opens that game's
                    // result window.
                    result.AddComponent<Button>().onClick.AddListener(delegate
                    {
                        ToGame(game.game_id);
                    });
                }
                else
                {
                    home.GetComponent<Image>().color = grey;
                    home.GetComponent<Outline>().effectColor = outGrey;
                    away.GetComponent<Image>().color = grey;
                    away.GetComponent<Outline>().effectColor = outGrey;
                }
            }
            dom.homeName.text = Helpers.Persian(data.war.clan_host.clan_title);
            Helpers.Avatar(dom.homeAvatar,data.war.clan_host.clan_photo,true);
            // The score labels show each clan's rank, not the tallied score; the tallied round
            // totals go into questionsText.
            dom.homeScore.text = Helpers.NumberFormat(data.war.clan_host.clan_rank);
            dom.homeRounds.text = data.war.clan_host_rounds.ToString();
            dom.awayName.text = Helpers.Persian(data.war.clan_guest.clan_title);
            Helpers.Avatar(dom.awayAvatar,data.war.clan_guest.clan_photo,true);
            dom.awayScore.text = Helpers.NumberFormat(data.war.clan_guest.clan_rank);
            dom.awayRounds.text = data.war.clan_guest_rounds.ToString();
            dom.questionsText.text = data.war.clan_guest_score+" - "+data.war.clan_host_score;
            if (data.gameFin)
            {
                dom.gameDone.SetActive(true);
                dom.gameDoneText.text = Helpers.Lang("clan","war_finished",true);
                Destroy(dom.live);
                // In a finished war the winning side's rounds background turns green and the other
                // turns red; any winner id other than the host's colours the guest side green.
                bool homeWon = data.war.clan_war_winner == data.war.clan_host.clan_id;
                (homeWon ? dom.homeRoundsBg : dom.awayRoundsBg).color = new Color(0f,0.784f,0f,1f);
                (homeWon ? dom.awayRoundsBg : dom.homeRoundsBg).color = new Color(0.847f,0f,0f,1f);
                dom.homeRounds.color = Color.white;
                dom.awayRounds.color = Color.white;
            }
            // The wrap width is computed from the text rect width and font size before the bottom
            // text is wrapped.
            int wrap = Helpers.WrapSize(dom.bottomText.rectTransform.rect.width,dom.bottomText.fontSize);
            dom.bottomText.text = Helpers.PersianWrap(Helpers.Lang("clan","msg_war_bottom_desc",false),wrap);
            if (data.myClan && !data.gameFin)
            {
                // The unread chat count comes from the viewer's own side, and the badge is shown
                // only when that count is positive.
                int chatNum = (data.amHome ? data.war.clan_host : data.war.clan_guest).chat_num;
                if (chatNum > 0)
                {
                    dom.chatsNum.SetActive(true);
                    dom.chatsNumTxt.text = chatNum.ToString();
                }
                dom.chats.SetActive(true);
            }
            else if (data.gameFin)
                    dom.stats.SetActive(true);
        }

        /// <summary>
        /// Opens the chat of the viewer's own clan, taken from the initial data, not from the war.
        /// </summary>
        public void Chats ()
        {
            Helpers.ClickSound();
            Helpers.ShowLoading(delegate
            {
                WindowManager.LoadWindow("Chat",new Dictionary<string,object> {{"clanId",DataManager.initData.clan_id}});
            });
        }

        /// <summary>
        /// Passes the whole war object to the stats window with type "clan".
        /// </summary>
        public void Stats ()
        {
            Helpers.ClickSound();
            Helpers.InlineLoading(true);
            WindowManager.LoadWindow("GameStats",new Dictionary<string,object> {{"type","clan"},{"game",data.war}});
        }

        /// <summary>
        /// The bottom bar is hidden and the games container's bottom offset is zeroed during the
        /// screenshot; both are restored in the share callback.
        /// </summary>
        public void Share ()
        {
            Helpers.ClickSound();
            dom.bottomContainer.SetActive(false);
            Vector2 offset = dom.gamesContainer.offsetMin;
            dom.gamesContainer.offsetMin = Vector2.zero;
            Helpers.ShareScreenShot(Helpers.Lang("clan","msg_share_text",false),delegate
            {
                dom.bottomContainer.SetActive(true);
                dom.gamesContainer.offsetMin = offset;
            });
        }

        /// <summary>
        /// The home flag chooses between the host and guest clan ids.
        /// </summary>
        public void ToClan (bool home)
        {
            Helpers.ClickSound();
            Helpers.ShowLoading(delegate
            {
                string name = "Clan";
                Dictionary<string,object> param = new Dictionary<string, object> {{"clan_id",home ? data.war.clan_host.clan_id : data.war.clan_guest.clan_id}};
                WindowManager.LoadWindow(name,param);
            });
        }

        private void ToProfile (int userId)
        {
            Helpers.ClickSound();
            Helpers.ShowLoading(delegate
            {
                string name = "Profile";
                Dictionary<string,object> param = new Dictionary<string, object> {{"uid",userId}};
                WindowManager.LoadWindow(name,param);
            });
        }

        private void ToGame (int gameId)
        {
            Helpers.ClickSound();
            Helpers.ShowLoading(delegate
            {
                string name = "Result";
                Dictionary<string,object> param = new Dictionary<string, object> {{"game_id",gameId}};
                WindowManager.LoadWindow(name,param);
            });
        }

        /// <summary>
        /// Only the "rank" key yields a tooltip; any other key leaves tip empty and shows nothing.
        /// </summary>
        public void Tooltip (string key)
        {
            string tip = string.Empty;
            switch (key)
            {
                case "rank":
                    tip = Helpers.Lang("tooltip","clan_rank",false);
                break;
            }
            if (tip != string.Empty)
                Helpers.Tooltip(tip,0f);
        }
    }
}
