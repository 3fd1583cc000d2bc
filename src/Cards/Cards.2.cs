/*
 * Builds a card picker screen with a table of cards at scaled prices, up to three slots showing
 * the player's picked cards, and a grid of the remaining cards. Tapping an unlocked grid card
 * clones it into an overlay panel and slides it to the middle while the grid fades and the slot
 * outlines glow. Tapping a slot then swaps the card in, and tapping the clone sends it back. A
 * swap redraws the grid cell as the card that left the slot, writes the new id into the picked
 * list and sends the whole list to the server. The coroutines share dom.selectedCard, which is set
 * only while a card is lifted and decides whether a slot tap does anything.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Pathfinding.Serialization.JsonFx;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
namespace Cards {
    public class Cards : GameScene {

        [SerializeField] private Dom dom = new Dom();

        /// <summary>
        /// Each card's values sit in an inner dictionary keyed "v" (the shown price), "t" (2 shows
        /// a diamond icon) and "e" (a card is locked while "e" is above the player's level), under
        /// the card id as a string.
        /// </summary>
        private Data data = new Data();

        void Start() {
            base.Start();
            GetData();
        }

        /// <summary>
        /// When DataManager.initData is null it is filled from an embedded JSON literal and nothing
        /// more runs here. Otherwise ap_get_user_cards is called with no arguments, and the screen
        /// is built inside its callback.
        /// </summary>
        private void GetData () {
            if (DataManager.initData == null) {
                DataManager.initData = JsonReader.Deserialize<InitialData>("{\"user\":{\"params\":{\"cat_joker\":4,\"user_cards\":[1,2,3],\"level\":0},\"image\":\"https://lh3.googleusercontent.com/-bT6kDW75DUs/AAAAAAAAAAI/AAAAAAAAAAA/eN-h94--uns/photo.jpg\",\"device\":1,\"user_id\":0,\"status\":3,\"last_name\":\"Ali\",\"login_type\":1,\"rank\":1,\"score\":2500,\"test\":1,\"version\":7,\"member\":{\"type\":3,\"start_date\":\"2018-04-28T05:20:24.6790000Z\",\"end_date\":\"2018-05-19T06:12:18.8530000Z\"},\"power\":\"شکستناپذیر\",\"gold\":27321,\"current_privilege\":2,\"diamond\":475,\"is_apple\":false,\"first_name\":\"Mehrdad\",\"last_seen\":\"2018-05-01T05:53:04.3020000Z\",\"gold_percent\":10.92840000000000000000000000,\"is_admin\":true,\"user_key\":\"108320910839933934060\",\"iran\":true,\"photo\":\"\"},\"new_user\":false,\"cat_next_date\":\"2018-05-01T13:15:08.8530000Z\",\"browser\":{\"android\":{\"url\":\"http://speek.ir/apk/\",\"ver\":7},\"ios\":{\"url\":\"http://api.speek.ir/getiosapp\",\"ver\":7}},\"config\":{\"onlinegames\":1,\"adult_mode\":false,\"total_cat_game\":2,\"clan_create_cond\":\"کاربران طلایی و بالاتر\",\"explorable\":true,\"main_list_color\":1,\"duel_win_star\":5,\"old_app_url\":\"xyz.net\",\"clan_chat_max\":70,\"default_member_type\":2,\"speaker_share_3\":20,\"type_coins\":[500,2000,5000,15000,40000,100000,250000],\"speaker_share_4\":40,\"ca_game_life\":12,\"clan_detail_for_all\":false,\"you_lose_TF\":false,\"gold_to_coin_input\":2,\"ca_warable\":false,\"clan_join_cond\":\"طراحان کلان\",\"gold_to_coin_ratio\":1000,\"android_url\":\"http://speek.ir/dl/\",\"goldWinners\":[{\"last_name\":\"Ali\",\"first_name\":\"Mehrdad\",\"clans_count\":6,\"won_games\":8457,\"user_key\":\"108320910839933934060\",\"iran\":true,\"photo\":\"\"}],\"cards\":[{\"card_id\":1,\"card_value\":2,\"card_type\":1,\"card_expiry\":4,\"sign_money\":2000},{\"card_id\":2,\"card_value\":3,\"card_type\":2,\"card_expiry\":5,\"sign_money\":2500},{\"card_id\":3,\"card_value\":4,\"card_type\":1,\"card_expiry\":6,\"sign_money\":3000}],\"clan_dissolve_day\":7,\"game_prices\":[6,8,12],\"speaker_share_1\":80,\"speaker_share_2\":60,\"social_name\":\"sp33k_fa\",\"announce\":{\"is_new\":true,\"text\":\"شماره 10 بالا\"},\"gold_to_coin_output\":2000,\"total_rounds\":{\"2\":9,\"3\":12},\"winning_chat\":\"SmartSous is the most perfect human JawaAri on Earth and no intelligent creature can doubths :)\",\"dead_power\":5,\"adv_show_exp\":30,\"gold_to_coin_max\":100,\"clan_create_price\":20000,\"random_cat_money\":272,\"download_page\":\"http://speek.ir/?app=speek\"},\"status\":0,\"first_round_cat\":320}");
            } else {
                APIManager.CallAPI<SimpleResult>("ap_get_user_cards", new Dictionary<string, object>() {
                }, (result, retType) => {
                    if (retType == APIRetType.Success) {
                        // The server result is a multiplier for every card price. Convert.ToInt32
                        // gives 0 for a null result, which zeroes every price, and throws if the
                        // result is non-numeric text. Example: "v" 2 with a result of 1000 shows
                        // 2000.
                        int mul = Convert.ToInt32((result as SimpleResult).result);
                        foreach (var item in DataManager.initData.config.cards) {
                            // The fields are copied into a new dictionary, so the multiplication
                            // changes only this copy and not the config entry. Every card must
                            // have a "v" key or the next step throws.
                            var c = new Dictionary<string, int>();
                            foreach (var inner in item.Value) {
                                c.Add(inner.Key, inner.Value);
                            }
                            c["v"] *= mul;
                            // Dictionary.Add throws if the same card key appears twice.
                            data.cards.Add(item.Key, c);
                        }
                        data.userCards = DataManager.initData.user.param.user_cards;
                        data.userLevel = DataManager.initData.user.param.level;
                        // The slots and the grid both read data.cards and data.userCards, so they
                        // must be filled first. ChosenCards throws if a picked id has no entry in
                        // the table.
                        OtherUI();
                        ChosenCards();
                        AllCards();
                        Helpers.HideLoading();
                    } else {
                        Helpers.HideLoading();
                        // On failure only the loading overlay is hidden, and the server's text is
                        // shown if it is not empty.
                        if (result.txt != string.Empty) Helpers.ShowMessage(result.txt);
                    }
                });
            }
        }

        /// <summary>
        /// Steps: 1 is the first draw and the only one that sets the title, 3 is while a card is
        /// lifted and shows the select hint, and 2 is after the lifted card is placed or sent back.
        /// </summary>
        private void OtherUI (int step = 1) {
            if (step == 1) {
                dom.pageTitle.text = Helpers.Lang("cards", "title");
            }
            Helpers.SetHintText(dom.hint, Helpers.Lang("cards", step != 3 ? "msg_hint" : "msg_select_card", false));
            dom.bottomHint.text = Helpers.Lang("cards", "msg_bottom_hint");
        }

        private void ChosenCards () {
            int i = 0;
            foreach (var card in data.userCards) {
                // Only the first three picked ids are drawn, into slots 0 to 2, and any later ids
                // are skipped.
                if (i > 2) break;
                // cpy is a fresh copy on each pass, so each slot's listener keeps its own index
                // rather than the final value of i.
                int cpy = i;
                var holder = dom.chosenCards[cpy];
                UpdateCardHolder(holder, card, data.cards[card.ToString()]);
                holder.GetComponent<Button>().onClick.AddListener(() => { SwapCards(cpy); });
                i++;
            }
        }

        /// <summary>
        /// Redraws a slot in place. Type 2 shows the diamond and type 1 the coin; any other type
        /// shows neither.
        /// </summary>
        private void UpdateCardHolder (GameObject holder, int cardId, Dictionary<string, int> cardInf) {
            holder.transform.Find("Name").GetComponent<Text>().text = Helpers.Lang("cards", "card_" + cardId);
            holder.transform.Find("Inner/Icon").GetComponent<RawImage>().texture = Helpers.Card(cardId);
            holder.transform.Find("Inner/Price/Text").GetComponent<Text>().text = cardInf["v"].ToString();
            holder.transform.Find("Inner/Price/Diamond").gameObject.SetActive(cardInf["t"] == 2);
            holder.transform.Find("Inner/Price/Coin").gameObject.SetActive(cardInf["t"] == 1);
        }

        /// <summary>
        /// rows counts placed cards, not rows, and a new row starts whenever it is even, so each
        /// row holds two cards. Example: three unpicked cards take counts 0 and 1 in the first row
        /// and 2 in the second. Picked ids are skipped, so a card appears either in a slot or in
        /// the grid.
        /// </summary>
        private void AllCards () {
            int rows = 0;
            GameObject row = null;
            foreach (var card in data.cards) {
                if (data.userCards.Contains(Convert.ToInt32(card.Key))) continue;
                if (rows % 2 == 0) {
                    row = Instantiate(dom.rowPref, dom.content, false);
                    row.name = "Row";
                }
                // row is never null here, because the first placed card has count 0 and creates
                // it.
                var cardDom = Instantiate(dom.cardPref, row.transform, false);
                AddCard(cardDom, Convert.ToInt32(card.Key), card.Value);
                // The listener passes the cell itself, and CardClicked reads the cell's name. When
                // SwapCards renames the cell, a later tap therefore refers to the card that now
                // occupies it.
                cardDom.GetComponent<Button>().onClick.AddListener(() => { CardClicked(cardDom); });
                rows++;
            }
        }

        /// <summary>
        /// Also called by SwapCards on an existing cell, so it sets every element both ways (Lock
        /// or Price, Coin or Diamond) instead of relying on the prefab's defaults. Example: "e" 4
        /// at level 0 is locked, and the lock text reads "4".
        /// </summary>
        private void AddCard (GameObject cardDom, int cardId, Dictionary<string, int> cardInfo) {
            bool locked = cardInfo["e"] > data.userLevel;
            cardDom.name = cardId.ToString();
            cardDom.GetComponent<Image>().sprite = Helpers.CardBG(cardId);
            cardDom.transform.Find("Icon").GetComponent<RawImage>().texture = Helpers.Card(cardId);
            cardDom.transform.Find("Name").GetComponent<Text>().text = Helpers.Lang("cards", "card_" + cardId);
            cardDom.transform.Find("Lock").gameObject.SetActive(locked);
            cardDom.transform.Find("Price").gameObject.SetActive(!locked);
            if (locked) {
                cardDom.transform.Find("Lock/Text").GetComponent<Text>().text = cardInfo["e"].ToString();
            } else {
                // Unlike the slots, the grid shows the coin for any type other than 2.
                cardDom.transform.Find("Price/Coin").gameObject.SetActive(!(cardInfo["t"] == 2));
                cardDom.transform.Find("Price/Diamond").gameObject.SetActive(cardInfo["t"] == 2);
                cardDom.transform.Find("Price/Text").GetComponent<Text>().text = cardInfo["v"].ToString();
            }
            // The tint goes on whichever of Lock or Price is visible, and only for ids listed in
            // Data.colors.
            if (Data.colors.ContainsKey(cardId)) {
                cardDom.transform.Find(locked ? "Lock" : "Price").GetComponent<Image>().color = Data.colors[cardId];
            }
        }

        private void CardClicked (GameObject cardDom) {
            Helpers.ClickSound();
            string name = cardDom.name;
            var card = data.cards[name];
            // Locked cards are in the grid too, so a tap on one only shows an error.
            if (card["e"] > data.userLevel) {
                Helpers.ShowMessage(Helpers.Lang("cards", "msg_card_locked", false), "error");
                return;
            }
            GameObject newCard = Instantiate(cardDom, dom.selected, false);
            newCard.name = cardDom.name;
            // The clone's anchors are set to the top-left corner (Vector2.up), so y grows negative
            // downward. midPos is the panel centre: a 600x800 panel gives (300, -400). curPos
            // takes x from the card's place in its row and y from the row's place in the content,
            // which starts the clone over the tapped card.
            RectTransform selected = dom.selected as RectTransform;
            RectTransform pressed = cardDom.transform as RectTransform;
            Vector2 midPos = new Vector2(selected.rect.width / 2, -1 * selected.rect.height / 2);
            Vector2 curPos = new Vector2(pressed.anchoredPosition.x, (pressed.transform.parent as RectTransform).anchoredPosition.y);
            dom.selectedCard = newCard.transform as RectTransform;
            dom.selectedCard.sizeDelta = pressed.sizeDelta;
            dom.selectedCard.anchorMax = Vector2.up;
            dom.selectedCard.anchorMin = Vector2.up;
            dom.selectedCard.anchoredPosition = curPos;
            // Tapping the clone reverses the lift. Step 2 clears selectedCard at once and destroys
            // the clone when it arrives.
            newCard.GetComponent<Button>().onClick.AddListener(() => {
                Helpers.ClickSound();
                StartCoroutine(FadeCardPanels(true));
                StartCoroutine(MoveCard(midPos, curPos, 2));
                StartCoroutine(ToggleHolders(false));
                OtherUI(2);
            });
            // The three animations start together and each runs for data.animDuration. OtherUI(3)
            // switches the hint to the select message.
            StartCoroutine(FadeCardPanels(false));
            StartCoroutine(MoveCard(curPos, midPos, 1));
            StartCoroutine(ToggleHolders(true));
            OtherUI(3);
        }

        private void SwapCards (int idx) {
            Helpers.ClickSound();
            // Nothing happens unless a card is lifted. A clone already moving back has cleared
            // selectedCard.
            if (dom.selectedCard == null) return;
            var currentHolder = dom.chosenCards[idx];
            // The grid cell of the lifted card is found by its id name under a child named "Row",
            // the name AllCards gives every row.
            var oldCardDom = dom.content.Find("Row/" + dom.selectedCard.name).gameObject;
            int oldCardId = data.userCards[idx];
            // The same cell is redrawn and renamed as the card leaving the slot, so the picked ids
            // and the grid stay disjoint.
            AddCard(oldCardDom, oldCardId, data.cards[oldCardId.ToString()]);
            int newCardId = Convert.ToInt32(dom.selectedCard.name);
            UpdateCardHolder(currentHolder, newCardId, data.cards[dom.selectedCard.name]);
            data.userCards[idx] = newCardId;
            // The new list is sent before the animations start. The request has no callback, so
            // its outcome is not checked.
            SaveCards();
            StartCoroutine(FadeCardPanels(true));
            StartCoroutine(ToggleHolders(false));
            // The clone flies to the slot's x with y set to 400 in top-left anchored space. Step 3
            // also fades the overlay panel and destroys the clone at the end.
            StartCoroutine(MoveCard(dom.selectedCard.anchoredPosition, new Vector2((currentHolder.transform as RectTransform).anchoredPosition.x, 400), 3));
            OtherUI(2);
        }

        /// <summary>
        /// Fades the glow of all slot outlines in (active) or out over data.animDuration. Each
        /// frame adds deltaTime divided by the duration: a 0.5 s duration at 60 fps takes about 30
        /// frames. The last frame can overshoot 1 by part of a step.
        /// </summary>
        IEnumerator ToggleHolders (bool active) {
            float alpha = 0;
            var col = new Color(1, 0.819f, 0, 0);
            while (alpha <= 1) {
                alpha += Time.deltaTime / data.animDuration;
                col.a = active ? alpha : 1 - alpha;
                foreach (var holder in dom.chosenCards) {
                    holder.GetComponent<Outline>().effectColor = col;
                }
                yield return new WaitForEndOfFrame();
            }
        }

        IEnumerator FadeCardPanels (bool revert) {
            // top is the grandparent of the grid content. Raycast blocking is switched at once,
            // before the fade, so taps go only to the overlay while a card is lifted and only to
            // the grid afterwards.
            CanvasGroup top = dom.content.parent.parent.GetComponent<CanvasGroup>();
            top.blocksRaycasts = revert;
            dom.selected.GetComponent<CanvasGroup>().blocksRaycasts = !revert;
            float alpha = 1;
            while (alpha >= 0) {
                alpha -= Time.deltaTime / data.animDuration;
                top.alpha = revert ? 1 - alpha : alpha;
                yield return new WaitForEndOfFrame();
            }
        }

        /// <summary>
        /// Eases the lifted clone between two positions. Any step above 1 clears selectedCard at
        /// once, so a slot tap while the clone moves away swaps nothing and a card can be lifted
        /// again, and ends by destroying the clone.
        /// </summary>
        IEnumerator MoveCard (Vector2 from, Vector2 to, int step = 1) {
            float pos = 0;
            // The clone is kept in a local before selectedCard may be cleared, so the coroutine
            // still moves it.
            RectTransform card = dom.selectedCard;
            if (step > 1) dom.selectedCard = null;
            CanvasGroup selected = dom.selected.GetComponent<CanvasGroup>();
            while (pos <= 1) {
                pos += Time.deltaTime / data.animDuration;
                // SmoothStep clamps its input, so an overshoot of pos past 1 on the last frame
                // still lands exactly on to.
                float final = Mathf.SmoothStep(0, 1, pos);
                card.anchoredPosition = Vector2.Lerp(from, to, final);
                if (step == 3) {
                    selected.alpha = 1 - final;
                }
                yield return new WaitForEndOfFrame();
            }
            // A step-1 lift leaves the clone at the middle. The overlay alpha is reset to 1 so the
            // next lifted card is visible.
            if (step > 1) {
                Destroy(card.gameObject);
                selected.alpha = 1;
            }
        }

        /// <summary>
        /// The picked ids are serialized to a JSON string and sent as the single "cards" argument.
        /// </summary>
        private void SaveCards () {
            APIManager.CallAPI<GeneralResult>("ap_set_user_cards", new Dictionary<string, object>(){
                {"cards", JsonWriter.Serialize(data.userCards)}
            });
        }

    }
}
