/*
 * Shows the categories passed in through window params as buttons, plus a random option whose coin
 * amount comes from config random_cat_money. A pick disables every button, greys all but the
 * chosen one through a single shared material, and then sends the game id, round id, category id
 * and a random flag to ap_set_round_cat. Success opens the Question window for the round; failure
 * re-enables the buttons for a new choice. Random is passed around as category 0 and is turned
 * into a real id from the same list before anything is disabled.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Categories {
    public class Categories : GameScene {
        
        [SerializeField] private Dom dom = new Dom();

        private Data data = new Data();

        /// <summary>
        /// Replaced on each pick; GreyoutButtons animates the newest one.
        /// </summary>
        private Material mtrDisabled;

        void Start() {
            base.Start();
            GetData();
            // GetData must run first, because SetUI reads randomPrize and GenerateCats reads the
            // category list.
            SetUI();
            GenerateCats();
            if (Helpers.splash != null) {
                Helpers.HideSplash();
            } else {
                Helpers.HideLoading();
            }
        }

        private void GetData () {
            var param = WindowManager.GetWinParams(sceneName);
            // The `as` cast yields null if the param is not a List<SelectedCategories>, and the
            // loop in GenerateCats then throws.
            data.cats = param["cats"] as List<SelectedCategories>;
            data.gameId = Convert.ToInt32(param["game_id"]);
            data.roundId = Convert.ToInt32(param["round_id"]);
            data.randomPrize = DataManager.initData.config.random_cat_money;
        }

        private void SetUI () {   
            dom.cards.text = Helpers.Lang("home", "cards");
            dom.random.text = Helpers.Lang("categories", "random");
            dom.randomCoins.text = "+" + data.randomPrize;
            dom.hint.text = Helpers.Lang("categories", "msg_select");
        }
        
        private void GenerateCats () {
            foreach (var item in data.cats) {
                // cat is copied on each pass so each button's listener sends its own id.
                int cat = item.cat_id;
                var cpy = Instantiate(dom.prfCatButton, dom.panel, false);
                cpy.GetComponentInChildren<Text>().text = Helpers.Persian(item.cat_title);
                var icon = cpy.GetComponentInChildren<RawImage>();
                icon.texture = Helpers.CatIcon(cat);
                icon.SetNativeSize();
                cpy.GetComponent<Button>().onClick.AddListener(() => {SetCategory(cat);} );
                // The id-to-button map lets SetCategory find the chosen button. Add throws if two
                // categories share an id.
                dom.cats.Add(cat, cpy);
            }
        }
                
        /// <summary>
        /// Greys the random button at once with its own material at full effect and dims its second
        /// child to half-transparent black. The hint becomes msg_random with {coin} replaced plus a
        /// newline, to which SetCategory appends the wait message.
        /// </summary>
        public void RandomCategory () {
            Helpers.GALogEvent("Category Selection", "Random Category", 1);
            Material mtr = new Material(dom.greyMaterial);
            mtr.SetFloat("_EffectAmount", 1);
            Transform btn = dom.random.transform.parent;
            btn.GetComponent<Button>().interactable = false;
            btn.GetComponent<Image>().material = mtr;
            btn.GetComponentInChildren<RawImage>().material = mtr;
            btn.GetChild(1).GetComponent<Image>().color = new Color(0, 0, 0, 0.5f);
            dom.hint.text = Helpers.Persian(Helpers.Lang("categories", "msg_random", false).Replace("{coin}", data.randomPrize.ToString())) + "\n";
            SetCategory(0);
        }

        private void SetCategory(int catId) {
            Helpers.GALogEvent("Category Selection", "Selected Category", catId);
            Helpers.ClickSound();
            bool rand = (catId == 0);
            if (rand) {
                // Next(Count) gives an index from 0 to Count-1, so the pick always comes from the
                // shown list. An empty list makes the index lookup throw.
                catId = data.cats[new System.Random().Next(data.cats.Count)].cat_id;
            } else {
                // A direct pick clears the hint so only the wait text shows; a random pick keeps
                // the msg_random line above it.
                dom.hint.text = string.Empty;
            }
            dom.hint.text += Helpers.Lang("categories", "msg_wait");
            var btn = dom.cats[catId];
            mtrDisabled = new Material(dom.greyMaterial);
            // Every button, the random one too, is disabled so a second choice cannot be sent. All
            // except the chosen one share one material that GreyoutButtons animates.
            dom.random.transform.parent.GetComponent<Button>().interactable = false;
            foreach (Transform item in dom.panel) {
                item.GetComponent<Button>().interactable = false;
                if (item.gameObject == btn) continue;
                item.GetComponent<Image>().material = mtrDisabled;
                item.GetComponentInChildren<RawImage>().material = mtrDisabled;
            }
            StartCoroutine(GreyoutButtons(catId, rand));
        }

        /// <summary>
        /// Raises the grey effect from 0 to 1 over about 0.3 s. Lerp clamps, so an overshoot of val
        /// stays at 1.
        /// </summary>
        private IEnumerator GreyoutButtons (int catId, bool rand) {
            float val = 0;
            while (val <= 1) {
                mtrDisabled.SetFloat("_EffectAmount", Mathf.Lerp(0, 1, val));
                val += Time.deltaTime / 0.3f;
                yield return new WaitForEndOfFrame();
            }
            // A random pick waits a further 2 seconds before the request is sent.
            if (rand) yield return new WaitForSeconds(2);
            Helpers.ShowLoading( () => {
                APIManager.CallAPI<RoundData>("ap_set_round_cat", new Dictionary<string, object>(){
                    {"gid", data.gameId},
                    {"round_id", data.roundId},
                    {"cat", catId},
                    {"rand", rand? 1 : 0}
                }, (result, retType) => {
                    if (retType == APIRetType.Success) {
                        WindowManager.LoadWindow("Question", new Dictionary<string, object>(){
                            {"round_id", data.roundId}
                        });
                    } else {
                        // On failure the buttons are given back so the player can choose again.
                        // A random pick keeps the random button greyed and off.
                        Helpers.HideLoading();
                        if (result.txt != string.Empty) Helpers.ShowMessage(result.txt);
                        dom.hint.text = Helpers.Lang("categories", "msg_select");
                        mtrDisabled.SetFloat("_EffectAmount", 0);
                        foreach (Transform item in dom.panel) item.GetComponent<Button>().interactable = true;
                        dom.random.transform.parent.GetComponent<Button>().interactable = !rand;
                    }
                });
            });
        }

        /// <summary>
        /// Switches to the Cards window behind the loading overlay.
        /// </summary>
        public void ToCardsPage () {
            Helpers.ClickSound();
            Helpers.ShowLoading( () => {
                WindowManager.LoadWindow("Cards");
            });
        }

    }
}
