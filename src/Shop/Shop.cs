/*
 * Builds and runs the shop page popup. Start fetches the price list from the server (or, without
 * initial data, uses locally deserialized data). AfterData then lays out one content container per
 * tab with two items per row, hooks Soomla's purchase events and opens the popup once the store is
 * ready. Item buttons go to BuyItem: free items play a rewarded video through TapsellVideo; coin
 * and diamond items are bought through the server; real-money items go through the server and then
 * the market, and ItemBought confirms the receipt. ActivateTab cross-fades between tabs, and
 * closing the popup reports the initial tab's title and bought flag to an optional callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Soomla.Store;

namespace Shop
{
    public class Shop : GameScene
    {
        /// <summary>
        /// Serialized, so prefabs, icons and materials come from the inspector; the tab button and
        /// container maps are filled at runtime in onInit.
        /// </summary>
        [SerializeField]
        private Dom dom = new Dom();
        /// <summary>
        /// Per-opening state: the active and initial tab, the fetched shop, the items keyed by
        /// code, and the tabs that have a sale.
        /// </summary>
        private Data data = new Data();

        void Start()
        {
            base.Start();
            
            GetData();
        }

        //===

        void GetData()
        { 
            // Fallback path with no initial data: the shop is deserialized locally and built
            // immediately, without calling the server.
            if (DataManager.initData == null)
            {
                DataManager.initData = Pathfinding.Serialization.JsonFx.JsonReader.Deserialize<InitialData>(String.Empty);
                data.shop = Pathfinding.Serialization.JsonFx.JsonReader.Deserialize<ShopItem>(String.Empty);

                AfterData();
            }
            else
            {
                Dictionary<string, object> winParams = WindowManager.GetWinParams(sceneName);

                if (winParams.ContainsKey("tab"))
                {
                    // The value must be a boxed int, because the cast unboxes directly. initialTab
                    // keeps this value even after the user switches tabs, and onClose reports on
                    // it.
                    data.activeTab = (int)winParams["tab"];
                    data.initialTab = data.activeTab;
                }
                
                if (winParams.ContainsKey("cb"))
                    data.buyCB = winParams["cb"] as PurchaseCB;

                APIManager.CallAPI<ShopItem>("ap_get_shop_prices", new Dictionary<string,object>(), (res, ret) => 
                {
                    if (ret == APIRetType.Success)
                    {
                        data.shop = res as ShopItem;

                        AfterData();
                    }
                    else
                    {
                        // If fetching prices fails, the loading indicator is hidden and the top
                        // window is closed, so the popup is never built.
                        Helpers.InlineLoading(false);
                        WindowManager.CloseTopWindow();
                    }
                });
            }
        }

        void AfterData()
        {
            // PrePopup must run first, because InitSoomla may call OpenPopup right away when the
            // store is already initialized, and the popup needs the content already built.
            PrePopup();
            InitSoomla();
            
            Helpers.InlineLoading(false);
        }

        void InitSoomla()
        {
            // Purchases go to this opening's shop; the store handlers are hooked up only on the
            // first initialization, and later openings open the popup directly.
            StoreEvents.OnMarketPurchase = ItemBought;
            StoreEvents.OnMarketPurchaseCancelled = PurchaseFailed;
            if (!SoomlaStore.Initialized)
            {
                StoreEvents.OnSoomlaStoreInitialized += () => { OpenPopup(); };
                StoreEvents.OnBillingNotSupported += () => { OpenPopup(); };

                SoomlaStore.Initialize(new StoreAssets());
            }
            else
                OpenPopup();
        }

        /// <summary>
        /// Linear search by texture name. It returns null when no icon matches, and the item's
        /// RawImage then gets no texture.
        /// </summary>
        Texture GetIcon(string name)
        {
            foreach (var icon in dom.icons)
                if (icon.name == name)
                    return icon;

            return null;
        }

        //===

        void PrePopup()
        {
            // cc is the tab index. Each entry of shop_items is one tab's item list and maps to
            // dom.contents[cc] by position.
            int cc = 0;
            string tomans = Helpers.Lang("generic", "tomans", true) + " ";
            // Colours used to grey out items that the server marks as disabled.
            Color disabledFill = new Color(0.509f, 0.556f, 0.584f, 1);
            Color disabledTitleFill = new Color(0.278f, 0.313f, 0.333f, 1);
            Color disabledBtnFill = new Color(0.278f, 0.313f, 0.333f, 1);
            Color disabledBtnBrd = new Color(0.0f, 0.0f, 0.0f, 0.5f);
            Color disabledPriceBrd = new Color(0.568f, 0.588f, 0.6f, 1);
            // A single copy of the grey material is shared by every disabled item's images.
            Material mat = new Material(dom.greyMaterial);

            foreach (var typeItems in data.shop.shop_items)
            {
                Transform type = dom.contents[cc];

                if (cc != data.activeTab)
                {
                    // Hidden tabs start at alpha 0, so ActivateTab's fade-in starts from fully
                    // transparent.
                    type.GetComponent<CanvasGroup>().alpha = 0;
                    type.gameObject.SetActive(false);
                }

                if (typeItems.Length > 4)
                {
                    // Tabs with more than four items get wider spacing between rows.
                    type.GetComponent<VerticalLayoutGroup>().spacing = 270;
                }

                int ic = 0;
                Transform row = null;

                foreach (var item in typeItems)
                {
                    // Every value is converted from the item's string map; a missing a, p or t key
                    // throws. s is optional and defaults to 0.
                    int a = Convert.ToInt32(item["a"]);
                    int p = Convert.ToInt32(item["p"]);
                    int t = Convert.ToInt32(item["t"]);
                    int s = item.ContainsKey("s") ? Convert.ToInt32(item["s"]) : 0;

                    // Each tab index is recorded once, no matter how many of its items are on
                    // sale.
                    if ((s > 0) && !data.sales.Contains(cc))
                        data.sales.Add(cc);

                    // Items go two per row: a new row starts at ic 0, 2, 4 and so on. Five items
                    // produce three rows, and the last row holds one item plus the empty
                    // placeholder added after the loop.
                    if ((ic % 2) == 0)
                    {
                        row = Instantiate(dom.rowPref, type, false).transform;
                    }

                    Transform obj = Instantiate(dom.itemPref, row, false).transform;
                    obj.name = item["c"];
                    // Each item is moved to the front of its row, so the row's second item comes
                    // before its first in sibling order.
                    obj.SetSiblingIndex(0);
                    string tms = String.Empty;
                    string formatedPrice = String.Empty;

                    if (t != 2) //not diamond
                    {
                        obj.Find("Button/Diamond").gameObject.SetActive(false);

                        if (t == 3) //real money
                        {
                            // For real-money items the price label gets the currency word, and
                            // both p and a are divided by 10 with integer division; for example, p
                            // = 25000 becomes 2500.
                            tms = tomans;                            
                            
                            p /= 10;
                            a /= 10;
                        }
                    }

                    // Only coin items turn on the Coin icon. Diamond items (t == 2) keep the
                    // Diamond child as it is, and the other types have already had it turned off.
                    if (t == 1) //coin
                        obj.Find("Button/Coin").gameObject.SetActive(true);

                    //-----
                    
                    Text cost = obj.Find("Button/Text").GetComponent<Text>();

                    if (t == 4) // free
                    {
                        // Free items show a translated label looked up by item code, in a smaller
                        // font, instead of a number.
                        formatedPrice = Helpers.Lang("shop", "msg_price_text_" + item["c"], true);
                        cost.fontSize = 40;
                    }
                    else                    
                        formatedPrice = tms + Helpers.NumberFormat(p);

                    cost.text = formatedPrice;

                    //-----

                    Text valueTxt = obj.Find("Title/Text").GetComponent<Text>();
                    string value = String.Empty;

                    if (cc <= 1) // coin or diamond
                    {
                        // v must be numeric here, because Convert.ToInt32 throws otherwise. Tab 0
                        // shows the Diamond title icon and tab 1 the Coin icon.
                        int num = Convert.ToInt32(item["v"]);
                        value = Helpers.NumberFormat(num);
                        obj.Find(cc != 0 ? "Title/Coin" : "Title/Diamond").gameObject.SetActive(true);
                    }
                    else
                    {
                        if (cc == 2) // life
                        {
                            int tmp = 0;
                            // The life icon appears only when v parses as an integer; non-numeric
                            // values are still passed to Helpers.Persian as text.
                            bool isNum = Int32.TryParse(item["v"], out tmp);
                            if (isNum)
                                obj.Find("Title/Life").gameObject.SetActive(true);
                            
                            value = Helpers.Persian(item["v"]);
                        }
                        else // single starter
                            value = Helpers.PersianWrap(item["v"], 18);
                    }

                    valueTxt.text = value;

                    //-----

                    RawImage img = obj.Find("Icon").GetComponent<RawImage>();
                    img.texture = GetIcon(item["c"]);
                    img.SetNativeSize();

                    // Optional per-code offset that overrides the icon's default position after
                    // SetNativeSize.
                    if (data.iconPos.ContainsKey(item["c"]))
                        (img.transform as RectTransform).anchoredPosition = data.iconPos[item["c"]];

                    GameObject sale = null;

                    // finding sales
                    if (s > 0)
                    {
                        sale = obj.Find("Sale").gameObject;

                        sale.SetActive(true);
                        // A sale of s = 20 shows the badge text "20%".
                        sale.GetComponentInChildren<Text>().text = s.ToString() + "%";
                    }

                    GameObject price = null;

                    // oldprice
                    if (p < a)
                    {
                        // When the current price p is lower than a, the button is shrunk to 120
                        // high and a is shown in the Price object, with the same currency prefix
                        // as p.
                        RectTransform btn = obj.Find("Button") as RectTransform;
                        btn.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 120);

                        RawImage cur = btn.GetComponentInChildren<RawImage>();
                        // GetComponentInChildren skips inactive objects, so this finds whichever
                        // currency icon is still active; the check covers items that have none.
                        if (cur)
                        {
                            Texture texture = (cur.name == "Diamond") ? dom.smallDiamond : dom.smallCoin;
                            cur.texture = texture;

                            LayoutElement elm = cur.GetComponent<LayoutElement>();
                            elm.minWidth = texture.width;
                            elm.minHeight = texture.height;
                        }

                        price = obj.Find("Price").gameObject;

                        price.SetActive(true);
                        price.GetComponentInChildren<Text>().text = tms + Helpers.NumberFormat(a);
                    }

                    //store disabled
                    if ((item.ContainsKey("e")) && (item["e"] == "0"))
                    {
                        obj.GetComponent<Button>().interactable = false;
                        obj.GetComponent<Image>().color = disabledFill;
                        obj.GetComponent<Outline>().effectColor = disabledTitleFill;
                        obj.Find("Title").GetComponent<Image>().color = disabledTitleFill;
                        obj.Find("Button").GetComponent<Image>().material = mat;

                        var images = obj.GetComponentsInChildren<RawImage>();
                        foreach (var image in images)
                            image.material = mat;

                        cost.color = Color.white;
                        cost.GetComponent<Shadow>().effectColor = disabledBtnBrd;

                        if (sale != null)
                            sale.GetComponent<Image>().color = disabledTitleFill;

                        if (price != null)
                        {
                            price.GetComponent<Image>().color = disabledTitleFill;
                            price.transform.Find("Stroke").GetComponent<Image>().color = disabledPriceBrd;
                        }
                    }

                    // Item codes must be unique across all tabs, because Dictionary.Add throws on
                    // a duplicate key; BuyItem looks items up here by code.
                    data.items.Add(item["c"], item);

                    ic++;
                }

                if ((typeItems.Length % 2) != 0)
                {
                    // An odd item count leaves the last row with one item, so a placeholder fills
                    // the second slot.
                    Transform emptyItem = Instantiate(dom.emptyItemPref, row, false).transform;
                    emptyItem.SetSiblingIndex(0);
                }

                cc++;
            }

            // processing sales
            if (data.sales.Count > 0)
            {
                foreach (var tab in data.sales)
                {
                    // This changes the tab prefab itself, so the navigation that onInit
                    // instantiates from it already carries the sale badges.
                    dom.tabsPref.transform.Find(tab.ToString() + "/Tab/Sale").gameObject.SetActive(true);
                }
            }
        }
                
        //===

        void OpenPopup()
        {
            Popup.Params param = new Popup.Params
            {
                isPage = true,
                title = Helpers.Lang("shop", "shop", true),
                confirmLabel = string.Empty,
                cancelLabel = string.Empty,
                height = 1036,
                width = 906,
                topPad = 66,
                botPad = 24,
                contentObject = dom.content,
                onInit = (GameObject pop) =>
                {
                    // Each child of the popup content must be named with its tab index, because
                    // the name is parsed as an int to key the CanvasGroup map.
                    dom.conts.Clear();

                    foreach (Transform cont in pop.transform)
                        dom.conts.Add(Convert.ToInt32(cont.name), cont.GetComponent<CanvasGroup>());

                    // The tab navigation is placed four levels above the popup content, outside
                    // the scrolled area.
                    GameObject nav = Instantiate(dom.tabsPref, pop.transform.parent.parent.parent.parent, false) as GameObject;
                    Button[] buttons = nav.GetComponentsInChildren<Button>();

                    foreach (var button in buttons)
                    {
                        // Each tab button's parent is named with its tab index. The tab variable
                        // is declared inside the loop, so each listener captures its own index.
                        int tab = Convert.ToInt32(button.transform.parent.name);

                        button.onClick.AddListener(() =>
                        {
                            Helpers.ClickSound();
                            StartCoroutine(ActivateTab(tab));
                        });

                        dom.tabs.Add(tab, button);
                    }

                    // Called with the already active tab, this takes ActivateTab's init branch and
                    // only styles the selected tab.
                    StartCoroutine(ActivateTab(data.activeTab));                    

                    // Inactive objects are included, so items on hidden tabs also get listeners.
                    // Each button carries its item code as its name, set in PrePopup.
                    Button[] itemButtons = pop.GetComponentsInChildren<Button>(true);

                    foreach (var item in itemButtons)
                    {
                        string itemName = item.name;
                        item.onClick.AddListener(() => { BuyItem(itemName); });
                    }
                },
                onClose = () =>
                {
                    if (data.buyCB != null)
                        data.buyCB(Data.tabTitles[data.initialTab], Data.bought[data.initialTab]);
                }
            };

            WindowManager.Popup(param);
        }
        
        //===

        void TapsellVideo()
        {
            // Code 1 asks for a life and code 2 for coins; the coin tab (index 1) picks coins.
            int code = 1; // life
            if (data.activeTab == 1)
                code = 2; // money

            string msg = string.Empty;

            if (code == 1)
            {
                // vas.heart is the local count of remaining life rewards, which ShowTapsell
                // decrements after each granted one; at 0 or below, the message shows the
                // configured maximum.
                if (DataManager.initData.vas.heart <= 0)
                    msg =Helpers.Lang("shop", "msg_tapsell_no_more_lives", false).Replace("{num}", DataManager.initData.config.tapsell_max_lives.ToString());
                else
                {
                    int lives = Helpers.CurrentLives();
                    // A negative life count triggers the infinite-life message, and a count at or
                    // above lives_max triggers the max-life message.
                    if (lives < 0)
                        msg = Helpers.Lang("shop", "msg_tapsell_infinite_life", false);
                    else if (lives >= DataManager.initData.user.param.lives_max)
                        msg = Helpers.Lang("shop", "msg_tapsell_max_life", false);
                }
            }
            
            if ((code == 2) && (DataManager.initData.vas.coins <= 0))
                msg = Helpers.Lang("shop", "msg_tapsell_no_more_coins", false).Replace("{num}", DataManager.initData.config.tapsell_max_coins.ToString());

            // A non-empty message means a limit was hit, so the video plays only after the user
            // confirms. That path passes confirmed = true, which suppresses the later server-error
            // message.
            if (msg != string.Empty)
            {
                Popup.Params pm = new Popup.Params();
                pm.type = "confirm";
                pm.contentText = msg;
                pm.onConfirm = (popCnt) =>
                {
                    ShowTapsell(code, true);
                    return true;
                };

                WindowManager.Popup(pm);
            }
            else
                ShowTapsell(code);
        }

        void ShowTapsell(int code, bool confirmed = false)
        {
            Helpers.ShowTapsell((reward) => 
            {
                // A reward of 0 or less means the video did not finish, and the server is not
                // called.
                if (reward <= 0)
                {   
                    Helpers.ShowMessage(Helpers.Lang("shop", "msg_skipped_video", false), "error");
                }
                else
                {
                    Helpers.InlineLoading(true);

                    // On success the matching local counter is decremented, so the next
                    // TapsellVideo check sees the reduced count without reloading data.
                    APIManager.CallAPI<GeneralResult>("ap_vas_action", new Dictionary<string, object>() { { "type", 1 }, { "code", code } }, (res, ret) => 
                    {
                        if (ret == APIRetType.Success)
                        {
                            // The message type follows the active tab, in the same way
                            // TapsellVideo chose the code.
                            string type = Helpers.Lang("generic", data.activeTab == 1 ? "coin" : "life", false);
                            Helpers.ShowMessage(Helpers.Lang("shop", "msg_tapsell_success", false).Replace("{type}", type), "success");

                            if (code == 1)
                                DataManager.initData.vas.heart--;
                            else
                                DataManager.initData.vas.coins--;
                        }
                        else
                        {
                            if (!confirmed)
                                Helpers.ShowMessage(Helpers.Lang("generic", "msg_server_error_continue", false), "error");
                        }

                        Helpers.InlineLoading(false);
                    });
                }                
            });
        }

        //===

        void BuyItem(string code)
        {
            // play sound
            Helpers.ClickSound();
            
            Dictionary<string, string> item = data.items[code];

            // t is compared as a string, because items keep the server's raw values. Free items
            // skip the loading indicator.
            if (item["t"] == "4") //free video
            {
                TapsellVideo();
                return;
            }

            Helpers.InlineLoading(true);

            Dictionary<string, object> request = new Dictionary<string, object> { { "c", code }, { "s", "bazaar" } };
            
            if (item["t"] == "3") //real money
            {
                // The server's result is passed to Soomla as the purchase payload and returned in
                // ItemBought as "i", linking the market receipt to this request. A failed call
                // is shown and hides the inline loading.
                APIManager.CallAPI<SimpleResult>("ap_set_shop_buy", request, (res, ret) => 
                {
                    if (ret == APIRetType.Success)
                        StoreInventory.BuyItem(code, (res as SimpleResult).result.ToString());
                    else
                        AfterBuy(res.txt != string.Empty ? res.txt : Helpers.Lang("shop", "msg_purchase_failed", false), "error");
                });
            }
            else //coin or diamond
            {
                // Coin and diamond purchases complete on the server alone. A successful call
                // returns updated shop data that replaces data.shop.
                APIManager.CallAPI<ShopItem>("ap_set_shop_buy", request, (res, ret) => 
                {
                    if (ret == APIRetType.Success)
                    {
                        data.shop = res as ShopItem;
                        string msg = Helpers.Lang("shop", "msg_magic_purchased", false);

                        // On the Home window, the initial data is reloaded before the success
                        // message so that the values shown are refreshed.
                        if (WindowManager.curWindow == "Home")
                        {
                            Helpers.LoadInitData(() =>
                            { 
                                AfterBuy(msg, "success");
                            });
                        }
                        else
                            AfterBuy(msg, "success");
                    }
                    else
                        AfterBuy(res.txt != string.Empty ? res.txt : Helpers.Lang("shop", "msg_purchase_failed", false), "error");
                });
            }
        }

        /// <summary>
        /// Both the result message and hiding the loading indicator happen here, so every BuyItem
        /// path that ends here clears the indicator.
        /// </summary>
        void AfterBuy(string msg, string type)
        {
            Helpers.ShowMessage(msg, type);
            Helpers.InlineLoading(false);
        }
        
        //===

        void PurchaseFailed(PurchasableVirtualItem item = null)
        {
            Helpers.InlineLoading(false);
            Helpers.ShowMessage(Helpers.Lang("shop", "msg_purchase_failed", false), "error");
        }

        //===

        void ItemBought(PurchasableVirtualItem item, string payload, Dictionary<string, string> extra)
        {
            // "i" returns the payload that BuyItem passed to the market, and the token comes from
            // "purchaseToken" or "token". Without either, the purchase counts as failed and the
            // server is not called.
            Dictionary<string, object> request = new Dictionary<string, object> { { "i", payload }, { "r", 1 } };

            if (extra.ContainsKey("purchaseToken"))
                request.Add("t", extra["purchaseToken"]);
            else if (extra.ContainsKey("token"))
                request.Add("t", extra["token"]);
            else
            {
                PurchaseFailed();
                return;
            }

            APIManager.CallAPI<UserParamsData>("ap_set_bank_buy", request, (res, ret) =>
            {
                if (ret == APIRetType.Success)
                {
                    // The server's returned money and diamond totals replace the displayed wealth.
                    UserParamsData up = res as UserParamsData;
                    Dictionary<string, int> w = new Dictionary<string, int>
                                                    {
                                                        { "coin", up.money },
                                                        { "diamond", up.diamonds }
                                                    };
                    
                    Helpers.UpdateWealth(w);

                    // The bought flag is set for the tab active at purchase time, and only when a
                    // callback was given.
                    if (data.buyCB != null)
                        Data.bought[data.activeTab] = 1;
                    
                    Helpers.ShowMessage(Helpers.Lang("shop", "msg_purchase_success", false), "success");
                }
                else if (res.txt != string.Empty)
                    Helpers.ShowMessage(res.txt, "error");

                Helpers.InlineLoading(false);
            });
        }

        //===

        IEnumerator ActivateTab(int tab)
        {
            // The selected tab sits 20 units higher than the others.
            Vector2 toPos = new Vector2(0, 20);
            Button newTab = dom.tabs[tab];
            newTab.interactable = false;
            Image newImg = newTab.GetComponent<Image>();
            Outline newBrd = newTab.GetComponent<Outline>();
            RectTransform newRect = newTab.transform as RectTransform;
            CanvasGroup newCont = dom.conts[tab];

            // Init branch: the tab is already active, so it is only styled as selected, with no
            // fade.
            if (data.activeTab == tab) // init
            {
                newImg.color = data.tabDisColor;
                newBrd.effectColor = data.tabDisBorder;
                newRect.anchoredPosition = toPos;
                yield return null; 
            }
            else
            {
                Button oldTab = dom.tabs[data.activeTab];
                // The old tab becomes clickable again, while the new one stays non-interactable
                // until another tab replaces it.
                oldTab.interactable = true;
                Image oldImg = oldTab.GetComponent<Image>();
                Outline oldBrd = oldTab.GetComponent<Outline>();
                RectTransform oldRect = oldTab.transform as RectTransform;
                CanvasGroup oldCont = dom.conts[data.activeTab];

                newCont.gameObject.SetActive(true);
                // The new content is moved to the top of the sibling order, so it draws over the
                // old content while both fade.
                newCont.transform.SetAsLastSibling();
                data.activeTab = tab;

                // animate
                float stp = 0.0f;
                while (stp <= 1)
                {
                    // Each frame advances stp by deltaTime × 5, so the fade lasts about 0.2 s; at
                    // 60 fps a step is about 0.083, or roughly 12 frames. The last step overshoots
                    // 1, but Lerp clamps t, so the final values are exact.
                    stp += Time.deltaTime / 200 * 1000;

                    newImg.color = Color.Lerp(data.tabEnColor, data.tabDisColor, stp);
                    newBrd.effectColor = Color.Lerp(data.tabEnBorder, data.tabDisBorder, stp);
                    newRect.anchoredPosition = Vector2.Lerp(Vector2.zero, toPos, stp);
                    newCont.alpha = Mathf.Lerp(0.0f, 1.0f, stp);

                    oldImg.color = Color.Lerp(data.tabDisColor, data.tabEnColor, stp);
                    oldBrd.effectColor = Color.Lerp(data.tabDisBorder, data.tabEnBorder, stp);
                    oldRect.anchoredPosition = Vector2.Lerp(toPos, Vector2.zero, stp);
                    oldCont.alpha = Mathf.Lerp(1.0f, 0.0f, stp);

                    yield return new WaitForEndOfFrame();
                }

                // Only after the fade is the old content deactivated, which leaves just the new
                // tab active.
                oldCont.gameObject.SetActive(false);
            }
        }
    }
}
