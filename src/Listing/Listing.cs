/*
 * Shows ranked user tables, one per list type, with pagination and popups for choosing the type
 * and the province. On Start, GetData fills the per-type headers and gets every list in one
 * request; with no initial data it deserializes them locally instead. AfterData then caches the
 * current province's rows and calls ChangeType. ChangeType updates the top labels, fetches a
 * province's rows the first time it is needed, and then runs Paginate and LoadList. All methods
 * share the `data` state (curType, curProvince, provList, prevPag, hasPag) and the pagination
 * object in `dom.prevPag`. Paginate must run before a first-page LoadList, because LoadList reads
 * the hasPag and prevPag values it sets.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System.Linq;
using System;

using Pathfinding.Serialization.JsonFx;

using Popup;
using Pagination;

namespace Listing
{
	public class Listing : GameScene
	{

		[SerializeField]
		private Dom dom = new Dom();
		private Data data = new Data();

		/// <summary>
		/// Names of popups whose checkboxes are already built. Each popup fills its content once
		/// and afterwards only resyncs the toggle states.
		/// </summary>
		private List<string> readyPopups = new List<string>() {};

		void Start()
		{
			base.Start ();
			GetData ();
		}

		private void GetData()
		{

			// Headers are keyed by list type. Type 1 has two columns and the others one. Type 3
			// has no entry, so LoadList falls back to the type 1 headers for it.
			data.headers.Add(1, new string[] {Helpers.Lang("generic", "level", true), Helpers.Lang("generic", "experience", true)});
			data.headers.Add(2, new string[] {Helpers.Lang("generic", "crown", true)});
			data.headers.Add(4, new string[] {Helpers.Lang("generic", "prize_score", true)});
			data.headers.Add(5, new string[] {Helpers.Lang("generic", "record", true)});
			data.headers.Add(6, new string[] {Helpers.Lang("listing", "questions", true)});
			data.headers.Add(7, new string[] {Helpers.Lang("listing", "charity", true)});

			// Without loaded initial data, both the initial data and the lists are deserialized in
			// place rather than requested. AfterData then runs synchronously.
			if(DataManager.initData == null)
			{
				DataManager.initData = JsonReader.Deserialize<InitialData>("");
				data.list = JsonReader.Deserialize<ListingData>("").result;
				data.curProvince = (DataManager.initData.user.province != string.Empty)?DataManager.initData.user.province:"تهران";

				AfterData();
			}
			else
			{
				Dictionary<string, object> prms = WindowManager.GetWinParams(sceneName);
				// The limit is perPage*maxPages, so this single request returns the rows for every
				// page of every list.
				APIManager.CallAPI<ListingData>("ap_get_users_lists", new Dictionary<string, object>()
				{
					{"limit", Data.perPage*Data.maxPages}
				}, delegate(GeneralResult res, APIRetType ret)
				{
					if(ret == APIRetType.Success)
					{
						data.list = ((ListingData) res).result;
						AfterData();
					}
					else
					{
						Helpers.HideLoading();
						if(res.txt != string.Empty) Helpers.ShowMessage(res.txt);
					}
				});
				// initialSection and curProvince are only assigned after CallAPI returns.
				// AfterData reads both, so they must be set before the success callback runs.
				if(prms.ContainsKey("tab"))
				{
					data.initialSection = Convert.ToInt32(prms["tab"]);
				}

				data.curProvince = (DataManager.initData.user.province != string.Empty)?DataManager.initData.user.province:"تهران";
			}
		}
		private void AfterData()
		{
			// Seeds the province cache from list "3" for the user's province, so the first switch
			// to type 3 needs no request. Dictionary.Add would throw if AfterData ran twice.
			data.provList.Add(data.curProvince, data.list["3"]);
			ChangeType(data.initialSection);

			Helpers.HideLoading();
		}
		private void ChangeType(int type)
		{
			// While curType is still 0, step is 1, and SetTopUI also fills the title and the
			// last-update line. Later calls use step 2, which only refreshes the type and province
			// labels.
			int step = (data.curType == 0)?1:2;
			data.curType = type;

			SetTopUI(step);

			// Type 3 for a province not yet in provList fetches its rows first. Pagination and the
			// table are built only on success. Inline loading is switched off whatever the result,
			// and a message appears only for Error with non-empty text.
			if(data.curType == 3 && !data.provList.ContainsKey(data.curProvince))
			{
				Helpers.InlineLoading(true);
				// The shown pagination pages the previous list; until the province arrives it has none.
				if(dom.prevPag != null)
				{
					Destroy(dom.prevPag);
				}

				APIManager.CallAPI<ProvinceListing>("ap_get_users_lists_by_province", new Dictionary<string, object>()
				{
					{"limit", Data.perPage*Data.maxPages},
					{"province", data.curProvince}
				}, delegate(GeneralResult res, APIRetType ret)
				{
					if(ret == APIRetType.Success)
					{
						data.provList.Add(data.curProvince, ((ProvinceListing) res).result);
						Paginate();
						LoadList();
					}
					else if(ret == APIRetType.Error && res.txt != string.Empty)
					{
						Helpers.ShowMessage(res.txt, "error");
					}
					Helpers.InlineLoading(false);
				});
			}
			else
			{
				Paginate();
				LoadList();
			}
		}
		/// <summary>
		/// On page 1 with no prior page click, rebuilds the header and the table. On any other
		/// page, builds a new table beside the current one and slides it into place.
		/// </summary>
		private void LoadList(int page = 1)
		{
			var recs = (data.curType != 3)?data.list[data.curType.ToString()]:data.provList[data.curProvince];
			// Paginate resets prevPag to 0, so a call with the default page after a type or
			// province change is always a full rebuild.
			bool pagging = data.prevPag > 0 || page > 1;
			bool isUp = data.prevPag > page;
			// Without pagination the table shows one extra row. For example, with perPage 10, 11
			// records fit on one 11-row page. Twelve records are paginated 10 per page, and page 3
			// starts at offset 20.
			int pageCount = Data.perPage + (data.hasPag?0:1);
			int offset = (page - 1) * pageCount;

			Color outlineColor = new Color(0.294f, 0.309f, 0.321f, 1.0f);
			Color backgroundColor = new Color(0.133f, 0.145f, 0.149f, 1.0f);
			// Types with no header entry, such as 3, reuse the two type 1 headers, which matches
			// the level/experience default branch in the row switch below.
			var hdrs = (!data.headers.ContainsKey(data.curType))?data.headers[1]:data.headers[data.curType];
			bool isSmall = hdrs.Length == 1;
			string rial = Helpers.Lang("generic", "rials", true);

			if(!pagging)
			{
				// The old table is the first child of listWrapper, and the old header row is the
				// second child of list.
				if(dom.listWrapper.childCount > 0)
				{
					Destroy(dom.listWrapper.GetChild(0).gameObject);
				}
				if(dom.list.childCount > 1)
				{
					Destroy(dom.list.GetChild(1).gameObject);
				}
				GameObject hWrapper = Instantiate(((hdrs.Length==1)?dom.header3Pref:dom.header4Pref), dom.list, false);
				hWrapper.transform.Find("Rank").GetComponent<Text>().text = Helpers.Lang("listing", "rank", true);
				hWrapper.transform.Find("Name").GetComponent<Text>().text = Helpers.Lang("generic", "name", true);
				for(int h=0; h<hdrs.Length; h++)
				{
					hWrapper.transform.Find("TD "+(h+3)).GetComponent<Text>().text = hdrs[h];
				}
				// pageCount - perPage is 0 when paginated and 1 otherwise, which picks the
				// matching bottom offset in ResizeTable.
				ResizeTable(pageCount - Data.perPage);
			}


			GameObject wrapper = Instantiate(dom.tablePref, dom.listWrapper, false);
			RectTransform layout = wrapper.transform as RectTransform;
			if(pagging)
			{
				// Places the new table one table height plus a 34-unit gap above the current one
				// when going back, or below it when going forward.
				layout.anchoredPosition = new Vector2(0, ((isUp)?1:-1) * (layout.rect.height + 34));
			}

			for(int i=0; i<pageCount; i++)
			{
				int recPos = offset+i;
				GameObject rWrapper = Instantiate(((!isSmall)?dom.row4Pref:dom.row3Pref), wrapper.transform, false);
				// Positions past the end of recs still get a row, recoloured as an empty
				// placeholder, so every page keeps pageCount rows.
				if(recPos < recs.Length)
				{
					ListingRecord rec = recs[recPos];

					rWrapper.transform.Find("Rank").GetComponent<Text>().text = (recPos+1).ToString();
					rWrapper.transform.Find("Name").GetComponent<Text>().text = Helpers.Persian(rec.fn);

					// Type 1, type 3 and any unlisted type fall to the default branch, which fills
					// both the level and experience cells.
					switch(data.curType)
					{
						case 2:
							rWrapper.transform.Find("TD 3").GetComponent<Text>().text = rec.crns.ToString();
							break;
						case 4:
							rWrapper.transform.Find("TD 3").GetComponent<Text>().text = Helpers.NumberFormat(rec.scr);
							break;
						case 5:
							rWrapper.transform.Find("TD 3").GetComponent<Text>().text = rec.rec.ToString();
							break;
						case 6:
							rWrapper.transform.Find("TD 3").GetComponent<Text>().text = rec.cnt.ToString();
							break;
						case 7:
							rWrapper.transform.Find("TD 3").GetComponent<Text>().text = rial+" "+Helpers.NumberFormat(rec.cnt);
							break;
						default:
							rWrapper.transform.Find("TD 3").GetComponent<Text>().text = rec.lvl.ToString();
							rWrapper.transform.Find("TD 4").GetComponent<Text>().text = Helpers.NumberFormat(rec.exp);
							break;
					}

					// rec is declared inside the loop body, so each button's listener captures its
					// own record's id.
					rWrapper.AddComponent<Button>().onClick.AddListener(delegate()
					{
						ToUserProfile(rec.id);
					});
				}
				else
				{
					rWrapper.GetComponent<Image>().color = outlineColor;
					rWrapper.GetComponent<Outline>().effectColor = backgroundColor;
				}
			}

			if(recs.Length == 0)
			{
				GameObject nWrapper = Instantiate(dom.noResultPref, layout, false);
				nWrapper.GetComponentInChildren<Text>().text = Helpers.Lang("listing", "no_results", true);
			}

			if(pagging)
			{
				// The new table was appended last, so child 0 is still the outgoing table that
				// AnimatePage will destroy.
				StartCoroutine(AnimatePage(dom.listWrapper.GetChild(0) as RectTransform, layout, isUp));
			}
		}

		/// <summary>
		/// If layout has not yet given the old table a height, waits one frame first. Over 0.5
		/// seconds it then eases the old table out by its height plus 34 and the new one from its
		/// start position to the origin. The old table is destroyed at the end.
		/// </summary>
		private IEnumerator AnimatePage(RectTransform oldTable, RectTransform newTable, bool reverse)
		{
			if(oldTable.rect.height <= 0)
			{
				yield return new WaitForEndOfFrame();
			}
			float extra = oldTable.rect.height + 34;
			Vector2 midPos = new Vector2(0, 0);
			Vector2 nxtPos = new Vector2(0, (!reverse)?extra:-extra);
			Vector2 orgPos = newTable.anchoredPosition;
			float duration = 0.5f;
			float tmp = 0f;

			// tmp overshoots 1 on the last step, but SmoothStep clamps it, so both tables end
			// exactly at their target positions.
			while(tmp <= 1f)
			{
				tmp += Time.deltaTime / duration;
				float final = Mathf.SmoothStep(0f, 1f, tmp);
						
				oldTable.anchoredPosition = Vector2.Lerp(midPos, nxtPos, final);
				newTable.anchoredPosition = Vector2.Lerp(orgPos, midPos, final);
				yield return new WaitForEndOfFrame();
			}
			Destroy(oldTable.gameObject);
		}
		/// <summary>
		/// size must be 0 or 1, since it indexes a two-entry array of bottom offsets for the list.
		/// </summary>
		private void ResizeTable(int size = 1)
		{
			int[] offset = new int[] {151, -4};

			RectTransform layout = dom.list.transform as RectTransform;
			layout.offsetMin = new Vector2(layout.offsetMin.x, offset[size]);
		}
		private void SetTopUI(int step)
		{
			if(step == 1)
			{
				dom.pageTitle.text = Helpers.Lang("home", "ranking", true);
				// cache_long is in seconds and is turned into text to replace {delay} in the
				// last-update message.
				dom.topDesc.text = Helpers.Persian(Helpers.Lang("listing", "msg_last_update", false).Replace("{delay}", Helpers.Date2Text(Helpers.Secs2Obj(DataManager.initData.config.cache_long), false, false)));
			}
			if(step <= 2)
			{
				dom.typeList.text = Helpers.Lang("listing", "type_"+data.curType.ToString(), true);
				dom.provincesList.text = Helpers.PersianWrap(data.curProvince, 10);
				// The province selector is visible only for type 3.
				dom.provincesList.transform.parent.gameObject.SetActive(data.curType == 3);
			}
		}

		/// <summary>
		/// Replaces the pagination control for the current list. It is created only when there are
		/// more than perPage+1 rows. prevPag is reset to 0 either way, so the next LoadList
		/// rebuilds the whole table.
		/// </summary>
		private void Paginate()
		{
			if(dom.prevPag != null)
			{
				Destroy(dom.prevPag);
			}
			
			// The page count comes from the rows shown: data.list, or provList for type 3.
			int realLen = ((data.curType != 3)?data.list[data.curType.ToString()]:data.provList[data.curProvince]).Length;
			data.hasPag = realLen > (Data.perPage+1);
			data.prevPag = 0;
			if(!data.hasPag)
			{
				return;
			}

			dom.prevPag = Instantiate(dom.paginationPref, dom.pagination, false);
			Pagination.Pagination page = dom.prevPag.GetComponent<Pagination.Pagination>();
			page.itemsCount = realLen;
			page.itemsPerPage = Data.perPage;
			// LoadList runs before prevPag is updated, because it compares the clicked page with
			// the previous one to choose the slide direction.
			page.clickCB = delegate(int p)
			{
				LoadList(p);
				data.prevPag = p;
			};
			dom.prevPag.SetActive(true);
		}

		/// <summary>
		/// The first call creates one toggle per type, 1 through Data.types, in a shared
		/// ToggleGroup. Later calls only re-check the toggle of the current type.
		/// </summary>
		public void TypesPopup()
		{
			Helpers.ClickSound();

			bool initLater = readyPopups.Contains("types");
			if(initLater)
			{
				Checkbox[] chks = dom.typesPopup.GetComponentsInChildren<Checkbox>();
				
				foreach(Checkbox chk in chks)
				{
					chk.GetComponent<Toggle>().isOn = chk.chkValue == data.curType.ToString();
				}
			}
			else
			{
				ToggleGroup group = dom.typesPopup.GetComponent<ToggleGroup>();
				for(int i=1; i<=Data.types; i++)
				{
					GameObject chk = Instantiate(dom.checkboxPref, dom.typesPopup, false);
					chk.GetComponentInChildren<Text>().text = Helpers.Lang("listing", "type_"+i.ToString(), true);
					Toggle tg = chk.GetComponent<Toggle>();
					tg.isOn = i == data.curType;
					tg.group = group;
					Checkbox chkz = chk.GetComponent<Checkbox>();
					chkz.chkName = "type";
					chkz.chkValue = i.ToString();
				}
				readyPopups.Add("types");
			}

			Popup.Params args = new Popup.Params();
			args.title = Helpers.Lang("listing", "type", true);
			args.contentObject = dom.typesPopup.gameObject;
			args.color = "blue";
			args.confirmLabel = string.Empty;
			args.cancelLabel = string.Empty;
			args.onConfirm = delegate(GameObject cont)
			{
				// Reads the first active toggle in the group and switches to its type.
				IEnumerator<Toggle> a = cont.GetComponent<ToggleGroup>().ActiveToggles().GetEnumerator();
				a.MoveNext();
				Toggle selected = a.Current;
				ChangeType(Convert.ToInt32(selected.GetComponent<Checkbox>().chkValue));
				return true;
			};
			WindowManager.Popup(args);
		}
		/// <summary>
		/// Follows the same build-once pattern as TypesPopup over DataManager.provinces.
		/// </summary>
		public void ProvincesPopup()
		{
			bool initLater = readyPopups.Contains("provinces");
			if(initLater)
			{
				Checkbox[] chks = dom.provincesPopup.GetComponentsInChildren<Checkbox>();
				
				foreach(Checkbox chk in chks)
				{
					chk.GetComponent<Toggle>().isOn = chk.chkValue == data.curProvince;
				}
			}
			else
			{
				ToggleGroup group = dom.provincesPopup.GetComponent<ToggleGroup>();
				foreach(string pro in DataManager.provinces)
				{
					GameObject chk = Instantiate(dom.checkboxPref, dom.provincesPopup, false);
					chk.GetComponentInChildren<Text>().text = Helpers.Persian(pro);
					Toggle tg = chk.GetComponent<Toggle>();
					tg.isOn = pro == data.curProvince;
					tg.group = group;
					Checkbox chkz = chk.GetComponent<Checkbox>();
					chkz.chkName = "province";
					chkz.chkValue = pro;
				}
				readyPopups.Add("provinces");
			}

			Popup.Params args = new Popup.Params();
			args.title = Helpers.Lang("settings", "province", true);
			args.contentObject = dom.provincesPopup.gameObject;
			args.color = "blue";
			args.confirmLabel = string.Empty;
			args.cancelLabel = string.Empty;
			args.onConfirm = delegate(GameObject cont)
			{
				IEnumerator<Toggle> a = cont.GetComponent<ToggleGroup>().ActiveToggles().GetEnumerator();
				a.MoveNext();
				Toggle selected = a.Current;
				string prov = selected.GetComponent<Checkbox>().chkValue;
				// Picking a new province always switches the view to type 3. Picking the current
				// province changes nothing.
				if(data.curProvince != prov)
				{
					data.curProvince = prov;
					ChangeType(3);
				}
				return true;
			};
			WindowManager.Popup(args);
		}

		/// <summary>
		/// The Profile window is opened from the loading callback, with the user id passed as
		/// "uid".
		/// </summary>
		private void ToUserProfile(int userId)
		{
			Helpers.ClickSound();
			Helpers.ShowLoading(delegate()
			{
				WindowManager.LoadWindow("Profile", new Dictionary<string, object>()
				{
					{"uid", userId}
				});
			});
		}
	}
}
