/*
 * Shows a user's profile and its actions. GetData takes the user id from the window parameters or
 * falls back to the signed-in user, fetches the profile, and AfterData fills the labels, badges
 * and last-result slots, sets which action buttons are usable and hides the loading screen. The
 * loaded profile in data.prf is the shared state. The action handlers read it to build requests
 * and, after a successful call, change block_status, friendship_stat or frGameRequested and call
 * SetButtons again. Popups reuse dom templates whose localized texts are set once per scene,
 * tracked by ready flags in data.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Profile {

	public class Profile : GameScene {

		[SerializeField]
		private Dom dom = new Dom();
		private Data data = new Data();
		/// <summary>
		/// Grey material copy, created on the first ToggleButton call and shared by every disabled
		/// icon.
		/// </summary>
		private Material greyMaterial;

		#region MonoBehaviour

		private void Start () {
			// The base scene setup runs before any data is requested.
			base.Start ();
			GetData ();
		}

		#endregion

		/// <summary>
		/// Loads the profile and hands off to AfterData. The view is drawn only after data.prf is
		/// set, either synchronously on the local path or inside the API callback.
		/// </summary>
		private void GetData () {

			// check local data
			if (DataManager.initData == null) {
				// for REALLY testing
				DataManager.initData = Pathfinding.Serialization.JsonFx.JsonReader.Deserialize <InitialData> ("");
				data.prf = Pathfinding.Serialization.JsonFx.JsonReader.Deserialize <ProfileData> ("");
				// With init data missing, the view is drawn from the locally deserialized objects
				// and GetData returns before any request is built.
				AfterData ();
				return;
			}

			#region Variables

			Dictionary <string, object>
				winParams = WindowManager.GetWinParams (sceneName);

			#endregion

			string apiPath = "ap_get_profile";
			// A "uid" window parameter must hold an int, because of the cast. Without it, the
			// signed-in user's own profile is requested.
			Dictionary <string, object> apiData = new Dictionary<string, object> () {
				{ "uid", winParams.ContainsKey ("uid") ? (int) winParams ["uid"] : DataManager.initData.user.id }
			};

			APIManager.CallAPI <ProfileData> (apiPath, apiData, delegate (GeneralResult res, APIRetType ret) {

				// Only a success reaches AfterData. Other results are not handled here.
				if (ret == APIRetType.Success) {

					data.prf = res as ProfileData;
					AfterData ();
				}
			});
		}

		private void AfterData () {

			// SetInfo runs before SetButtons. ToggleButton inside SetInfo creates the shared grey
			// material that SetButtons then reuses.
			SetInfo ();
			SetButtons ();

			Helpers.HideLoading ();
		}

		private void SetInfo () {

			Helpers.Avatar (dom.avatar, data.prf.user_info.photo);

			// On the own profile, the avatar doubles as an edit button. The chosen photo is stored
			// in data.prf and redrawn, and the inline loading started by the change flow is
			// hidden.
			if (data.prf.own) {

				dom.avatarEdit.SetActive (true);
				dom.avatar.GetComponent <Button> ().onClick.AddListener (delegate {

					Helpers.ChangeAvatar (delegate (string av) {

						data.prf.user_info.photo = av;
						Helpers.Avatar (dom.avatar, av);
						Helpers.InlineLoading (false);
					});
				});
			}

			dom.username.text = Helpers.Persian (data.prf.user_info.first_name);

			if (data.prf.user_info.is_online) {

				dom.online.texture = dom.onlineTexture;
				dom.online.SetNativeSize ();
			}

			// The province row stays hidden unless the profile has a non-empty province; then its
			// parent container is shown.
			if (data.prf.user_info.province != string.Empty) {

				dom.province.text = Helpers.Persian (data.prf.user_info.province);
				dom.province.transform.parent.gameObject.SetActive (true);
			}

			dom.level.text = Helpers.NumberFormat (data.prf.user_info.param.level);
			dom.crowns.text = Helpers.NumberFormat (data.prf.user_info.param.crowns);

			// Users cannot report themselves, so the report button is removed from their own
			// profile.
			if (data.prf.own)
				Destroy (dom.report);

			dom.totalRankLabel.text = Helpers.Lang ("profile", "total_rank");
			// A rank of zero or below is shown as "---" instead of a number.
			dom.totalRank.text = data.prf.total_rank > 0 ?
								Helpers.NumberFormat (data.prf.total_rank) : "---";

			dom.singleRankLabel.text = Helpers.Lang ("profile", "single_rank");
			dom.singleRank.text = data.prf.single_game_rank > 0 ?
								Helpers.NumberFormat (data.prf.single_game_rank) : "---";

			dom.totalWinsLabel.text = Helpers.Lang ("profile", "total_wins");
			dom.totalWins.text = Helpers.NumberFormat (data.prf.all_wins);

			dom.singleRecordLabel.text = Helpers.Lang ("profile", "single_record");
			dom.singleRecord.text = Helpers.NumberFormat (data.prf.single_game_record);

			dom.correctsLabel.text = Helpers.Lang ("profile", "corrects");
			dom.corrects.text = Helpers.NumberFormat (data.prf.corrects);

			dom.friendsLabel.text = Helpers.Lang ("profile", "friends");
			dom.friends.text = Helpers.NumberFormat (data.prf.friends_count);
			// With no friends, the "Plus" link is removed and the count stretches to its parent's
			// left edge. The parent's left inset is then set to mirror its right one: an
			// offsetMax.x of -20 gives an offsetMin.x of 20, so the text sits centred.
			if (data.prf.friends_count <= 0) {

				Destroy (dom.friends.transform.parent.Find ("Plus").gameObject);
				(dom.friends.transform as RectTransform).offsetMin = new Vector2 (0, 0);

				RectTransform parent = dom.friends.transform.parent as RectTransform;
				parent.offsetMin = new Vector2 (-parent.offsetMax.x, parent.offsetMin.y);
			}

			// A positive clan_id makes the clan block clickable through a Button added at run
			// time, which opens the Clan window for that id. Otherwise the icon and data are
			// removed and the "no clans" note is shown.
			if (data.prf.clan_id > 0) {

				dom.clanLabel.text = Helpers.Lang ("clan", "clan");
				dom.clanName.text = Helpers.Persian (data.prf.clan_name);
				dom.clan.AddComponent <Button> ().onClick.AddListener (delegate {

					Helpers.ShowLoading (delegate {

						WindowManager.LoadWindow ("Clan", new Dictionary <string, object> () {

							{ "clan_id", data.prf.clan_id }
						});
					});
				});

			} else {

				dom.noClanText.text = Helpers.Lang ("profile", "no_clans");
				dom.noClan.SetActive (true);
				Destroy (dom.clanIcon);
				Destroy (dom.clanData);
			}

			Badges ();

			dom.resultLabel.text = Helpers.Lang ("profile", "last_results");
			// Always five slots are cloned from the dom.result template, filled or not. Slots past
			// the end of last_games keep the template's look and get no click handler.
			int numResult = 5;
			for (int i = 0; i < numResult; i++) {

				Transform res = Instantiate (dom.result, dom.result.transform.parent, false).transform;
				// Each clone moves to sibling index 1, so later clones push earlier ones down.
				// After the loop the order below the first child is i=4, 3, 2, 1, 0.
				res.SetSiblingIndex (1);

				if (i < data.prf.last_games.Count) {

					RawImage icon = res.GetChild (0).GetComponent <RawImage> ();
					// A result value v picks resultIcons[v + 1], so the lowest usable value is -1.
					icon.texture = dom.resultIcons [data.prf.last_games [i] + 1];
					icon.SetNativeSize ();

					// The loop variable is copied so each handler keeps its own index. Capturing i
					// directly would give every handler the final value 5.
					int idx = i;
					res.gameObject.AddComponent <Button> ().onClick.AddListener (delegate {
						ToGame ((int) data.prf.last_game_ids [idx]);
					});
				}
			}

			// Once there are five or more results, the "Button/Plus" link next to the slots is
			// greyed out.
			if (data.prf.last_games.Count >= numResult) {

				Transform btn = dom.result.transform.parent.Find ("Button/Plus");
				if (btn)
					ToggleButton (btn.GetComponent <Button> (), false);
			}

			// The template is removed only after all clones are made from it.
			Destroy (dom.result);
		}

		private void ToGame (int gameId) {

			Helpers.ClickSound ();

			Helpers.ShowLoading (delegate {

				WindowManager.LoadWindow ("Result", new Dictionary <string, object> () {

					{"game_id", gameId}
				});
			});
		}

		/// <summary>
		/// Fills the badge counter and the two featured badge slots. Only badges with a type of 0
		/// or above and a value above 0 count.
		/// </summary>
		private void Badges () {

			List <ProfileBadge> badges = data.prf.badges.FindAll (delegate (ProfileBadge bdg) {

				return bdg.badge_type >= 0 && bdg.badge_val > 0;
			});
			ProfileBadge[] lastBadges = new ProfileBadge[2];

			foreach (ProfileBadge badge in badges) {

				// A badge takes slot 0 if its type is higher than slot 0's, or the same with an
				// equal or higher value. Otherwise it is tested the same way against slot 1. For
				// types 1, 3, 2 in order: 1 fills slot 0, 3 replaces it, 2 loses to 3 and fills
				// the empty slot 1.
				if (lastBadges [0] == null || badge.badge_type > lastBadges [0].badge_type ||
					(badge.badge_type == lastBadges [0].badge_type &&
					badge.badge_val >= lastBadges [0].badge_val)) {

					lastBadges [0] = badge;
				} else if (lastBadges [1] == null || badge.badge_type > lastBadges [1].badge_type ||
					(badge.badge_type == lastBadges [1].badge_type &&
					badge.badge_val >= lastBadges [1].badge_val)) {
					
					lastBadges [1] = badge;
				}
			}

			// The wrap size is measured from the first filled label only and reused for the other
			// slot.
			int fnt = 0;

			dom.badgesLabel.text = Helpers.Lang ("profile", "badges");
			dom.badgesText.text = Helpers.NumberFormat (badges.Count);

			int _i = 0;
			// _i indexes lastBadges, so dom.badges may hold at most two entries.
			foreach (BadgeDom badge in dom.badges) {

				RawImage catIcon = badge.bg.transform.GetChild (0).GetComponent <RawImage> ();

				if (lastBadges [_i] != null) {

					ProfileBadge b = lastBadges [_i];

					if (fnt == 0) {
						fnt = Helpers.WrapSize (
							(badge.label.transform as RectTransform).rect.width,
							badge.label.fontSize
						);
					}
					
					badge.label.text = Helpers.PersianWrap (b.cat_title, fnt);
					badge.bg.texture = Helpers.Badge (b.badge_type);
					badge.bg.SetNativeSize ();
					catIcon.texture = Helpers.CatIcon (b.cat_id, true);
					catIcon.SetNativeSize ();

				} else {

					// An empty slot shows "---" and loses its category icon, keeping the
					// background as it is.
					badge.label.text = "---";
					Destroy (catIcon.gameObject);
				}

				_i++;
			}
		}

		/// <summary>
		/// Sets which action buttons are usable from data.prf and data.frGameRequested. It is
		/// called again after each state-changing action, so it must work from any previous button
		/// state.
		/// </summary>
		private void SetButtons () {

			// On the own profile every action is disabled. The send-heart and PM buttons are only
			// touched on this path.
			if (data.prf.own) {

				ToggleButton (dom.challenge, false);
				ToggleButton (dom.sendHeart, false);
				ToggleButton (dom.ban, false);
				ToggleButton (dom.pm, false);
				ToggleButton (dom.friend, false);

				return;
			}

			// Challenging needs no earlier request in this view, a non-zero friendly_game_stat and
			// block status NO.
			ToggleButton (dom.challenge,
				!data.frGameRequested && data.prf.friendly_game_stat != 0 && data.prf.block_status == (int) BlockStatus.NO);
			// With revert true, "Icon" is shown. Block status BY or BOTH switches the ban button
			// to its "Icon Dis" image.
			SwitchButtonIcon (dom.ban, data.prf.block_status != (int) BlockStatus.BY &&
				!(data.prf.block_status == (int) BlockStatus.BOTH));
			ToggleButton (dom.ban,
				data.prf.friendship_stat == (int) FriendshipStatus.NO);
			SwitchButtonIcon (dom.friend,
				data.prf.friendship_stat == (int) FriendshipStatus.NO);
			// && binds tighter than ||. The friend button is usable when the status is ARSD, or
			// when block status is NO and friendship_flag is 1.
			ToggleButton (dom.friend,
				data.prf.friendship_stat == (int) FriendshipStatus.ARSD ||
				data.prf.block_status == (int) BlockStatus.NO && data.prf.friendship_flag == 1);
		}

		#region Profile Options

		public void SendPM () {

			Helpers.ClickSound ();

			// When pm_stat is 0 or block_status is anything but 0, no popup opens. An error
			// explains why, chosen in order from block status, then pm_pref.
			bool isAllowed = data.prf.pm_stat == 0 || data.prf.block_status != 0;

			if (isAllowed) {

				string msg = string.Empty;

				if (data.prf.block_status > (int) BlockStatus.BY)
					msg = Helpers.Lang ("profile", "msg_pm_block_2", false);
				else if (data.prf.block_status == (int) BlockStatus.BY)
					msg = Helpers.Lang ("profile", "msg_pm_block_1", false);
				else if (data.prf.pm_pref == 2)
					msg = Helpers.Lang ("profile", "msg_pm_noone", false);
				else
					msg = Helpers.Lang ("profile", "msg_pm_friends", false);

				Helpers.ShowMessage (msg, "error");

				return;
			}

			// The placeholder texts of the PM template are localized only on the first open.
			if (!data.pmPopReady) {

				dom.pmPopup.transform.Find ("Title/Input/Box").GetComponent <Text> ().text = Helpers.Lang ("generic", "title");
				dom.pmPopup.transform.Find ("Body/Input/Box").GetComponent <Text> ().text = Helpers.Lang ("generic", "msg_contact_body");

				data.pmPopReady = true;
			}

			Popup.Params para = new Popup.Params () {
				title = Helpers.Lang ("profile", "pm"),
				contentObject = dom.pmPopup,
				confirmLabel = Helpers.Lang ("generic", "send"),
				color = "blue",
				onConfirm = delegate (GameObject cont) {

					// Subject and body are read from the InputFields under the "Title" and "Body"
					// children of the popup content.
					string subject = Helpers.CleanText (cont.transform.Find ("Title").GetComponentInChildren<InputField> ().text),
						body = Helpers.CleanText (cont.transform.Find ("Body").GetComponentInChildren <InputField> ().text);

					// If either field is empty after cleaning, the user gets an error and no
					// request is sent.
					if (subject == (string) string.Empty ||
						body == (string) string.Empty) {

						Helpers.ShowMessage (Helpers.Lang ("profile", "msg_enter_pm", false), "error");

						return false;
					}

					Helpers.InlineLoading ();

					string apiPath = "ap_send_message";
					Dictionary <string, object> apiData = new Dictionary <string, object> () {
						{"to_id", data.prf.user_info.id},
						{"subject", subject},
						{"body", body}
					};

					APIManager.CallAPI <GeneralResult> (apiPath, apiData, delegate (GeneralResult res, APIRetType ret) {

						if (ret == APIRetType.Success) {

							// The popup is closed explicitly only on success; onConfirm returns
							// false on every path.
							WindowManager.ClosePopup (cont.scene);
							Helpers.ShowMessage (Helpers.Lang ("profile", "msg_pm_success", false), "success");

						} else if (ret == APIRetType.Error && res.txt != (string) string.Empty) {

							Helpers.ShowMessage (res.txt, "error");
						}

						Helpers.InlineLoading (false);
					});

					return false;
				}
			};
			WindowManager.Popup (para);
		}

		public void Report () {

			Helpers.ClickSound ();

			// The subject label is refreshed on every open, so it always shows
			// data.actReportSubject.
			dom.reportPop.transform.Find ("Subject/Input/Output").GetComponent <Text> ().text =
				Helpers.Lang ("profile", "report_type_" + data.actReportSubject);

			if (!data.reportPopReady) {

				dom.reportPop.transform.Find ("Subject/Input/Label").GetComponent <Text> ().text = Helpers.Lang ("generic", "subject");
				dom.reportPop.transform.Find ("Body/Input/Box").GetComponent <Text> ().text = Helpers.Lang ("generic", "msg_contact_body");
				dom.reportPop.transform.Find ("Body/Desc/BG/Text").GetComponent <Text> ().text = Helpers.Lang ("generic", "msg_contact_body_desc");

				data.reportPopReady = true;
			}

			Popup.Params para = new Popup.Params () {
				title = Helpers.Lang ("profile", "report"),
				contentObject = dom.reportPop,
				color = "blue",
				confirmLabel = Helpers.Lang ("generic", "send"),
				onInit = delegate (GameObject cont) {

					// The subject field opens the ReportSubject picker. Its choice updates
					// data.actReportSubject, which the confirm handler later sends as "type".
					cont.transform.Find ("Subject/Input").GetComponent <Button> ().onClick.AddListener (delegate {

						ReportSubject (delegate (int type) {

							data.actReportSubject = type;

							cont.transform.Find ("Subject/Input/Output").GetComponent <Text> ().text =
								Helpers.Lang ("profile", "report_type_" + type);
						});
					});
				},
				onConfirm = delegate (GameObject cont) {

					Helpers.InlineLoading ();

					string apiPath = "ap_set_abuse";
					Dictionary <string, object> apiData = new Dictionary <string, object> () {
						{"uid", data.prf.user_info.id},
						{"type", data.actReportSubject},
						{"comment", Helpers.CleanText (cont.GetComponentInChildren <InputField> ().text)}
					};

					APIManager.CallAPI <GeneralResult> (apiPath, apiData, delegate (GeneralResult res, APIRetType ret) {

						if (ret == APIRetType.Success) {

							WindowManager.ClosePopup (cont.scene);
							Helpers.ShowMessage (Helpers.Lang ("profile", "msg_report_success", false), "success");
							// After a successful report the button is removed, so the same profile
							// cannot be reported twice in this view.
							Destroy (dom.report);

						} else if (ret == APIRetType.Error && res.txt != (string) string.Empty) {

							Helpers.ShowMessage (res.txt, "error");
						}

						Helpers.InlineLoading (false);
					});

					return false;
				}
			};
			WindowManager.Popup (para);
		}

		/// <summary>
		/// Shows a picker of report subjects 1 to 3 and passes the chosen number to cb.
		/// </summary>
		private void ReportSubject (ReportSubCB cb) {

			if (!data.reportSubPopReady) {

				// On the first call, three toggles named "1" to "3" are cloned from the "Item"
				// template, and the template is then removed.
				GameObject item = dom.reportSubjectPop.transform.Find ("Item").gameObject;
				for (int i = 1; i <= 3; i++) {

					GameObject subj = Instantiate (item, dom.reportSubjectPop.transform, false) as GameObject;
					subj.name = i.ToString ();
					subj.transform.Find ("Label").GetComponent <Text> ().text = Helpers.Lang ("profile", "report_type_" + i);
					subj.GetComponent <Toggle> ().isOn = i == data.actReportSubject;
				}

				Destroy (item);

				data.reportSubPopReady = true;

			} else {

				// On later calls the existing toggles are re-synced by matching their name to the
				// current subject.
				Toggle[] tgs = dom.reportSubjectPop.GetComponentsInChildren <Toggle> ();
				string _i = data.actReportSubject.ToString ();

				foreach (Toggle tg in tgs) {

					tg.isOn = tg.name == _i;
				}
			}

			Popup.Params para = new Popup.Params () {
				title = Helpers.Lang ("generic", "subject"),
				contentObject = dom.reportSubjectPop,
				color = "blue",
				confirmLabel = string.Empty,
				cancelLabel = string.Empty,
				onConfirm = delegate (GameObject cont) {

					Toggle[] tgs = cont.GetComponentsInChildren <Toggle> ();

					// The first toggle that is on gives the subject, parsed from its name. If none
					// is on, cb is not called.
					foreach (Toggle tg in tgs) {

						if (tg.isOn) {

							cb (Convert.ToInt32 (tg.name));
							break;
						}
					}

					return true;
				}
			};
			WindowManager.Popup (para);
		}

		/// <summary>
		/// Shows "Icon" and hides "Icon Dis" when revert is true, and the reverse otherwise.
		/// </summary>
		private void SwitchButtonIcon (Button button, bool revert = false) {

			button.transform.Find ("Icon").gameObject.SetActive (revert);
			button.transform.Find ("Icon Dis").gameObject.SetActive (!revert);
		}

		private void ToggleButton (Button button, bool enable) {

			if (greyMaterial == null)
				greyMaterial = new Material (dom.greyMaterial);
			
			// If the button is already in the requested state, nothing is changed. Styling is
			// applied only on a real switch.
			if (button.interactable == enable)
				return;

			button.interactable = enable;
			// Disabling greys the icon, and the optional "Icon Dis", with the shared material.
			// Enabling clears the material.
			button.transform.Find ("Icon").GetComponent <RawImage> ().material = !enable ? greyMaterial : null;

			Transform icDis = button.transform.Find ("Icon Dis");
			if (icDis)
				icDis.GetComponent <RawImage> ().material = !enable ? greyMaterial : null;

			// Buttons named "Plus" get fixed grey image and outline colours instead of a sprite
			// swap.
			if (button.gameObject.name == "Plus") {

				button.gameObject.GetComponent <Image> ().color = new Color (0.36f, 0.4f, 0.411f, 1);
				button.gameObject.GetComponent <Outline> ().effectColor = new Color (0.231f, 0.258f, 0.266f, 1);

			} else {

				button.gameObject.GetComponent <Image> ().sprite = !enable ? dom.greyButton : dom.greenButton;
			}
		}

		private void EnableButton (Button button) {

			button.interactable = true;
			button.transform.Find ("Icon").GetComponent <RawImage> ().material = null;
		}

		#endregion

		#region Popup Options

		public void DonateLife () {

			Helpers.ClickSound ();

			// An ld_stat of 0 sends the user to the low-wealth flow for life donations, and no
			// confirm popup opens.
			if (data.prf.ld_stat == 0) {

				Helpers.LowWealth ("life_donation");
				return;
			}

			// CheckLives can also stop the donation before the confirm popup.
			if (!Helpers.CheckLives ())
				return;

			Popup.Params para = new Popup.Params () {
				title = Helpers.Lang ("profile", "life_donation"),
				type = "confirm",
				contentText = Helpers.Lang ("profile", "msg_confirm_life", false),
				onConfirm = delegate (GameObject cont) {
					
					Helpers.InlineLoading ();

					string apiPath = "ap_set_life_donation";
					Dictionary <string, object> apiData = new Dictionary <string, object> () {
						{"uid", data.prf.user_info.id}
					};

					APIManager.CallAPI <SimpleResult> (apiPath, apiData, delegate (GeneralResult res, APIRetType ret) {

						if (ret == APIRetType.Success) {

							Helpers.ShowMessage (Helpers.Lang ("profile", "msg_life_sent", false), "success");

						} else if (ret == APIRetType.Error && res.txt != (string) string.Empty) {

							Helpers.ShowMessage (res.txt, "error");
						}

						Helpers.InlineLoading (false);
					});

					return true;
				}
			};
			WindowManager.Popup (para);
		}

		#endregion

		#region Links

		public void ToFriendsPage () {

			Helpers.ClickSound ();

			Helpers.ShowLoading (delegate {

				WindowManager.LoadWindow ("Friends", new Dictionary <string, object> () {

					{"user_id", data.prf.user_info.id},
					{"username", data.prf.user_info.first_name}
				});
			});
		}

		public void ToBadgesPage () {

			Helpers.ClickSound ();

			Helpers.ShowLoading (delegate {

				// The full unfiltered badge list is passed on, not only the badges counted in
				// Badges.
				WindowManager.LoadWindow ("Badges", new Dictionary <string, object> () {

					{"badges", data.prf.badges},
					{"username", data.prf.user_info.first_name}
				});
			});
		}

		#endregion

		#region Service

		public void ToggleBlock () {

			Helpers.ClickSound ();

			// The current block status decides the direction: NO means this click blocks, any
			// other status means it unblocks. The choice is fixed when the popup opens.
			bool block = data.prf.block_status == (int) BlockStatus.NO;
			Popup.Params para = new Popup.Params () {
				type = "confirm",
				contentText = Helpers.Lang ("profile", !block ? "msg_confirm_unblock" : "msg_confirm_block", false),
				onConfirm = delegate (GameObject popCnt) {

					Helpers.InlineLoading ();

					string apiPath = !block ? "ap_set_block_cancel" : "ap_set_block";
					Dictionary <string, object>
						apiData = new Dictionary <string, object> () {

						{"uid", data.prf.user_info.id}
					};

					APIManager.CallAPI <GeneralResult> (apiPath, apiData, delegate (GeneralResult res, APIRetType ret) {

						if (ret == APIRetType.Success) {

							// After a successful call the local status becomes NO or BY, and
							// SetButtons redraws the buttons from it.
							data.prf.block_status = !block ? (int) BlockStatus.NO : (int) BlockStatus.BY;
							SetButtons ();
						}

						Helpers.InlineLoading (false);
					});

					return true;
				}
			};
			WindowManager.Popup (para);
		}

		public void SetFriendlyGame () {

			Helpers.ClickSound ();

			Helpers.SendFriendlyGameRequest (data.prf.user_info.id, delegate {

				// The request flag disables the challenge button through SetButtons for the rest
				// of this view.
				data.frGameRequested = true;
				SetButtons ();
			});
		}

		public void ToggleFriendship () {

			Helpers.ClickSound ();

			// Adding a friend runs at once. Removing one first asks for confirmation.
			bool setFriend = data.prf.friendship_stat == (int) FriendshipStatus.NO;
			if (setFriend) {

				CallFriendshipApi (setFriend);
				return;
			}

			Popup.Params para = new Popup.Params () {
				type = "confirm",
				contentText = Helpers.Lang ("profile", "msg_confirm_unfriend", false),
				onConfirm = delegate (GameObject popCnt) {

					CallFriendshipApi (setFriend);
					return true;
				}
			};
			WindowManager.Popup (para);
		}

		/// <summary>
		/// Sends the add or remove request for the viewed user. On success it sets friendship_stat
		/// to RQT or NO and refreshes the buttons.
		/// </summary>
		private void CallFriendshipApi (bool friend) {

			Helpers.InlineLoading ();

			string apiPath = !friend ? "ap_cancel_friendship" : "ap_set_friendship";
			Dictionary <string, object>
				apiData = new Dictionary <string, object> () {

				{"uid", data.prf.user_info.id}
			};

			APIManager.CallAPI <GeneralResult> (apiPath, apiData, delegate (GeneralResult res, APIRetType ret) {

				if (ret == APIRetType.Success) {

					data.prf.friendship_stat = !friend ? (int) FriendshipStatus.NO : (int) FriendshipStatus.RQT;
					if (friend)
						Helpers.ShowMessage (Helpers.Lang ("profile", "msg_friend_requested", false), "success");
					SetButtons ();

				} else if (friend && res.txt != (string) string.Empty) {

					Helpers.ShowMessage (res.txt, "error");
				}

				Helpers.InlineLoading (false);
			});
		}

		#endregion

		#region Tooltips

		public void GenTooltip (string key) {
			Helpers.GenericTooltip (key);
		}

		public void Tooltip (string key) {

			RectTransform tg = null;
			string tt = string.Empty;

			// Only the "online" key is handled. Any other key leaves tg null and shows nothing.
			switch (key) {

			case "online":

				tg = dom.online.transform.parent as RectTransform;
				tt = Helpers.Lang ("tooltip", "onoff", false);
				break;
			}

			// The tooltip is keyed by the target's instance id.
			if (tg != null)
				Helpers.Tooltip (tg.GetInstanceID ().ToString (), tg, tt);
		}

		#endregion
	}
}
