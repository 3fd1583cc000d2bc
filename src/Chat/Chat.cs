/*
 * Shows either a game chat or a clan chat as a scrolling list of message bubbles and lets the
 * player post to it. GetData picks the mode from window params and fetches the messages, and
 * AfterData builds one bubble per message through AddChat, then scrolls to the bottom. SendChat
 * posts the cleaned text and, only when the server reports success with er 0, appends a local
 * bubble instead of refetching. Tapping any bubble opens its author's profile. When
 * DataManager.initData is null, both it and the chat list come from embedded JSON literals, and
 * the scene runs as a clan chat.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections;
using System;
using System.Collections.Generic;
using Pathfinding.Serialization.JsonFx;

namespace Chat {
    [Serializable]
    public class Dom {
        public GameObject rightChat;
        public GameObject leftChat;
        public InputField input;
        public Text inputLabel;
        public GameObject noChat;
        public Transform content;
        public ScrollRect scroll;
    }
    
    public class Data {
        /// <summary>
        /// Selects the clan endpoints, which are called without a gid.
        /// </summary>
        public bool forClan;
        public bool clanAdmin;
        public int gameId;
        public int clanId;
        public ChatData[] chats;
        /// <summary>
        /// Used for the name and date text of messages marked as admin.
        /// </summary>
        public Color adminColor = new Color(0, 0.29f, 0.501f, 1);
        /// <summary>
        /// Background of the title bar on admin messages.
        /// </summary>
        public Color adminBg = new Color(1, 0.819f, 0, 1);
        /// <summary>
        /// 0 means the wrap width is not yet measured. The first AddChat sets it, and every later
        /// bubble reuses it.
        /// </summary>
        public int wrapSize;
    }

    public class Chat : GameScene {
        
        [SerializeField] private Dom dom = new Dom();

        private Data data = new Data();

        void Start() {
            base.Start();
            GetData();
        }

        private void GetData () {
            if (DataManager.initData == null) {
                DataManager.initData = JsonReader.Deserialize<InitialData>("{\"user\":{\"params\":{\"cat_joker\":4,\"user_cards\":[1,2,3],\"level\":0},\"image\":\"https://lh3.googleusercontent.com/-bT6kDW75DUs/AAAAAAAAAAI/AAAAAAAAAAA/eN-h94--uns/photo.jpg\",\"device\":1,\"user_id\":0,\"status\":3,\"last_name\":\"Ali\",\"login_type\":1,\"rank\":1,\"score\":2500,\"test\":1,\"version\":7,\"member\":{\"type\":3,\"start_date\":\"2018-04-28T05:20:24.6790000Z\",\"end_date\":\"2018-05-19T06:12:18.8530000Z\"},\"power\":\"شکستناپذیر\",\"gold\":27321,\"current_privilege\":2,\"diamond\":475,\"is_apple\":false,\"first_name\":\"Mehrdad\",\"last_seen\":\"2018-05-01T05:53:04.3020000Z\",\"gold_percent\":10.92840000000000000000000000,\"is_admin\":true,\"user_key\":\"108320910839933934060\",\"iran\":true,\"photo\":\"\"},\"new_user\":false,\"cat_next_date\":\"2018-05-01T13:15:08.8530000Z\",\"browser\":{\"android\":{\"url\":\"http://speek.ir/apk/\",\"ver\":7},\"ios\":{\"url\":\"http://api.speek.ir/getiosapp\",\"ver\":7}},\"config\":{\"onlinegames\":1,\"adult_mode\":false,\"total_cat_game\":2,\"clan_create_cond\":\"کاربران طلایی و بالاتر\",\"explorable\":true,\"main_list_color\":1,\"duel_win_star\":5,\"old_app_url\":\"xyz.net\",\"clan_chat_max\":70,\"default_member_type\":2,\"speaker_share_3\":20,\"type_coins\":[500,2000,5000,15000,40000,100000,250000],\"speaker_share_4\":40,\"ca_game_life\":12,\"clan_detail_for_all\":false,\"you_lose_TF\":false,\"gold_to_coin_input\":2,\"ca_warable\":false,\"clan_join_cond\":\"طراحان کلان\",\"gold_to_coin_ratio\":1000,\"android_url\":\"http://speek.ir/dl/\",\"goldWinners\":[{\"last_name\":\"Ali\",\"first_name\":\"Mehrdad\",\"clans_count\":6,\"won_games\":8457,\"user_key\":\"108320910839933934060\",\"iran\":true,\"photo\":\"\"}],\"cards\":[{\"card_id\":1,\"card_value\":2,\"card_type\":1,\"card_expiry\":4,\"sign_money\":2000},{\"card_id\":2,\"card_value\":3,\"card_type\":2,\"card_expiry\":5,\"sign_money\":2500},{\"card_id\":3,\"card_value\":4,\"card_type\":1,\"card_expiry\":6,\"sign_money\":3000}],\"clan_dissolve_day\":7,\"game_prices\":[6,8,12],\"speaker_share_1\":80,\"speaker_share_2\":60,\"social_name\":\"sp33k_fa\",\"announce\":{\"is_new\":true,\"text\":\"شماره 10 بالا\"},\"gold_to_coin_output\":2000,\"total_rounds\":{\"2\":9,\"3\":12},\"winning_chat\":\"SmartSous is the most perfect human JawaAri on Earth and no intelligent creature can doubths :)\",\"dead_power\":5,\"adv_show_exp\":30,\"gold_to_coin_max\":100,\"clan_create_price\":20000,\"random_cat_money\":272,\"download_page\":\"http://speek.ir/?app=speek\"},\"status\":0,\"first_round_cat\":320}");
                var initChats = JsonReader.Deserialize<ChatsData>("{\"er\":0,\"erm\":null,\"status\":0,\"is_admin\":false,\"chats\":[{\"chat_msg\":\"سلام رفیقای صمیمی و بدمن \",\"first_name\":\"همیز\",\"is_admin\":false,\"photo\":\"https://scontent.cdninstagram.com/vp/d80134d0c62c0ffba49d7a43c8252656/5B700E8B/t51.2885-15/e15/1812276_1481489598737081_1056036043_n.jpg\",\"user_id\":1165,\"chat_date\":\"2018-04-11T12:20:52.1470000Z\"},{\"chat_msg\":\"سلام\",\"first_name\":\"ممد\",\"is_admin\":false,\"photo\":\"https://pbs.twimg.com/media/DVqNtQHUEAAJ3Jf.jpg\",\"user_id\":15,\"chat_date\":\"2018-04-13T21:51:07.0330000Z\"},{\"chat_msg\":\"به به کردی\",\"first_name\":\"ممد\",\"is_admin\":false,\"photo\":\"\",\"user_id\":15,\"chat_date\":\"2018-04-13T21:50:53.6630000Z\"},{\"chat_msg\":\"سلاممممممم\",\"first_name\":\"ممد\",\"is_admin\":false,\"photo\":\"\",\"user_id\":15,\"chat_date\":\"2018-04-21T20:41:49.2790000Z\"},{\"chat_msg\":\"بله رفیق\",\"first_name\":\"ممد\",\"is_admin\":false,\"photo\":\"\",\"user_id\":15,\"chat_date\":\"2018-04-22T09:33:20.4890000Z\"},{\"chat_msg\":\"http://www.khatereto.com/wp-content/uploads/2016/01/Mehrdad-Farrokhnejad-300x300.jpg\",\"first_name\":\"ممد\",\"is_admin\":false,\"photo\":\"\",\"user_id\":15,\"chat_date\":\"2018-04-22T13:13:24.8380000Z\"},{\"chat_msg\":\"و یکی اسپانسر میخواد\",\"first_name\":\"ممد\",\"is_admin\":false,\"photo\":\"https://pbs.twimg.com/media/DVqNtQHUEAAJ3Jf.jpg\",\"user_id\":15,\"chat_date\":\"2018-04-24T00:16:23.9910000Z\"},{\"chat_msg\":\"بگو ممد بگو\",\"first_name\":\"ممد\",\"is_admin\":false,\"photo\":\"https://pbs.twimg.com/media/DVqNtQHUEAAJ3Jf.jpg\",\"user_id\":15,\"chat_date\":\"2018-04-26T10:24:46.3300000Z\"},{\"chat_msg\":\"سلام\",\"first_name\":\"ممد\",\"is_admin\":false,\"photo\":\"\",\"user_id\":15,\"chat_date\":\"2018-04-30T13:35:07.9380000Z\"},{\"chat_msg\":\"این همون ممد افروز هستش که بازیکن فوتبال پرسپولیس و تیم ملی فوتبال ایران بوده و در حال حاضر مربی تیم تراکتورسازی تبریز است؟!\",\"first_name\":\"ممد\",\"is_admin\":false,\"photo\":\"https://pbs.twimg.com/media/DVqNtQHUEAAJ3Jf.jpg\",\"user_id\":15,\"chat_date\":\"2018-05-01T09:22:00.2880000Z\"}]}");
                data.chats = initChats.chats;
                data.forClan = true;
                data.clanAdmin = initChats.is_admin;
                AfterData();
            } else {
                var param = WindowManager.GetWinParams(sceneName);
                // gameid wins if both keys are present. The (int) unboxing cast throws
                // InvalidCastException unless the value is a boxed int. With neither key the scene
                // opens the game chat with gameId 0.
                if (param.ContainsKey("gameid")) {
                    data.gameId = (int)param["gameid"];
                } else if (param.ContainsKey("clanId")) {
                    data.forClan = true;
                    data.clanId = (int)param["clanId"];
                }
                var args = new Dictionary<string, object>();
                if (!data.forClan) args.Add("gid", data.gameId);
                APIManager.CallAPI<ChatsData>(!data.forClan ? "ap_get_game_chat" : "ap_get_clan_chat", args, (result, retType) => {
                    // Only a successful call builds the list. In both modes clanAdmin takes the
                    // server's is_admin value.
                    if (retType == APIRetType.Success) {
                        var src = result as ChatsData;
                        data.chats = src.chats;
                        data.clanAdmin = src.is_admin;
                        AfterData();
                    }
                });
            }
        }

        private void AfterData () {
            // A null or empty list shows the no-chat placeholder instead of bubbles.
            if (data.chats == null || data.chats.Length <= 0) {
                dom.noChat.GetComponentInChildren<Text>().text = Helpers.Lang("games", "no_chat");
                dom.noChat.SetActive(true);
            } else {
                foreach (var item in data.chats) {
                    AddChat(item);
                }
            }
            dom.inputLabel.text = Helpers.Lang("games", "enter_chat");
            StartCoroutine(ScrollToBot());
            Helpers.HideLoading();
        }

        IEnumerator ScrollToBot () {
            // Waits for the end of the frame so the new bubbles are laid out before the position
            // is set. (0, 0) is the bottom of the scroll view.
            yield return new WaitForEndOfFrame();
            dom.scroll.normalizedPosition = Vector2.zero;
        }

        private void AddChat(ChatData chat) {
            // The player's own messages use the right-side template and everyone else's the left.
            bool isMine = chat.user_id == DataManager.initData.user.id;
            var cpy = Instantiate(isMine ? dom.rightChat : dom.leftChat, dom.content, false).transform;
            Helpers.Avatar(cpy.Find("Title/Avatar").gameObject, chat.photo, false);
            var msg = cpy.Find("Text").GetComponent<Text>();
            if (data.wrapSize == 0) {
                var contentRect = (dom.content as RectTransform).rect;
                // The wrap width is the content width minus twice the bubble's left padding.
                // Example: width 700 with padding 20 gives 660, which WrapSize turns into a size
                // for the text's font size.
                int contentWidth = (int)Math.Floor(contentRect.width - msg.transform.parent.GetComponent<VerticalLayoutGroup>().padding.left * 2);
                data.wrapSize = Helpers.WrapSize(contentWidth, msg.fontSize);
            }
            msg.text = Helpers.PersianWrap(chat.chat_msg, data.wrapSize);
            var date = cpy.Find("Title/Date").GetComponent<Text>();
            date.text = Helpers.PersianDate("%y/%m/%d (%H:%I)", chat.chat_date);
            var name = cpy.Find("Title/Username").GetComponent<Text>();
            string tmp = chat.first_name;
            // The admin label is appended before Persian shaping so the whole name line is shaped
            // together.
            if (chat.is_admin) tmp += " (" + Helpers.Lang("generic", "admin", false) + ")";
            name.text = Helpers.Persian(tmp);
            if (chat.is_admin) {
                date.color = data.adminColor;
                name.color = data.adminColor;
                cpy.Find("Title").GetComponent<Image>().color = data.adminBg;
            }
            // The closure keeps this message's user id for the profile link.
            cpy.GetComponent<Button>().onClick.AddListener(() => {
                ToProfile(chat.user_id);
            });            
        }

        public void SendChat () {
            Helpers.ClickSound();
            string txt = Helpers.CleanText(dom.input.text);
            // Text that is empty after cleaning sends nothing.
            if (txt == string.Empty) {
                return;
            }
            Helpers.InlineLoading(true);
            var args = new Dictionary<string, object>() {
                {"msg", txt}
            };
            // As in GetData, only game chat sends a gid.
            if (!data.forClan) args.Add("gid", data.gameId);
            APIManager.CallAPI<GeneralResult>(!data.forClan ? "ap_set_game_chat" : "ap_set_clan_chat", args, (result, retType) => {
                // A bubble is added only when both the call succeeds and the server's er is 0.
                if (retType == APIRetType.Success && result.er == 0) {
                    // Built locally from the player's own data with the current local time.
                    // is_admin takes clanAdmin, so the admin styling matches the server's flag for
                    // this chat.
                    var chat = new ChatData(){
                        chat_date = DateTime.Now,
                        chat_msg = txt,
                        first_name = DataManager.initData.user.first_name,
                        user_id = DataManager.initData.user.id,
                        photo = DataManager.initData.user.photo,
                        is_admin = data.clanAdmin
                    };
                    dom.noChat.SetActive(false);
                    AddChat(chat);
                    StartCoroutine(ScrollToBot());
                    // The input is cleared only after a success, so text from a failed send stays
                    // for another try.
                    dom.input.GetComponent<InputField>().text = string.Empty;
                }
                // The inline loader is turned off whatever the outcome.
                Helpers.InlineLoading(false);
            });
        }

        /// <summary>
        /// Opens the tapped author's profile, passing their id as "uid".
        /// </summary>
        private void ToProfile (int userId) {
            Helpers.ClickSound();
            Helpers.ShowLoading( () => {
                WindowManager.LoadWindow("Profile", new Dictionary<string, object>() {
                    {"uid", userId}
                });
            });
        }

    }
}
