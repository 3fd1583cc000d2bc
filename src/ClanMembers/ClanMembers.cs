/*
 * Shows a clan's member roster in pages of eight, with extra controls when the viewer is a clan
 * admin or the creator. GetData takes the clan from the window parameters and sets the admin and
 * creator flags. AfterData then fills the labels, sets up pagination and draws the first page.
 * Admin actions (toggling admin, toggling war participation, kicking) call the API and, on
 * success, change clan_members_list in place so the checkboxes, war counter and redrawn pages
 * follow it. data.prevPag carries the shown page between Paginate, LoadList and the page-click
 * handler to decide whether, and which way, a new table slides in.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Pathfinding.Serialization.JsonFx;
using Pagination;

namespace ClanMembers {
	[System.Serializable]
	public class Dom {
		public Text pageTitle = null;
		public Text membersCount = null;

		[Header("List")]
		public GameObject header = null;
		/// <summary>
		/// SetDom fills four of these labels; when the viewer is an admin, the admin set and header
		/// replace the plain ones.
		/// </summary>
		public Text[] headers = null;
		public GameObject adminHeader = null;
		public Text[] adminHeaders = null;
		public Image inWarCountBg = null;
		public Outline inWarCountBr = null;
		public Text inWarCountText = null;
		public Transform list = null;
		public Transform listWrapper = null;
		public GameObject tablePref = null;
		public GameObject rowPref = null;
		public GameObject adminRowPref = null;

		[Header("Pagination")]
		public Transform pagination = null;
		public GameObject paginationPref = null;
		/// <summary>
		/// The pagination widget in use, destroyed and recreated by each Paginate call.
		/// </summary>
		[HideInInspector] public GameObject pag;
	}

	public class Data {
		public ClanData clan;
		public bool amCreator;
		public bool amAdmin;

		public Color disRowBG = new Color(0.294f, 0.309f, 0.321f, 1);
		public Color disRowBrd = new Color(0.133f, 0.145f, 0.149f, 1);
		public Color yellRowBG = new Color(1, 0.819f, 0, 1);
		public Color yellRowBrd = new Color(0.494f, 0, 0, 1);
		public Color yellRowText = new Color(0.215f, 0.098f, 0, 1);
		public Color creatorCheckboxBg = new Color(0.216f, 0.098f, 0, 1);

		public Color greenBg = new Color(0.18f, 0.694f, 0, 1);
		public Color greenBr = new Color(0.114f, 0.431f, 0, 1);
		public Color redBg = new Color(0.91f, 0, 0, 1);
		public Color redBr = new Color(0.486f, 0, 0, 1);
		/// <summary>
		/// Target count of in-war members, computed by InWarsCount and shown in the tooltip.
		/// </summary>
		public int warStep = 0;
		/// <summary>
		/// Rows per page when paginated; without pagination one extra row fits, so up to nine
		/// members show on one table.
		/// </summary>
		public static int perPage = 8;

		/// <summary>
		/// Page shown before the current one; 0 means there is nothing to slide from.
		/// </summary>
		public int prevPag = 0;
		public bool hasPag = false;
	}

	public class ClanMembers : GameScene {
		[SerializeField] private Dom dom = new Dom();
		private Data data = new Data();

		private void Start () {
			base.Start();
			GetData();
		}

		private void GetData () {
			if (DataManager.initData == null) { // If window is opened directly (For development only).
				DataManager.initData = JsonReader.Deserialize<InitialData>(string.Empty);
				data.clan = JsonReader.Deserialize<ClanData>(string.Empty);
			} else {
				data.clan = WindowManager.GetWinParams(sceneName)["clan"] as ClanData;
			}
			// The creator check runs only inside the admin branch, so amCreator implies amAdmin.
			if (data.clan.user_type == 2) { // Clan admin.
				data.amAdmin = true;
				if (data.clan.clan_creator.id == DataManager.initData.user.id) { // Clan creator.
					data.amCreator = true;
				}
			}
			AfterData();
		}

		private void AfterData () {
			SetDom();
			// Paginate returns the page to open, so it must run before LoadList.
			LoadList(Paginate());
			Helpers.HideLoading();
		}

		private void SetDom (int step = 1) {
			// Step 1 is the first build; the kick handler calls step 2 to refresh only the member
			// count and the war counter.
			if (step == 1) {
				dom.pageTitle.text = Helpers.Persian(Helpers.Lang("clan", "members_title", false).Replace("{name}", data.clan.clan_title));
			}
			dom.membersCount.text = data.clan.clan_members_list.Length.ToString();

			if (step == 1) {
				// Headers are indexed 0 to 3, so both arrays need at least four labels.
				Text[] headers = !data.amAdmin ? dom.headers : dom.adminHeaders;
				if (data.amAdmin) {
					Destroy(dom.header);
					dom.adminHeader.SetActive(true);
				}
				headers[0].text = Helpers.Lang("generic", "name");
				headers[1].text = Helpers.Lang("clan", "donation");
				headers[2].text = Helpers.Lang("generic", "admin");
				headers[3].text = Helpers.Lang("clan", "in_game");
			}

			if (data.amAdmin) {
				InWarsCount();
			}
		}

		private void InWarsCount () {
			// Get the amount of members who are in war.
			int inWar = System.Array.FindAll(data.clan.clan_members_list, element => element.war_in == 1).Length;
			// Take the first listed war step that covers the members in war (0 if none does), capped to the clan's capacity.
			data.warStep = 0;
			for (int n = 0; n < data.clan.clan_wars_members.Length; n++) {
				// Example: steps {5, 10, 15} with 7 members in war pick 10, and a clan of 8 max
				// users caps that to 8, so 7 of 8 turns the badge red. The badge is green only
				// when the count equals the step exactly.
				if (data.clan.clan_wars_members[n] >= inWar) {
					data.warStep = data.clan.clan_wars_members[n];
					break;
				}
			}
			data.warStep = Mathf.Min(data.clan.clan_max_users, data.warStep);
			dom.inWarCountBg.color = inWar == data.warStep ? data.greenBg : data.redBg;
			dom.inWarCountBr.effectColor = inWar == data.warStep ? data.greenBr : data.redBr;
			dom.inWarCountText.text = inWar + "/" + data.warStep;
		}

		private int Paginate () {
			int listUsers = data.clan.clan_members_list.Length;
			// With perPage 8 a single table holds nine rows, so pagination starts at ten members;
			// kicking the tenth removes it again.
			data.hasPag = listUsers > Data.perPage + 1;
			// Keeps the page the user was on (the last one, if it is gone) when the list is rebuilt
			// after a kick, then clears prevPag so the rebuild is not animated.
			int page = data.prevPag != 0 ? Mathf.Min(data.prevPag, Mathf.CeilToInt((float)listUsers / Data.perPage)) : 1;
			data.prevPag = 0;
			if (dom.pag != null) {
				Destroy(dom.pag);
			}
			if (!data.hasPag) {
				return 1;
			}
			dom.pag = Instantiate(dom.paginationPref, dom.pagination, false);
			Pagination.Pagination p = dom.pag.GetComponent<Pagination.Pagination>();
			p.curPage = page;
			p.itemsCount = listUsers;
			p.itemsPerPage = Data.perPage;
			// LoadList runs before prevPag is updated, because it reads the old page to choose the
			// slide direction.
			p.clickCB = delegate (int _page) {
				LoadList(_page);
				data.prevPag = _page;
			};
			dom.pag.SetActive(true);
			return page;
		}

		private void LoadList (int page = 1) {
			bool anim = data.prevPag > 0 || page > 1;
			bool backward = data.prevPag > page;
			int listUsers = Data.perPage + (data.hasPag ? 0 : 1);
			// With pagination listUsers equals perPage, e.g. page 2 starts at member 8; without
			// pagination only page 1 exists and begin is 0. The whole member array is local and is
			// sliced here.
			int begin = (page - 1) * listUsers;
			if (!anim) {
				if (dom.listWrapper.childCount > 0) { // We need this for the animation (Only page 1 at first attempt where we dont remove rows).
					Destroy(dom.listWrapper.GetChild(0).gameObject);
				}
				ResizeTable(listUsers - Data.perPage);
			}
			RectTransform table = Instantiate(dom.tablePref, dom.listWrapper, false).transform as RectTransform;
			if (anim) {
				table.anchoredPosition = new Vector2(0, (!backward ? -1 : 1) * (table.rect.height + 34));
			}
			for (int i = 0; i < listUsers; i++) {
				int index = begin + i;
				// Admins get the admin row prefab, which carries the checkboxes and kick button
				// looked up below.
				Transform row = Instantiate(!data.amAdmin ? dom.rowPref : dom.adminRowPref, table, false).transform;
				if (index < data.clan.clan_members_list.Length) {
					UserData rec = data.clan.clan_members_list[index];
					bool isCreator = rec.id == data.clan.clan_creator.id;
					bool isAdmin = rec.clan_role == 2;
					bool isCurrentUser = DataManager.initData.user.id == rec.id;

					// Name.
					Text member = row.Find("Name").GetComponent<Text>();
					member.text = Helpers.Persian(rec.first_name);

					// Donation.
					Text donate = row.Find("Donate").GetComponent<Text>();
					donate.text = Helpers.NumberFormat(rec.user_donation);

					// Set as creator.
					if (isCreator) {
						row.GetComponent<Image>().color = data.yellRowBG;
						row.GetComponent<Outline>().effectColor = data.yellRowBrd;
						member.color = data.yellRowText;
						donate.color = data.yellRowText;
					}

					// Only the creator can change admin rights. Other viewers see a static tick on
					// admin rows, tinted on the creator's own row.
					if (data.amCreator) {
						if (isCurrentUser) { // The creator can not remove their own admin status.
							SetAsAdmin(row,true);
						} else { // Admin can toggle other admins.
							GameObject adminChk = row.Find("Admin/Checkbox").gameObject;
							adminChk.GetComponent<Button>().onClick.AddListener(() => {
								ToggleAdmin(adminChk, rec.id, isCreator);
							});
							ToggleCheckbox(adminChk, isAdmin, isCreator);
						}
					} else if (isAdmin) {
						SetAsAdmin(row, isCreator);
					}

					// Admins toggle war participation through a checkbox; other viewers see a
					// static tick for members in war.
					if (data.amAdmin) {
						// Toggle in war.
						GameObject warChk = row.Find("Game/Checkbox").gameObject;
						warChk.GetComponent<Button>().onClick.AddListener(() => {
							ToggleWarIn(warChk, rec.id, isCreator);
						});
						ToggleCheckbox(warChk, rec.war_in == 1, isCreator);
					} else {
						if (rec.war_in == 1) {
							SetInWar(row, isCreator);
						}
					}

					// Kick is offered to admins for non-admin members and to the creator for
					// anyone, but never on the viewer's own row.
					if (data.amAdmin && (data.amCreator || !isAdmin) && !isCurrentUser) {
						GameObject kick = row.Find("Kick/Button").gameObject;
						kick.SetActive(true);
						kick.GetComponent<Button>().onClick.AddListener(() => {
							Kick(rec.id);
						});
					}

					// Each row also opens the member's profile.
					row.gameObject.AddComponent<Button>().onClick.AddListener(() => {
						ToProfile(rec.id);
					});
				} else { // Disabled rows.
					row.GetComponent<Image>().color = data.disRowBG;
					row.GetComponent<Outline>().effectColor = data.disRowBrd;
				}
			}
			if (anim) {
				StartCoroutine(AnimatePage(dom.listWrapper.GetChild(0) as RectTransform, table, backward));
			}
		}

		private void SetAsAdmin (Transform row, bool isCreator = false) {
			// Check is the static tick; its outline takes the creator colour on the creator's row.
			GameObject chk = row.Find("Admin/Check").gameObject;
			chk.SetActive(true);
			if (isCreator) {
				chk.GetComponent<Outline>().effectColor = data.creatorCheckboxBg;
			}
		}

		private void SetInWar (Transform row, bool isCreator = false) {
			GameObject chk = row.Find("Game/Check").gameObject;
			chk.SetActive(true);
			if (isCreator) {
				chk.GetComponent<Outline>().effectColor = data.creatorCheckboxBg;
			}
		}

		private void ToggleAdmin (GameObject checkbox, int userId, bool isCreator) {
			Helpers.InlineLoading();
			APIManager.CallAPI<GeneralResult>("ap_clan_admin_toggle", new Dictionary<string, object>() {
				{ "uid", userId }
			}, delegate (GeneralResult res, APIRetType ret) {
				if (ret == APIRetType.Success) {
					// The index is counted alongside the foreach so the change is written through
					// the array element, which later page redraws read.
					int i = 0;
					foreach (UserData rec in data.clan.clan_members_list) {
						if (rec.id == userId) {
							bool on = data.clan.clan_members_list[i].clan_role == 2;
							ToggleCheckbox(checkbox, !on, isCreator);
							// clan_role switches between 2 and 1, matching the isAdmin test in
							// LoadList.
							data.clan.clan_members_list[i].clan_role = !on ? 2 : 1;
							break;
						}
						i++;
					}
				} else if (ret == APIRetType.Error && res.txt != string.Empty) {
					Helpers.ShowMessage(res.txt, "error");
				}
				Helpers.InlineLoading(false);
			});
		}

		private void ToggleWarIn (GameObject checkbox, int userId, bool isCreator) {
			Helpers.InlineLoading();
			APIManager.CallAPI<GeneralResult>("ap_clan_warin_toggle", new Dictionary<string, object>() {
				{ "uid", userId }
			}, delegate (GeneralResult res, APIRetType ret) {
				if (ret == APIRetType.Success) {
					int i = 0;
					foreach (UserData rec in data.clan.clan_members_list) {
						if (rec.id == userId) {
							bool on = data.clan.clan_members_list[i].war_in == 1;
							ToggleCheckbox(checkbox, !on, isCreator);
							data.clan.clan_members_list[i].war_in = !on ? 1 : 0;
							break;
						}
						i++;
					}
					// The counter is recomputed because the number of members in war just changed.
					InWarsCount();
				} else if (ret == APIRetType.Error && res.txt != string.Empty) {
					Helpers.ShowMessage(res.txt, "error");
				}
				Helpers.InlineLoading(false);
			});
		}

		private void ToggleCheckbox (GameObject checkbox, bool on, bool isCreator) { // Creator can change their row's checkboxes, in that case highlight mark is different.
			if (!checkbox.activeSelf) { // If set as admin or in-war, its checkbox is set active.
				checkbox.SetActive(true);
			}
			// The background is white normally and the creator colour on the creator's row; child
			// 0 is the tick mark, shown when on.
			checkbox.GetComponent<Image>().color = !isCreator ? Color.white : data.creatorCheckboxBg;
			checkbox.transform.GetChild(0).gameObject.SetActive(on);
		}

		private IEnumerator AnimatePage (RectTransform oldTable, RectTransform newTable, bool reverse) { // newTable.rect is zero, so use the height from oldTable.
			float diff = oldTable.rect.height + 34;

			Vector2 midPos = new Vector2(0, 0);
			// Both tables move together over half a second. The old one slides a table height plus
			// a 34-unit gap up when going forward and down when going back, while the new one
			// moves from its start offset to zero. The old table is then destroyed.
			Vector2 nxtPos = new Vector2(0, !reverse ? diff : -diff);

			Vector2 orgPos = newTable.anchoredPosition;
			float duration = .5f;
			float tmp = 0;
			while (tmp <= 1) {
				tmp += Time.deltaTime / duration;
				float final = Mathf.SmoothStep(0f, 1f, tmp);
				oldTable.anchoredPosition = Vector2.Lerp(midPos, nxtPos, final);
				newTable.anchoredPosition = Vector2.Lerp(orgPos, midPos, final);
				yield return new WaitForEndOfFrame();
			}
			Destroy(oldTable.gameObject);
		}

		private void ResizeTable (int size = 1) { // 0 = 2 pages, 1 = 1 page
			float[] rectReplacements = new float[2] { 151f, -4f };
			RectTransform content = dom.list.transform as RectTransform;
			content.offsetMin = new Vector2(content.offsetMin.x, rectReplacements[size]);
		}

		private void ToProfile (int userId) {
			Helpers.ClickSound();
			Helpers.ShowLoading(delegate () {
				WindowManager.LoadWindow("Profile", new Dictionary<string, object>() { { "uid", userId } });
			});
		}

		private void Kick (int userId) {
			Popup.Params p = new Popup.Params();
			p.type = "confirm";
			p.contentText = Helpers.Lang("clan", "msg_confirm_kick", false);
			p.onConfirm = delegate (GameObject pop) {
				Helpers.InlineLoading();
				APIManager.CallAPI<GeneralResult>("ap_set_clan_kick", new Dictionary<string, object>() {
					{ "uid", userId }
				}, delegate (GeneralResult res, APIRetType ret) {
					if (ret == APIRetType.Success) {
						// Get all members except the removed one.
						List<UserData> members = new List<UserData>();
						foreach (UserData rec in data.clan.clan_members_list) {
							if (rec.id != userId) {
								members.Add(rec);
							}
						}
						// The local list is rebuilt without the kicked member and the member count
						// is lowered. The count, war counter and pagination are then redone before
						// redrawing.
						data.clan.clan_members_list = members.ToArray();
						data.clan.clan_members--;
						SetDom(2);
						LoadList(Paginate());
					} else if (ret == APIRetType.Error && res.txt != string.Empty) {
						Helpers.ShowMessage(res.txt, "error");
					}
					Helpers.InlineLoading(false);
				});
				// onConfirm returns true straight away; the API result arrives later in its own
				// callback.
				return true;
			};
			WindowManager.Popup(p);
		}

		public void Tooltip (string key) {
			string title = string.Empty;
			switch (key) {
				case "in_war":
					// Compares the clan's size with the first war step to pick the low-member
					// wording; both texts put warStep into {num}.
					if (data.clan.clan_members < data.clan.clan_wars_members[0]) {
						title = Helpers.Lang("tooltip", "clan_in_war_count_low", false).Replace("{num}", data.warStep.ToString());
					} else {
						title = Helpers.Lang("tooltip", "clan_in_war_count", false).Replace("{num}", data.warStep.ToString());
					}
					break;
			}
			// Unknown keys leave title empty, so no tooltip shows.
			if (title != string.Empty) {
				Helpers.Tooltip(title, 0);
			}
		}
	}
}
