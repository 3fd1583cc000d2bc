/*
 * Drives the home screen: once init data is available it fills the user header, play and menu
 * buttons and charity panel, then may start the first-run wizard. Data flows from
 * DataManager.initData into the local data.user and the dom texts; later server actions reload
 * init data through Helpers.LoadInitData and re-render only the affected part. UserInfo takes a
 * step code so that timers and callbacks refresh just lives, picture or wealth. Countdowns run as
 * coroutines started by name, which lets UserInfo stop and restart the life timers whenever lives
 * change.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;

namespace Home {
	public class Home : GameScene {

		// Dom
		[SerializeField] private Dom dom = new Dom();

		// Data
		private Data data = new Data();

		// Use this for initialization.
		private void Start() {
			base.Start();
			// Subscribed here and removed in OnDestroy so that a destroyed scene is not called
			// back on wealth changes.
			Helpers.OnWealthChange += this.WealthUpdated;
			this.GetData();
		}

		// Called after destroy.
		private void OnDestroy() {
			base.OnDestroy();
			Helpers.OnWealthChange -= this.WealthUpdated;
		}

		// Wealth value updated.
		private void WealthUpdated() {
			// Step 3 refreshes coins, diamonds and the life display, but not crowns, avatar or
			// level.
			this.UserInfo(3);
		}

		/* Communication */

		// Get page data.
		private void GetData() {
			if (DataManager.initData == null) {
				DataManager.initData = Pathfinding.Serialization.JsonFx.JsonReader.Deserialize<InitialData>(string.Empty);
				this.InitPage();
			} else {
				// A non-null splash marks this visit as coming from the splash page, so the page
				// is built from the current init data without reloading it.
				if (Helpers.splash != null) {
					this.data.fromInit = true;
				}
				if (this.data.fromInit) {
					this.InitPage();
				} else {
					Helpers.LoadInitData(delegate() {
						this.InitPage();
					});
				}
			}
		}

		/* Inits. */

		// Inits the page.
		private void InitPage() {
			this.data.user = DataManager.initData.user;
			this.UserInfo();
			this.PlayButtons();
			this.OtherButtons();
			// While data.init is set, the charity panel, the loading hide and the wizard start
			// also run; clearing it at the end means later calls, such as the one after a name is
			// submitted, only refresh the user header and buttons.
			if (this.data.init) {
				this.Charity();
				if (this.data.fromInit) {
					// From splash page.
					if (!Helpers.HideSplash()) {
						Helpers.HideLoading(delegate() {
							this.InitWizards();
						});
					} else {
						this.InitWizards();
					}
				} else {
					Helpers.HideLoading(delegate() {
						this.InitWizards();
					});
				}
				this.data.init = false;
			}
		}

		// Init wizards.
		private void InitWizards() {
			// Wizards run only while the user's first_name is empty; step 1 is chosen until the
			// "qs_sng_end" wizard has been seen, then step 2.
			if (this.data.user.first_name == string.Empty) {
				this.data.wizardStep = !Helpers.IsWizardSeen("qs_sng_end") ? 1 : 2;
				this.Wizards();
			}
		}

		// Shows wizards.
		private void Wizards() {
			List<WizardItem> steps = new List<WizardItem>();
			if (this.data.wizardStep == 1) {
				steps.Add(new WizardItem {id = "hm_welcome", text = Helpers.Lang("home", "msg_wiz_welcome", false)});
				steps.Add(new WizardItem {id = "hm_single_play", text = Helpers.Lang("home", "msg_wiz_single_play", false), target = dom.singlePlayer.transform.parent.gameObject, setFlag = false, click = true});
			}
			if (this.data.wizardStep == 2) {
				steps.Add(new WizardItem {id = "hm_lives", text = Helpers.Lang("home", "msg_wiz_lives", false), target = dom.lives.transform.parent.gameObject});
				steps.Add(new WizardItem {id = "hm_objective", text = Helpers.Lang("home", "msg_wiz_objective", false), target = Helpers.menuHandler.dom.missCount.transform.parent.parent.gameObject, click = true, setFlag = false});
				steps.Add(new WizardItem {id = "hm_name", text = Helpers.Lang("home", "msg_wiz_name", false), setFlag = false, input = Helpers.Lang("home", "msg_enter_name", true), onSubmit = delegate(string name) {
					Helpers.InlineLoading();
					// On success, init data is reloaded, the page is rebuilt and only then does
					// the wizard advance; on failure the wizard stays on this step and shows an
					// error.
					APIManager.CallAPI<GeneralResult>("ap_set_firstname", new Dictionary<string, object> { {"fn", name} }, delegate(GeneralResult res, APIRetType ret) {
						if (ret == APIRetType.Success) {
							Helpers.LoadInitData(delegate() {
								this.InitPage();
								Helpers.NextWizard();
							});
						} else {
							Helpers.ShowMessage(Helpers.Lang("home", "msg_bad_first_name", false), "error");
						}
						Helpers.InlineLoading(false);
					});
					return false;
				}});
			}
			if (steps.Count > 0) {
				Helpers.ShowWizard(steps);
			}
		}

		// Inits the playing buttons.
		private void PlayButtons() {
			dom.multiplayer.text = Helpers.Lang("home", "multi_player", true);
			// The label switches to the resume text when at least one single-player game is
			// active.
			dom.singlePlayer.text = Helpers.Lang("home", DataManager.initData.active_single_games > 0 ? "resume_single_player" : "single_player", true);
			dom.gamesList.text = Helpers.Lang("home", "games_list", true);
			Transform num = dom.gamesList.transform.parent.Find("Num");
			// The "Num" badge shows the active multiplayer game count and is hidden when the count
			// is zero.
			if (DataManager.initData.active_mult_games > 0) {
				num.GetComponentInChildren<Text>().text = DataManager.initData.active_mult_games.ToString();
				num.gameObject.SetActive(true);
			} else {
				num.gameObject.SetActive(false);
			}
		}

		// Inits the other buttons.
		private void OtherButtons() {
			dom.rank.text = Helpers.Lang("home", "ranking", true);
			dom.clans.text = Helpers.Lang("generic", "clans", true);
			// The my-clan and clan-list labels are set only for users with a clan id above zero.
			if (DataManager.initData.clan_id > 0) {
				dom.myClan.text = Helpers.Lang("home", "my_clan", true);
				dom.clansList.text = Helpers.Lang("home", "clans_list", true);
			}
			bool nw = DataManager.initData.config.is_nowrooz;
			dom.prize.text = Helpers.Lang("home", !nw ? "prizes" : "norooz_prizes", true);
			if (nw) {
				// In the nowrooz variant the normal prize icon is destroyed and the alternate icon
				// is shown instead.
				Destroy(dom.prizeIcon);
				dom.noroozPrizeIcon.SetActive(true);
			}
			// Started by name, like the other countdowns; PrizeCount handles a missing prize_end
			// on its own.
			this.StartCoroutine("PrizeCount");
			dom.shop.text = Helpers.Lang("shop", "shop", true);
			if (DataManager.initData.sale_end > 0) {
				dom.shop.transform.parent.parent.Find("Sale").gameObject.SetActive(true);
				this.StartCoroutine("ShopCount");
			}
		}

		// Shows shop link count down.
		private IEnumerator ShopCount() {
			Text count = dom.shop.transform.parent.parent.Find("Countdown/Text").GetComponent<Text>();
			count.transform.parent.gameObject.SetActive(true);
			// Remaining seconds as sale_end minus the current time; for example, 1000 − 940 gives
			// 60, and the loop runs until that reaches zero or less.
			int rem = (int)(DataManager.initData.sale_end - Helpers.CurTime());
			while (rem > 0) {
				count.text = Helpers.CountdownText(rem, true);
				yield return new WaitForSeconds(1);
				rem = (int)(DataManager.initData.sale_end - Helpers.CurTime());
			}
		}

		// Shows prize page countdown.
		private IEnumerator PrizeCount() {
			if (DataManager.initData.prize_end > 0) {
				int rem = (int)(DataManager.initData.prize_end - Helpers.CurTime());
				// The loop also ends if the countdown text object has been destroyed.
				while (rem > 0 && dom.prizeCount != null) {
					dom.prizeCount.text = Helpers.CountdownText(rem, true);
					yield return new WaitForSeconds(1);
					rem = (int)(DataManager.initData.prize_end - Helpers.CurTime());
				}
			}
			if (dom.prizeCount != null) {
				Destroy(dom.prizeCount.transform.parent.gameObject);
			}
			// Clearing prizeCamp makes ToPage show the no-prize message instead of opening the
			// Prize page.
			data.prizeCamp = false;
		}

		/* User Info. */

		// Shows user credentials.
		private void UserInfo(int step = 0) { // 0 : all, 1 : life, 2 : picture, 3 : wealth
			this.data.user = DataManager.initData.user;
			if (step == 0) {
				dom.crowns.text = Helpers.NumberFormat(data.user.param.crowns);
			}
			if (step == 0 || step == 2) {
				Helpers.Avatar(dom.avatar, data.user.photo, false);
			}
			if (step == 0 || step == 2 || step == 3) {
				dom.coins.text = Helpers.NumberFormat(data.user.param.money);
				dom.diamonds.text = Helpers.NumberFormat(data.user.param.diamonds);
			}
			if (step == 0 || step == 1 || step == 3) {
				// LifeCount is stopped by name each time, so a restart never leaves two life
				// timers running.
				this.StopCoroutine("LifeCount");
				data.infLife = 0;
				long curTime = Helpers.CurTime();
				if (data.user.param.flags.ContainsKey("unlimited_life")) {
					this.StopCoroutine("InfiniteLifeCount");
					// The flag holds the unlimited-life expiry time; it is used only while it lies
					// after the current time.
					data.infLife = System.Convert.ToInt64(data.user.param.flags["unlimited_life"]);
					if (data.infLife > curTime) {
						this.StartCoroutine("InfiniteLifeCount");
					}
				}
				// With no active unlimited life the normal count is shown, and the refill timer
				// runs only while lives are below lives_max; at the maximum the timer text shows
				// zero.
				if (data.infLife <= curTime) {
					dom.lives.text = data.user.param.lives.ToString();
					if (data.user.param.lives < data.user.param.lives_max) {
						this.StartCoroutine("LifeCount");
					} else {
						dom.lifeTime.text = Helpers.CountdownText(0, false);
					}
				}
			}
			if (step == 0) {
				dom.level.text = data.user.param.level.ToString();
				int min = 12;
				int max = 179;
				int bar = max - min;
				// Progress inside the current level: diff is the XP span of the level, cur the XP
				// earned past its start.
				int diff = data.user.param.lxp - data.user.param.pxp;
				int cur = data.user.param.experience - data.user.param.pxp;
				if (cur > 0) {
					// Width is scaled into 12..179 using integer division before the conversion to
					// float; for example, pxp 100, lxp 200, experience 150 gives 50*167/100 = 83,
					// plus 12 = 95.
					float barWidth = ((cur * bar) / diff) + min;
					dom.levelBar.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, barWidth);
				}
			}
		}
		// Life count down.
		private IEnumerator LifeCount() {
			int rem = (int)(data.user.param.life_end - Helpers.CurTime());
			while (rem > 0) {
				dom.lifeTime.text = Helpers.CountdownText(rem, false);
				yield return new WaitForSeconds(1);
				rem = (int)(data.user.param.life_end - Helpers.CurTime());
			}
			dom.lifeTime.text = Helpers.CountdownText(0, false);
			// When the timer ends one life is added to the shared init data and the next refill is
			// scheduled life_refill_gap after now.
			DataManager.initData.user.param.lives += 1;
			DataManager.initData.user.param.life_end = Helpers.CurTime() + DataManager.initData.config.life_refill_gap;
			// UserInfo(1) reads the updated init data and restarts this timer if lives are still
			// below the maximum.
			this.UserInfo(1);
		}
		// Infinite life count down.
		private IEnumerator InfiniteLifeCount() {
			Color yel = new Color(1f, 0.815f, 0f, 1f);
			GameObject infIcon = dom.lifeTime.transform.parent.Find("Icon/Infinite").gameObject;
			infIcon.SetActive(true);
			GameObject space = dom.lifeTime.transform.parent.Find("Space").gameObject;
			space.SetActive(false);
			dom.lifeTime.transform.parent.GetComponent<Outline>().effectColor = yel;
			dom.lifeTime.color = yel;
			dom.lives.gameObject.SetActive(false);
			int rem = (int)(data.infLife - Helpers.CurTime());
			// The loop runs while rem is not negative, so a zero is shown for one tick before the
			// normal look is restored.
			while (rem >= 0) {
				dom.lifeTime.text = Helpers.CountdownText(rem, true);
				yield return new WaitForSeconds(1);
				rem = (int)(data.infLife - Helpers.CurTime());
			}
			infIcon.SetActive(false);
			space.SetActive(true);
			dom.lives.gameObject.SetActive(true);
			dom.lifeTime.transform.parent.GetComponent<Outline>().effectColor = new Color(0f, 0.533f, 0.803f, 1f);
			dom.lifeTime.color = Color.white;
			dom.lifeTime.text = "00:00:00";
			// Setting the flag to 0 makes the following UserInfo(1) treat unlimited life as
			// expired and show the normal life count again.
			data.user.param.flags["unlimited_life"] = 0;
			this.UserInfo(1);
		}

		/* Charity. */

		// Shows charity info.
		private void Charity(int step = 0) {
			dom.charity[0].text = Helpers.Persian(DataManager.initData.charity) + "\n" + Helpers.Lang("home", "charity_desc", true).Replace("{num}", "<color=#ffd100>" + Helpers.NumberFormat(DataManager.initData.user_charity) + "</color>");
			// Step 0 also sets the static labels; after a donation, Charity(1) refreshes only the
			// summary text.
			if (step == 0) {
				dom.charity[1].text = Helpers.Lang("home", "charity_1", true);
				dom.charity[2].text = Helpers.Lang("home", "charity_2", true);
				dom.charity[3].text = Helpers.Lang("home", "msg_help_more", true);
			}
		}
		// Help charity popup.
		public void CharityPop() {
			Helpers.ClickSound();
			// Labels and the layout are prepared only on the first open; the donation and rank
			// numbers are refreshed on every open.
			if (!data.charityPopReady) {
				dom.charityPopDesc.text = Helpers.Lang("home", "msg_charity_pop_desc", false);
				dom.charityDonationLabel.text = Helpers.Lang("home", "your_donation", true);
				dom.charityRankLabel.text = Helpers.Lang("home", "charity_rank", true);
				dom.charityDiamondButton.text = Helpers.Persian( Helpers.Lang("home", "charity_diamond", false).Replace("{num}", DataManager.initData.config.charity_diam.ToString()) );
				if (DataManager.initData.config.tapsell) {
					dom.charityVideoButton.text = Helpers.Lang("home", "charity_video", true);
				} else {
					Destroy(dom.charityVideoButton.transform.parent.gameObject);
					// Without the video button, the diamond button is anchored and pivoted at
					// bottom centre (0.5, 0) so it sits alone in the middle.
					RectTransform butt = dom.charityDiamondButton.transform.parent as RectTransform;
					butt.anchorMin = new Vector2(.5f, 0f);
					butt.anchorMax = butt.anchorMin;
					butt.pivot = butt.anchorMin;
				}
				data.charityPopReady = true;
			}
			dom.charityDonationNum.text = Helpers.NumberFormat(DataManager.initData.user_charity);
			// The rank is written only when the user has donated and has a rank above zero.
			if (DataManager.initData.user_charity > 0 && DataManager.initData.charity_rank > 0) {
				dom.charityRankNum.text = Helpers.NumberFormat(DataManager.initData.charity_rank);
			}
			Popup.Params param = new Popup.Params();
			param.maxHeight = -1;
			param.title = Helpers.Lang("home", "donate", true);
			param.contentObject = dom.charityPop;
			param.wrapTexts = new List<string>(new string[]{"Desc"});
			param.topPad = 103;
			param.confirmLabel = string.Empty;
			param.cancelLabel = string.Empty;
			// Buttons are found by child name in the popup content; the video handler is attached
			// only when tapsell is enabled, matching the setup above.
			param.onInit = delegate(GameObject cont) {
				if (DataManager.initData.config.tapsell) {
					cont.transform.Find("Video Button").GetComponent<Button>().onClick.AddListener(delegate() {
						this.HelpCharity(1, cont);
					});
				}
				cont.transform.Find("Diamond Button").GetComponent<Button>().onClick.AddListener(delegate() {
					this.HelpCharity(2, cont);
				});
			};
			WindowManager.Popup(param);
		}
		// Action to help charity.
		private void HelpCharity(int type, GameObject pop) {
			Helpers.ClickSound();
			if (type == 1) { // Video
				Helpers.ShowTapsell(delegate(int award) {
					// Only a positive award triggers the server call; a skipped video closes the
					// popup and shows an error.
					if (award > 0) {
						Helpers.InlineLoading();
						APIManager.CallAPI<GeneralResult>("ap_vas_action", new Dictionary<string, object> { {"type", 1}, {"code", 4} }, delegate(GeneralResult res, APIRetType ret) {
							this.CharityHelpResult(ret == APIRetType.Success, pop);
						});
					} else {
						WindowManager.ClosePopup(pop.scene);
						Helpers.ShowMessage(Helpers.Lang("home", "msg_skipped_video", false), "error");
					}
				});
			} else { // Diamond
				// Diamonds are checked locally against charity_diam before calling the server; a
				// shortfall goes to the low-wealth flow instead.
				if (DataManager.initData.user.param.diamonds >= DataManager.initData.config.charity_diam) {
					Helpers.InlineLoading();
					APIManager.CallAPI<GeneralResult>("ap_set_instant_charity_help", null, delegate(GeneralResult res, APIRetType ret) {
						this.CharityHelpResult(ret == APIRetType.Success, pop);
					});
				} else {
					Helpers.LowWealth("diamond", null);
				}
			}
		}
		// Shows charity help result.
		private void CharityHelpResult(bool success, GameObject pop) {
			if (success) {
				// Init data is reloaded before the popup is closed, so the refreshed charity text
				// uses the new totals.
				Helpers.LoadInitData(delegate() {
					Helpers.InlineLoading(false);
					WindowManager.ClosePopup(pop.scene);
					Helpers.ShowMessage(Helpers.Lang("home", "msg_charity_help_success", false), "success");
					this.Charity(1);
				});
			} else {
				Helpers.InlineLoading(false);
				Helpers.ShowMessage(Helpers.Lang("generic", "msg_server_error_continue", false), "error");
			}
		}

		/* Actions. */

		// Goes to my profile page.
		public void ToMyProfile(int uid = 0) {
			// A uid of 0 means the current user's own profile.
			if (uid == 0) {
				uid = DataManager.initData.user.id;
			}
			Helpers.ShowLoading (delegate() {
				WindowManager.LoadWindow("Profile", new Dictionary<string, object> { {"uid", uid} });
			});
		}
		// Start a multiplayer game.
		public void StartMultiplayerGame() {
			Helpers.ClickSound();
			if (!Helpers.CheckLives()) {
				return;
			}
			Helpers.GALogEvent("Play", "Real Multi Player", 1);
			Helpers.ShowLoading (delegate() {
				APIManager.CallAPI<CategoryData>("ap_set_multiplayer_join", new Dictionary<string, object>(), delegate(GeneralResult res, APIRetType ret) {
					if (ret == APIRetType.Success) {
						CategoryData data = res as CategoryData;
						// A non-empty category list opens the category picker with the game and
						// round ids; otherwise the game goes straight to its Result page.
						if (data.cats.Count > 0) {
							WindowManager.LoadWindow("Categories", new Dictionary<string, object> {
								{ "cats", data.cats },
								{ "game_id", data.gid },
								{ "round_id", data.round_id }
							});
						} else {
							WindowManager.LoadWindow("Result", new Dictionary<string, object> { { "game_id", data.gid } });
						}
					} else {
						Helpers.HideLoading();
						if (res.txt != string.Empty) {
							Helpers.ShowMessage(res.txt);
						}
					}
				});
			});
		}
		// Start a single play game.
		public void StartSingleplayerGame() {
			Helpers.ClickSound();
			Helpers.StartSingleplayerGame();
		}
		// Goes to a page.
		public void ToPage(string page) {
			Helpers.ClickSound();
			// The Prize page opens only while prizeCamp is set; PrizeCount clears it when the
			// countdown ends.
			if (page == "Prize" && !this.data.prizeCamp) {
				Helpers.ShowMessage(Helpers.Lang("home", "msg_no_prize", false), "error");
			} else {
				Helpers.ShowLoading (delegate() {
					WindowManager.LoadWindow(page, null);
				});
			}
		}
		// Goes to shop.
		public void ToShop(int tab = 0) {
			Helpers.ClickSound();
			Helpers.InlineLoading();
			WindowManager.LoadWindow("Shop", new Dictionary<string, object> { {"tab", tab} });
		}
		// Shows clan menu.
		public void ClansMenu() {
			Helpers.ClickSound();
			int myClan = DataManager.initData.clan_id;
			if (myClan > 0) {
				GameObject menu = dom.clans.transform.parent.Find("Menu").gameObject;
				// The menu visibility and data.clanMenu are toggled together, so each click flips
				// the menu open or closed; users without a clan go to the clan list.
				menu.SetActive(!this.data.clanMenu);
				this.data.clanMenu = !this.data.clanMenu;
			} else {
				this.ToPage("ClanList");
			}
		}
		// Shows tooltips.
		public void Tooltip(string key) {
			RectTransform trg = null;
			string desc = string.Empty;
			// Only "charity" has a local target; any other key falls through to the generic
			// tooltip.
			switch (key) {
				case "charity":
					trg = dom.charity[0].transform.parent as RectTransform;
					desc = Helpers.Lang("tooltip", "charity", false);
				break;
			}
			if (trg != null) {
				Helpers.Tooltip(trg.GetInstanceID().ToString(), trg, desc, 0f);
			} else {
				Helpers.GenericTooltip(key);
			}
		}
		// Goes to my clan.
		public void ToMyClan() {
			Helpers.ClickSound();
			ToPage("Clan");
		}
		// Change avatar picture.
		public void PickAvatar() {
			Helpers.ChangeAvatar(delegate(string av) {
				// Step 2 redraws the avatar along with coins and diamonds.
				this.UserInfo(2);
				Helpers.InlineLoading(false);
			}, false, null, false);
		}
	}
}
