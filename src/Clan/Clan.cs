/*
 * Shows one clan's page. It loads the clan record, fills the serialized UI references with the
 * clan's stats, members, avatar and current war, and wires buttons for joining, leaving, donating,
 * chatting and starting or cancelling a war. Start calls GetData, which either parses local data
 * or asks the server for a clan id taken from the window parameters, falling back to the viewer's
 * own clan. AfterData then stores the record and the viewer's role flags in the shared data
 * object, which SetDom and WarStatusDom read to decide what to show. Most actions that change
 * server state reopen this same window with the clan id, so the page is rebuilt from fresh data; a
 * donation instead updates the local totals.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System;
using System.Collections.Generic;
using Pathfinding.Serialization.JsonFx;

namespace Clan
{
    public class Clan : GameScene
    {
        [SerializeField]
        Dom dom = new Dom();
        /// <summary>
        /// Shared by every method. It holds the loaded clan, the role flags set in AfterData, the
        /// war-status colors saved before the countdown styling, and caches for the password popup
        /// labels and the grey material.
        /// </summary>
        Data data = new Data();
        void Start()
        {
            // Runs the GameScene setup before any clan data is requested.
            base.Start();
            GetData();
        }

        private void GetData()
        {
            // A null initData means the app-wide initial data was never loaded, so this branch
            // builds it and the clan record locally instead of calling the server. initData is
            // assigned first because AfterData reads initData.user.id.
            if (DataManager.initData == null)
            {
                DataManager.initData = JsonReader.Deserialize<InitialData>(string.Empty);
                ClanData _save = JsonReader.Deserialize<ClanData>(string.Empty);
                AfterData(_save);
            }
            else
            {
                var _param = WindowManager.GetWinParams(sceneName);
                // If the window was opened with clan_id 42, clan 42 is shown. Without a clan_id
                // key, the viewer's own clan id from the initial data is used.
                int _clanId = _param.ContainsKey("clan_id") ? Convert.ToInt32(_param["clan_id"]) : DataManager.initData.clan_id;
                APIManager.CallAPI<ClanData>("ap_get_clan", new Dictionary<string, object>() {
                    { "cid", _clanId }
                }, delegate (GeneralResult res, APIRetType ret)
                {
                    // On a non-success result this callback neither builds the page nor hides the
                    // overlay, because only AfterData does that.
                    if (ret == APIRetType.Success) AfterData(res as ClanData);
                });
            }
        }

        private void AfterData(ClanData clan)
        {
            data.clan = clan;
            // By these checks, user_type 0 means the viewer is not a member, any other value means
            // a member, and 2 means admin. For example, 1 gives myClan true and amAdmin false.
            // Creator status is found by comparing ids, not from user_type.
            data.myClan = clan.user_type != 0;
            data.amAdmin = clan.user_type == 2;
            data.amCreator = clan.clan_creator.id == DataManager.initData.user.id;
            SetDom();
            // Hides whichever overlay is up: the splash if it exists, otherwise the loading
            // screen.
            if (Helpers.splash != null) Helpers.HideSplash();
            else Helpers.HideLoading();
        }

        /// <summary>
        /// Called from AfterData once the record is stored. It draws the stats, members, header and
        /// war table, then shows the actions that fit the viewer's role.
        /// </summary>
        private void SetDom()
        {
            // Desc
            if (data.clan.clan_description != string.Empty)
            {
                // A non-empty description is followed by a localized suffix. The alignment is
                // changed only in the empty case.
                dom.clanDesc.text = Helpers.Persian(data.clan.clan_description) + " " + Helpers.Lang("clan", "clan_desc");
            }
            else
            {
                dom.clanDesc.text = Helpers.Lang("clan", "msg_no_clan_desc");
                dom.clanDesc.alignment = TextAnchor.MiddleCenter;
            }
            dom.clanRankLabel.text = Helpers.Lang("clan", "rank");
            dom.clanRank.text = data.clan.clan_rank.ToString();
            dom.clanStarsLabel.text = Helpers.Lang("clan", "score");
            dom.clanStars.text = data.clan.clan_score.ToString();
            dom.clanWinsLabel.text = Helpers.Lang("clan", "wins");
            dom.clanWins.text = data.clan.clan_wins.ToString();
            dom.clanCoinsLabel.text = Helpers.Lang("clan", "wealth");
            // With the default add of 0, this only renders the current clan_money.
            ClanCoins();
            // Members
            dom.clanMembersLabel.text = Helpers.Lang("clan", "members");
            // For example, 3 members with a maximum of 10 shows "3 / 10".
            dom.clanMemberNum.text = data.clan.clan_members_list.Length + " / " + data.clan.clan_max_users;
            int _count = 0;
            foreach (UserData member in data.clan.clan_members_list)
            {
                // Only the first four members get a row, so dom.members needs one text per shown
                // member, up to four. For example, 6 members fill rows 0 to 3 and the loop stops.
                dom.members[_count].text = Helpers.Persian(member.first_name);
                int _userId = member.id;
                // Each row's parent becomes a button, and its listener captures that row's own
                // user id to open the profile.
                dom.members[_count].transform.parent.gameObject.AddComponent<Button>().onClick.AddListener(() => ToProfile(_userId));
                // Copies the creator's first name from the member list so the creator line can
                // show it. This happens only if the creator is among the members scanned before
                // the loop stops at four.
                if (data.clan.clan_creator.id == _userId) data.clan.clan_creator.first_name = member.first_name;
                _count++;
                if (_count >= 4) break;
            }
            // Page
            Helpers.Avatar(dom.avatar, data.clan.clan_photo, true);
            // Only the creator gets the edit badge and a clickable avatar, which opens
            // ClanSettings through Edit.
            if (data.amCreator)
            {
                dom.avatarEdit.SetActive(true);
                dom.avatar.AddComponent<Button>().onClick.AddListener(() => Edit());
            }
            dom.clanName.text = Helpers.Persian(data.clan.clan_title);
            dom.clanCreator.text = Helpers.Persian(data.clan.clan_creator.first_name) + " " + Helpers.Persian("{yell}" + Helpers.Lang("clan", "creator", false) + ":{/yell}");
            // GetComponentInParent finds the Button on the creator label or its nearest ancestor
            // that has one.
            dom.clanCreator.GetComponentInParent<Button>().onClick.AddListener(() => ToProfile(data.clan.clan_creator.id));
            // The war status panel is drawn before the war table. WarStatusDom reads the same
            // clan_war value.
            WarStatusDom();
            ClanWarData _war = data.clan.clan_war;
            // A null clan_war means there is no war record, so the game table is destroyed and the
            // no-war message is wrapped to the text width.
            if (_war == null)
            {
                // No War
                Destroy(dom.game);
                dom.noGameText.text = Helpers.PersianWrap(
                    Helpers.Lang("clan", "mag_no_war", false),
                    Helpers.WrapSize(dom.noGameText.rectTransform.rect.width, dom.noGameText.fontSize)
                );
                dom.noGame.SetActive(true);
            }
            else
            {
                // Game Table
                if (_war.clan_war_status > 0) dom.game.AddComponent<Button>().onClick.AddListener(() => ToWar(_war.clan_war_id));
                dom.gameTitle.text = Helpers.Lang("clan", "war");
                dom.hostName.text = Helpers.Persian(_war.clan_host.clan_title);
                Helpers.Avatar(dom.hostAvatar.gameObject, _war.clan_host.clan_photo, true);
                // The host is clickable only when it is another clan, so the current clan never
                // links to itself. The same rule applies to the guest.
                if (_war.clan_host.clan_id != data.clan.clan_id) dom.host.AddComponent<Button>().onClick.AddListener(() => ToClan(_war.clan_host.clan_id));
                if (_war.clan_war_status == 0)
                {
                    // Open Game
                    Destroy(dom.hostScore.gameObject);
                    Destroy(dom.guestScore.gameObject);
                    Destroy(dom.rounds);
                    // The two vectors are named the other way round from how they are used:
                    // _center becomes each avatar's pivot (bottom-center) and _pivot becomes its
                    // anchors (top-center).
                    Vector2 _center = new Vector2(0.5f, 0.0f);
                    Vector2 _pivot = new Vector2(0.5f, 1.0f);
                    Vector2 _anchored = dom.hostAvatar.anchoredPosition;
                    // With the scores and rounds destroyed, both avatars are centered horizontally
                    // at x 0. Both take the host avatar's original y, so they line up at the
                    // top-center of their parents.
                    _anchored.x = 0;
                    dom.hostAvatar.pivot = _center;
                    dom.hostAvatar.anchorMin = _pivot;
                    dom.hostAvatar.anchorMax = _pivot;
                    dom.hostAvatar.anchoredPosition = _anchored;
                    dom.guestAvatar.pivot = _center;
                    dom.guestAvatar.anchorMin = _pivot;
                    dom.guestAvatar.anchorMax = _pivot;
                    dom.guestAvatar.anchoredPosition = _anchored;
                }
                else
                {
                    // Guest Details
                    Destroy(dom.vs);
                    dom.guestName.text = Helpers.Persian(_war.clan_guest.clan_title);
                    Helpers.Avatar(dom.guestAvatar.gameObject, _war.clan_guest.clan_photo, true);
                    if (_war.clan_guest.clan_id != data.clan.clan_id) dom.guest.AddComponent<Button>().onClick.AddListener(() => ToClan(_war.clan_guest.clan_id));
                    dom.hostScoreText.text = _war.clan_host_score.ToString();
                    dom.guestScoreText.text = _war.clan_guest_score.ToString();
                    // Guest rounds come before host rounds. For example, guest 2 and host 1 shows
                    // "2 - 1".
                    dom.roundsText.text = _war.clan_guest_rounds + " - " + _war.clan_host_rounds;
                    if (_war.clan_war_status == 1)
                    {
                        // On Game
                        dom.live.SetActive(true);
                    }
                    else
                    {
                        // War Done
                        dom.gameDone.SetActive(true);
                        dom.gameDoneText.text = Helpers.Lang("clan", "war_finished");
                        // A winner of 0 keeps the default score colors. Otherwise the value is
                        // compared with the host clan id.
                        if (_war.clan_war_winner > 0)
                        {
                            // Both score texts are reset to white. Then the winning side's score
                            // background turns green with a darker green outline, and the losing
                            // side's turns red with a darker red outline.
                            dom.hostScoreText.color = Color.white;
                            dom.guestScoreText.color = Color.white;
                            (_war.clan_war_winner == _war.clan_host.clan_id ? dom.hostScore : dom.guestScore).color = new Color(0, 200.0f / 255, 0);
                            (_war.clan_war_winner == _war.clan_host.clan_id ? dom.hostScoreBr : dom.guestScoreBr).effectColor = new Color(0, 128.0f / 255, 0);
                            (_war.clan_war_winner == _war.clan_host.clan_id ? dom.guestScore : dom.hostScore).color = new Color(216.0f / 255, 0, 0);
                            (_war.clan_war_winner == _war.clan_host.clan_id ? dom.guestScoreBr : dom.hostScoreBr).effectColor = new Color(158.0f / 255, 0, 0);
                        }
                    }
                }
            }
            // Actions
            if (data.myClan)
            {
                if (data.clan.chat_num > 0)
                {
                    // A count of 999 shows "999", and 1000 or more shows "+1k". The badge (the
                    // parent object) appears only when the count is above zero.
                    dom.chatNum.text = data.clan.chat_num < 1000 ? data.clan.chat_num.ToString() : "+1k";
                    dom.chatNum.transform.parent.gameObject.SetActive(true);
                }
                dom.exit.SetActive(true);
                dom.exitText.text = Helpers.Lang("clan", "exit");
                // The settings button is shown only to the creator, even among members.
                if (data.amCreator) dom.settings.SetActive(true);
            }
            else
            {
                // Non-members get no donate or chat button and see join and the clans list
                // instead. Donate and Chats also show a tooltip if they are reached by a
                // non-member.
                dom.donate.gameObject.SetActive(false);
                dom.chat.gameObject.SetActive(false);
                dom.joinText.text = Helpers.Lang("clan", "join");
                dom.join.SetActive(true);
                dom.clansText.text = Helpers.Lang("home", "clans_list");
                dom.clans.SetActive(true);
            }
        }

        /// <summary>
        /// Sets the war-readiness panel from clan_war and clan_war_timer. It can run more than once
        /// per load, because the countdown's finish callback zeroes the timer and calls it again.
        /// </summary>
        private void WarStatusDom()
        {
            // With no war, or a finished one, a new war may start. Whether it can start now
            // depends on the cooldown timer.
            if (data.clan.clan_war == null || data.clan.clan_war.clan_war_status == 2)
            {
                string _warButtonText = Helpers.Lang("clan", "go_to_war");
                // No War or a Finished One
                if (data.clan.clan_war_timer <= 0)
                {
                    // Start War Status
                    dom.warReady.SetActive(true);
                    dom.warReadyText.text = Helpers.Lang("clan", "ready_for_war");
                    // warStCol is true only if a countdown was styled earlier on this page. The
                    // saved original colors are then restored and the countdown text is cleared.
                    if (data.warStCol)
                    {
                        dom.countdown.text = string.Empty;
                        dom.warStatus.color = data.warStBg;
                        dom.warStatusBr.effectColor = data.warStBr;
                    }
                    // Admins get the start button. Everyone else sees a line waiting for an admin.
                    if (data.amAdmin)
                    {
                        dom.warGreenButtonText.text = _warButtonText;
                        dom.warGreenButton.SetActive(true);
                    }
                    else
                    {
                        dom.warText.text = Helpers.Lang("clan", "waiting_for_admin");
                        dom.warLine.gameObject.SetActive(true);
                        if (data.warStCol) dom.warLine.color = data.warStLn;
                    }
                }
                else
                {
                    // Set War Status Colors
                    if (!data.warStCol)
                    {
                        // The original colors are captured once, before the first red override, so
                        // the ready branch can put them back after the countdown.
                        data.warStCol = true;
                        data.warStBg = dom.warStatus.color;
                        data.warStBr = dom.warStatusBr.effectColor;
                        data.warStLn = dom.warLine.color;
                    }
                    dom.warStatus.color = new Color(216.0f / 255, 0, 0);
                    dom.warStatusBr.effectColor = new Color(124.0f / 255, 0, 0);
                    // Countdown Status
                    if (data.amAdmin)
                    {
                        dom.warGreenButton.SetActive(true);
                        dom.warGreenButtonText.text = _warButtonText;
                    }
                    else
                    {
                        dom.warLine.gameObject.SetActive(true);
                        dom.warLine.color = new Color(180.0f / 255, 0, 0);
                        dom.warText.text = Helpers.Lang("clan", "war_countdown");
                    }
                    // Shows clan_war_timer ticking down in dom.countdown. When it finishes, the
                    // timer is set to 0 so the rerun takes the ready branch.
                    Helpers.Countdown(dom.countdown, data.clan.clan_war_timer, () =>
                    {
                        data.clan.clan_war_timer = 0;
                        WarStatusDom();
                    }, false);
                }
            }
            else if (data.clan.clan_war.clan_war_status == 0)
            {
                // Waiting for an Opponent
                dom.warReady.SetActive(false);
                // While a war waits for an opponent, the start button is hidden and the search
                // icon is shown.
                dom.warGreenButton.SetActive(false);
                dom.searchIcon.SetActive(true);
                if (data.amAdmin)
                {
                    dom.warRedButton.SetActive(true);
                    // The cancel label fills {num} with the war's capacity.
                    dom.warRedButtonText.text = Helpers.Persian(Helpers.Lang("clan", "cancel_war", false).Replace("{num}", data.clan.clan_war.war_capacity.ToString()));
                }
                else
                {
                    dom.warLine.gameObject.SetActive(true);
                    dom.warText.text = Helpers.Lang("clan", "waiting_for_opponent");
                }
            }
            else
            {
                // Game On
                dom.warReady.SetActive(true);
                // A live war shows the in-game state to every viewer, whatever their role.
                dom.warReadyText.text = Helpers.Lang("clan", "in_game");
                dom.warLine.gameObject.SetActive(true);
                dom.warText.text = Helpers.Lang("clan", "in_war");
            }
        }

        public void CancelWar()
        {
            // The inline loader is hidden when the response arrives. Success reloads the page
            // behind the loading overlay, an error shows the server's text only if it is
            // non-empty, and any other result is silent.
            Helpers.ClickSound();
            Helpers.InlineLoading();
            APIManager.CallAPI<SimpleResult>("ap_set_clan_war_cancelation", null, delegate (GeneralResult res, APIRetType ret) {
                Helpers.InlineLoading(false);
                if (ret == APIRetType.Success) Helpers.ShowLoading(() => ReloadPage());
                else if (ret == APIRetType.Error && res.txt != string.Empty) Helpers.ShowMessage(res.txt);
            });
        }

        public void ReadyForWar()
        {
            // Have Enough Member to Play
            Helpers.ClickSound();
            string _err = string.Empty;
            // The first entry of clan_wars_members is the minimum team size. For example, with 5
            // required, a clan of 4 members fails the member check. A clan of 6 where only 3 have
            // war_in == 1 fails the readiness check.
            int _warMembers = data.clan.clan_wars_members[0];
            if (data.clan.clan_members < _warMembers)
            {
                _err = Helpers.Lang("clan", "msg_not_enough_members", false);
            }
            else
            {
                int _warReady = Array.FindAll(data.clan.clan_members_list, (element) => element.war_in == 1).Length;
                if (_warReady < _warMembers) _err = Helpers.Lang("clan", "msg_not_enough_in_wars", false);
            }
            // Both error messages fill {members} with the required count.
            if (_err != string.Empty) Helpers.ShowMessage(_err.Replace("{members}", _warMembers.ToString()));
            else
            {
                // While the cooldown is still running, the confirm text quotes the unlock price
                // and the entrance price. Otherwise it quotes only the entrance price.
                bool _countdown = data.clan.clan_war_timer > 0;
                int _warPrice = data.clan.clan_war_entrance_price;
                string _msg = string.Empty;
                if (_countdown) _msg = Helpers.Lang("clan", "msg_confirm_war_countdown", false)
                                       .Replace("{count_price}", data.clan.clan_war_unlock_price.ToString())
                                       .Replace("{war_price}", _warPrice.ToString());
                else _msg = Helpers.Lang("clan", "msg_confirm_war_attemp", false).Replace("{price}", _warPrice.ToString());
                WindowManager.Popup(new Popup.Params
                {
                    contentText = _msg,
                    type = "confirm",
                    onConfirm = delegate (GameObject cont) {
                        Helpers.InlineLoading();
                        APIManager.CallAPI<SimpleResult>("ap_set_clan_war_attempt", null, delegate (GeneralResult res, APIRetType ret) {
                            Helpers.InlineLoading(false);
                            if (ret == APIRetType.Success) {
                                // The server result is read as an integer. A non-negative value
                                // opens that war, and a negative value reloads this page instead.
                                int warId = Convert.ToInt32((res as SimpleResult).result);
                                if (warId < 0) Helpers.ShowLoading(() => ReloadPage());
                                else ToWar(warId);
                            } else if (ret == APIRetType.Error && res.txt != string.Empty) Helpers.ShowMessage(res.txt);
                        });
                        // Unlike the empty-password case in PasswordPopup, which returns false,
                        // this returns true right after starting the request, without waiting for
                        // the result.
                        return true;
                    }
                });
            }
        }

        private void DisableButton(Image button)
        {
            // One copy of the grey material is made on first use, cached in data, and shared by
            // every icon greyed after that.
            if (data.greyMat == null) data.greyMat = new Material(dom.greyMaterial);
            button.sprite = dom.greyButton;
            RawImage[] _iconImgs = button.GetComponentsInChildren<RawImage>();
            // The button gets the grey sprite, and every RawImage under it uses the grey material.
            foreach (RawImage icon in _iconImgs) icon.material = data.greyMat;
        }

        public void Leave()
        {
            Helpers.ClickSound();
            string _msg = string.Empty;
            if (data.amCreator)
            {
                // The creator may leave only when they are the last member. Otherwise a message is
                // shown and no popup opens.
                if (data.clan.clan_members_list.Length > 1)
                {
                    Helpers.ShowMessage(Helpers.Lang("clan", "msg_cant_leave", false));
                    return;
                }
                _msg = Helpers.Lang("clan", "msg_confirm_leave_creator", false);
            }
            else
            {
                _msg = Helpers.Lang("clan", "msg_confirm_leave", false);
            }
            WindowManager.Popup(new Popup.Params
            {
                contentText = _msg,
                type = "confirm",
                onConfirm = delegate (GameObject cont) {
                    Helpers.InlineLoading();
                    // Leaving goes through the kick endpoint with the viewer's own user id.
                    APIManager.CallAPI<GeneralResult>("ap_set_clan_kick", new Dictionary<string, object>()
                    {
                        { "uid", DataManager.initData.user.id }
                    }, delegate (GeneralResult res, APIRetType ret) {
                        Helpers.InlineLoading(false);
                        if (ret == APIRetType.Success)
                        {
                            // Resetting clan_id lets Join's "already joined" check pass on later
                            // pages.
                            DataManager.initData.clan_id = 0;
                            Helpers.ShowLoading(delegate () {
                                // A creator leaving as the last member goes to the clan list.
                                // Other members reload this clan's page.
                                if (data.amCreator) WindowManager.LoadWindow("ClanList", null);
                                else ReloadPage();
                            });
                        }
                        else if (ret == APIRetType.Error && res.txt != string.Empty) Helpers.ShowMessage(res.txt);
                    });
                    return true;
                }
            });
        }

        public void Join()
        {
            // Check Eligible to Join
            Helpers.ClickSound();
            string _err = string.Empty;
            // Membership is checked from initData.clan_id, and fullness compares clan_members with
            // clan_max_users. For example, 10 of 10 is full.
            if (DataManager.initData.clan_id != 0) _err = Helpers.Lang("clan", "msg_already_joiend", false);
            else if (data.clan.clan_max_users <= data.clan.clan_members) _err = Helpers.Lang("clan", "msg_clan_full", false);
            if (_err != string.Empty)
            {
                Helpers.ShowMessage(_err);
                return;
            }
            // A non-empty clan_pass only decides that a password is asked for. The typed password
            // is sent to the server to check.
            if (data.clan.clan_pass != string.Empty) PasswordPopup();
            else WindowManager.Popup(new Popup.Params
            {
                contentText = Helpers.Lang("clan", "msg_confirm_join", false),
                type = "confirm",
                onConfirm = delegate (GameObject cont) {
                    CallJoinApi();
                    return true;
                }
            });
        }

        private void PasswordPopup()
        {
            // The popup labels are filled on the first opening only, and passPopReady skips that
            // step afterwards.
            if (!data.passPopReady)
            {
                dom.passInputLabel.text = Helpers.Lang("clan", "password");
                dom.passPopDesc.text = Helpers.Lang("clan", "msg_join_pass_desc", false);
                data.passPopReady = true;
            }
            // Check for the Entered Password
            WindowManager.Popup(new Popup.Params
            {
                title = Helpers.Lang("clan", "join"),
                contentObject = dom.passPop,
                color = "blue",
                confirmLabel = Helpers.Lang("generic", "join"),
                wrapTexts = new List<string>(new string[] { "Desc" }),
                onConfirm = delegate (GameObject cont) {
                    // Reads the field at the child path "Pass/Input" of the popup content and
                    // trims it. An empty value returns false with a message.
                    string _pass = cont.transform.Find("Pass/Input").GetComponent<InputField>().text.Trim();
                    if (_pass == string.Empty)
                    {
                        Helpers.ShowMessage(Helpers.Lang("clan", "msg_enter_pass", false));
                        return false;
                    }
                    CallJoinApi(_pass);
                    return true;
                }
            });
        }

        /// <summary>
        /// Open clans use the default empty password.
        /// </summary>
        private void CallJoinApi(string pass = "")
        {
            Helpers.InlineLoading();
            APIManager.CallAPI<GeneralResult>("ap_set_clan_join", new Dictionary<string, object>()
            {
                { "cid", data.clan.clan_id },
                { "pass", pass }
            }, delegate (GeneralResult res, APIRetType ret) {
                Helpers.InlineLoading(false);
                if (ret == APIRetType.Success)
                {
                    Helpers.ShowLoading(delegate () {
                        // The viewer's clan id is set before the reload, so other screens and
                        // Join's check see the new membership.
                        DataManager.initData.clan_id = data.clan.clan_id;
                        ReloadPage();
                    });
                }
                else if (ret == APIRetType.Error && res.txt != string.Empty) Helpers.ShowMessage(res.txt);
            });
        }

        /// <summary>
        /// Adds to the local clan_money and renders it. Calls pass 0 to draw the value and the
        /// donated amount after a successful donation.
        /// </summary>
        private void ClanCoins(int add = 0)
        {
            data.clan.clan_money += add;
            dom.clanCoins.text = Helpers.NumberFormat(data.clan.clan_money);
        }

        public void Donate()
        {
            Helpers.ClickSound();
            if (!data.myClan)
            {
                Tooltip("donate");
                return;
            }
            int _coins = data.clan.default_clan_donation;
            // For example, a default donation of 100 with 80 coins in hand calls LowWealth and
            // opens no popup.
            if (DataManager.initData.user.param.money < _coins)
            {
                Helpers.LowWealth("coin");
                return;
            }
            WindowManager.Popup(new Popup.Params
            {
                contentText = Helpers.Lang("clan", "msg_confirm_donate", false).Replace("{money}", _coins.ToString()),
                type = "confirm",
                onConfirm = delegate (GameObject cont) {
                    Helpers.InlineLoading();
                    APIManager.CallAPI<GeneralResult>("ap_set_clan_donation", null, delegate (GeneralResult res, APIRetType ret) {
                        if (ret == APIRetType.Success)
                        {
                            Helpers.ShowMessage(Helpers.Lang("clan", "msg_donate_success", false), "success");
                            // The viewer's own donation total is raised in the local member list.
                            // The Members window receives this same clan object, so it sees the
                            // new total without a new fetch.
                            foreach (UserData mbr in data.clan.clan_members_list)
                            {
                                if (mbr.id == DataManager.initData.user.id)
                                {
                                    mbr.user_donation += _coins;
                                    break;
                                }
                            }
                            ClanCoins(_coins);
                        }
                        else if (ret == APIRetType.Error && res.txt != string.Empty) Helpers.ShowMessage(res.txt);
                        // Unlike the other callbacks, this one hides the inline loader after
                        // handling the result, not before.
                        Helpers.InlineLoading(false);
                    });
                    return true;
                }
            });
        }

        private void ReloadPage()
        {
            // Reopens this window with the current clan id, so GetData takes the window-parameter
            // branch. Callers wrap this in ShowLoading.
            WindowManager.LoadWindow("Clan", new Dictionary<string, object>()
            {
                { "clan_id", data.clan.clan_id }
            });
        }

        public void Chats()
        {
            // Check Enrty
            Helpers.ClickSound();
            if (!data.myClan)
            {
                Tooltip("chat");
                return;
            }
            Helpers.ShowLoading(() => WindowManager.LoadWindow("Chat", new Dictionary<string, object>()
            {
                { "clanId", data.clan.clan_id }
            }));
        }

        public void Members()
        {
            Helpers.ClickSound();
            // Passes the whole loaded clan object rather than an id, so ClanMembers works from
            // this record.
            Helpers.ShowLoading(() => WindowManager.LoadWindow("ClanMembers", new Dictionary<string, object>()
            {
                { "clan", data.clan }
            }));
        }

        private void ToProfile(int userId)
        {
            Helpers.ClickSound();
            Helpers.ShowLoading(() => WindowManager.LoadWindow("Profile", new Dictionary<string, object>()
            {
                { "uid", userId }
            }));
        }

        private void ToClan(int clanId)
        {
            Helpers.ClickSound();
            Helpers.ShowLoading(() => WindowManager.LoadWindow("Clan", new Dictionary<string, object>()
            {
                { "clan_id", clanId }
            }));
        }

        public void Tooltip(string key)
        {
            string _msg = string.Empty;
            // Only "score", "donate" and "chat" have texts. Any other key leaves _msg empty, and
            // no tooltip is shown.
            switch (key)
            {
                case "score": _msg = Helpers.Lang("tooltip", "clan_score", false); break;
                case "donate": _msg = Helpers.Lang("tooltip", "clan_donate", false); break;
                case "chat": _msg = Helpers.Lang("tooltip", "clan_chat", false); break;
            }
            if (_msg != string.Empty) Helpers.Tooltip(_msg, 0);
        }

        public void Edit()
        {
            Helpers.ClickSound();
            Helpers.InlineLoading();
            // Opens ClanSettings with the avatar list and the clan object, behind the inline
            // loader rather than ShowLoading.
            WindowManager.LoadWindow("ClanSettings", new Dictionary<string, object>()
            {
                { "avatars", data.clan.avatars },
                { "clan", data.clan }
            });
        }

        private void ToWar(int warId, bool sound = true)
        {
            // The sound flag lets a caller skip the click. Every call here uses the default true.
            if (sound) Helpers.ClickSound();
            Helpers.ShowLoading(() => WindowManager.LoadWindow("ClanWar", new Dictionary<string, object>()
            {
                { "war_id", warId }
            }));
        }

        public void ToPage(string page)
        {
            Helpers.ClickSound();
            // Opens the named window with no parameters.
            Helpers.ShowLoading(() => WindowManager.LoadWindow(page, null));
        }
    }
}
