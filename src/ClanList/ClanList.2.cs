/*
 * Lists clans page by page with a search box, fetching each page from the ap_search_clan API and
 * building a fresh table for it. GetList fetches a page. On the first load AfterData fills the
 * labels, builds the pagination widget and draws the table. Later calls rebuild pagination only
 * for a new search, then call LoadList. LoadList and AnimatePage share data.prevPag to decide
 * whether, and which way, the new table slides in over the old one, which is destroyed when the
 * slide ends.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Pathfinding.Serialization.JsonFx;
using Pagination;

namespace ClanList {
	public class ClanList : GameScene {
		[SerializeField] private Dom dom = new Dom();
		private Data data = new Data();

		private void Start () {
			base.Start();
			GetData();
		}

		private void GetData () {
			if (DataManager.initData == null) { // If window is opened directly (For development only).
				DataManager.initData = JsonReader.Deserialize<InitialData>(string.Empty);
				data.list = JsonReader.Deserialize<ClansList>(string.Empty);
				AfterData();
			} else {
				// The init flag makes GetList skip the click sound and inline loader and hand the
				// first result to AfterData.
				GetList(1, true);
			}
		}

		private void AfterData () {
			SetDom();
			Paginate();
			LoadList();
			Helpers.HideLoading();
		}

		private void SetDom () {
			dom.pageTitle.text = Helpers.Lang("clan", "list_title");
			dom.inputCaption.text = Helpers.Lang("clan", "search");
			if (DataManager.initData.clan_id > 0) { // User is in a clan.
				// Removes the create-clan button together with its parent's parent, so the whole
				// container goes away rather than just the label.
				Destroy(dom.createClan.transform.parent.parent.gameObject);
			} else {
				dom.createClan.text = Helpers.Lang("clan", "create_clan");
			}
			dom.noResultsText.text = Helpers.Lang("clan", "msg_no_clans");

			dom.header[0].text = Helpers.Lang("generic", "number");
			dom.header[1].text = Helpers.Lang("clan", "name");
			dom.header[2].text = Helpers.Lang("clan", "score");
			dom.header[3].text = Helpers.Lang("clan", "members_num");
		}

		private void LoadList (int page = 1) {
			// There is no slide on the very first page-1 load (prevPag 0); any later load, or any
			// page above 1, animates. The slide runs backward when moving to a lower page, e.g.
			// from page 3 to 2.
			bool anim = data.prevPag > 0 || page > 1;
			bool backward = data.prevPag > page;
			// Without pagination the table is one row taller; the server sends at most perPage clans,
			// so that row stays empty.
			int listUsers = data.perPage + (data.hasPag ? 0 : 1);
			// Without animation the old table is dropped at once and the content resized;
			// listUsers - perPage is 0 with pagination and 1 without, which picks the ResizeTable
			// slot.
			if (!anim) {
				if (dom.listWrapper.childCount > 0) { // We need this for the animation.
					Destroy(dom.listWrapper.GetChild(0).gameObject);
				}
				ResizeTable(listUsers - data.perPage);
			}
			dom.noResults.SetActive(data.list.clans.Length == 0);
			RectTransform table = Instantiate(dom.tablePref, dom.listWrapper, false).transform as RectTransform;
			if (anim) {
				// Starts the new table one table height plus a 34-unit gap below the view when
				// going forward, or above it when going back; AnimatePage then slides it to zero.
				table.anchoredPosition = new Vector2(0, (!backward ? -1 : 1) * (table.rect.height + 34));
			}

			// Set rows.
			int begin = (page - 1) * data.perPage;
			for (int i = 0; i < listUsers; i++) {
				Transform row = Instantiate(dom.rowPref, table, false).transform;
				if (i < data.list.clans.Length) {
					ClanData rec = data.list.clans[i];
					row.Find("Rank").GetComponent<Text>().text = (begin + i + 1).ToString();
					row.Find("Name").GetComponent<Text>().text = Helpers.Persian(rec.clan_title);
					row.Find("Members").GetComponent<Text>().text = rec.clan_members + "/" + rec.clan_max_users;
					row.Find("Stars").GetComponent<Text>().text = string.Empty;
					row.Find("Stars/Text").GetComponent<Text>().text = Helpers.NumberFormat(rec.clan_score);
					row.Find("Stars/Star").gameObject.SetActive(true);
					// rec is declared inside the loop, so each row's click handler keeps its own
					// clan id.
					row.gameObject.AddComponent<Button>().onClick.AddListener(() => {
						ToClan(rec.clan_id);
					});
				} else {
					// Rows beyond the fetched clans stay as greyed filler so the table keeps its
					// full height.
					row.GetComponent<Image>().color = data.disRowBG;
					row.GetComponent<Outline>().effectColor = data.disRowBrd;
				}
			}

			if (anim) {
				// Child 0 is the table shown before, since the new one was appended last.
				StartCoroutine(AnimatePage(dom.listWrapper.GetChild(0) as RectTransform, table, backward));
			}
			// Remembered so the next LoadList can tell the slide direction.
			data.prevPag = page;
		}

		private IEnumerator AnimatePage (RectTransform oldTable, RectTransform newTable, bool reverse) {
			// A height of 0 means layout has not run yet, so one frame is waited before measuring.
			if (oldTable.rect.height <= 0) {
				yield return new WaitForEndOfFrame();
			}
			float diff = oldTable.rect.height + 34;

			Vector2 midPos = new Vector2(0, 0);
			Vector2 nxtPos = new Vector2(0, !reverse ? diff : -diff);

			Vector2 orgPos = newTable.anchoredPosition;
			float duration = .5f;
			float tmp = 0;
			// tmp grows by elapsed time over 0.5 s, and SmoothStep clamps it, so the last step
			// lands both tables exactly: the old one a full height plus gap away, the new one at
			// zero.
			while (tmp <= 1) {
				tmp += Time.deltaTime / duration;
				float final = Mathf.SmoothStep(0f, 1f, tmp);
				oldTable.anchoredPosition = Vector2.Lerp(midPos, nxtPos, final);
				newTable.anchoredPosition = Vector2.Lerp(orgPos, midPos, final);
				yield return new WaitForEndOfFrame();
			}
			Destroy(oldTable.gameObject);
		}

		private void Paginate () {
			if (dom.prevPag != null) {
				Destroy(dom.prevPag);
			}
			int listUsers = data.list.total_clans;
			// Pagination is needed above perPage clans, since a page request returns at most
			// perPage of them.
			data.hasPag = listUsers > data.perPage;
			if (!data.hasPag) {
				return;
			}
			// The widget reports clicks through clickCB, which fetches the chosen page without
			// rebuilding pagination.
			dom.prevPag = Instantiate(dom.paginationPref, dom.pagination, false);
			Pagination.Pagination p = dom.prevPag.GetComponent<Pagination.Pagination>();
			p.itemsCount = listUsers;
			p.itemsPerPage = data.perPage;
			p.clickCB = delegate (int page) {
				GetList(page);
			};
			dom.prevPag.SetActive(true);
		}

		public void Search () {
			data.keyword = dom.input.text.Trim();
			// Resetting prevPag and passing page 0 makes the result load page 1 without a slide
			// and rebuild pagination for the new total.
			data.prevPag = 0;
			GetList(0);
		}

		private void GetList (int page, bool init = false) {
			if (!init) {
				Helpers.ClickSound();
				Helpers.InlineLoading();
			}

			// Only pagination clicks pass a positive page; the 0 from Search means a new query, so
			// Paginate is rebuilt after success.
			bool fromPag = page > 0;
			if (page <= 0) {
				page = 1;
			}

			APIManager.CallAPI<ClansList>("ap_search_clan", new Dictionary<string, object>() {
				{ "search", data.keyword },
				{ "limit", data.perPage },
				{ "page", page }
			}, delegate (GeneralResult res, APIRetType ret) {
				if (ret == APIRetType.Success) {
					data.list = res as ClansList;
					if (init) {
						AfterData();
					} else {
						if (!fromPag) {
							Paginate();
						}
						LoadList(page);
					}
				} else if (ret == APIRetType.Error && res.txt != string.Empty) {
					Helpers.ShowMessage(res.txt, "error");
				}
				if (!init) {
					Helpers.InlineLoading(false);
				} else if (ret != APIRetType.Success) {
					Helpers.HideLoading();
				}
			});
		}

		private void ResizeTable (int size = 1) { // 0 = 2 pages, 1 = 1 page
			float[] rectReplacements = new float[2] { 151f, -4f };
			RectTransform content = dom.list.transform as RectTransform;
			// Only the bottom offset changes: 151 when paginated, -4 otherwise.
			content.offsetMin = new Vector2(content.offsetMin.x, rectReplacements[size]);
		}

		private void ToClan (int clanId) {
			Helpers.ClickSound();
			// The window load is passed to ShowLoading as a callback instead of being run
			// directly.
			Helpers.ShowLoading(delegate () {
				WindowManager.LoadWindow("Clan", new Dictionary<string, object>() { { "clan_id", clanId } });
			});
		}

		public void CreateClan () {
			Helpers.ClickSound();
			Helpers.InlineLoading();
			// Passes the avatars and creation cost from the last search result on to the
			// ClanSettings window.
			WindowManager.LoadWindow("ClanSettings", new Dictionary<string, object>() { { "avatars", data.list.avatars }, { "creation_cost", data.list.creation_money } });
		}
	}
}
