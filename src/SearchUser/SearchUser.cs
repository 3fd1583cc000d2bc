/*
 * Builds a search page popup where the user picks a search type by tab, types a keyword and sees
 * matching users in a scrollable table. The popup's onConfirm handler sends the keyword and type
 * to the "ap_search_users" API. The reply either fills the table or shows an error, and each
 * outcome animates the popup to a new height. Data holds the shared state: the last successful
 * keyword, the returned list, the chosen user id and the curState/newState pair that ResizePop
 * compares and then commits. Tapping a row stores that user's id and closes the popup, and onClose
 * then opens the user's profile.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using System.Collections;

namespace SearchUser {
	/// <summary>
	/// Scene references wired in the inspector; SetDom reads tableHeaders at indices 0 to 2, so it
	/// needs three entries.
	/// </summary>
	[System.Serializable]
	public class Dom{
		public Transform pop;
		public Text typeLabel, nameType, codeType, inputLabel, errorText;
		public Text[] tableHeaders = new Text[3];
		public GameObject rowPref;
		public Sprite greenButton, greyButton;
	}
	public class Data{
		public int userId;
		public UserData[] list = new UserData[0];
		/// <summary>
		/// curState is the layout now shown ("init", "no" or "list"); newState is the target set
		/// before ResizePop runs, and it is cleared back to empty when ResizePop ends.
		/// </summary>
		public string curState = "init", newState = string.Empty, keyword = string.Empty;
	}

	public class SearchUser : GameScene {
		[SerializeField] Dom dom = new Dom();
		Data data = new Data();


		void Start () {
			base.Start ();
			SetDom ();
			OpenPop ();
		}
		

		void SetDom(){
			dom.typeLabel.text = Helpers.Lang ("search", "type");
			dom.nameType.text = Helpers.Lang ("generic", "name");
			dom.codeType.text = Helpers.Lang ("settings", "code");
			dom.inputLabel.text = Helpers.Lang ("search", "msg_type_here");
			dom.errorText.text = Helpers.Lang ("search", "msg_no_results");
			dom.tableHeaders[0].text = Helpers.Lang ("generic","name");
			dom.tableHeaders[1].text = Helpers.Lang ("search", "online");
			dom.tableHeaders[2].text = Helpers.Lang ("generic", "crown");
		}

		void OpenPop(){
			Popup.Params _preset = new Popup.Params ();
			_preset.isPage = true;
			_preset.title = Helpers.Lang ("search","search");
			_preset.contentObject = dom.pop.gameObject;
			_preset.cancelLabel = string.Empty;
			_preset.confirmLabel = string.Empty;
			_preset.width = 920;
			_preset.topPad = 63;
			_preset.botPad = 24;
			_preset.color = "blue";
			_preset.onInit = delegate(GameObject cont) {
				// The search button inside the content runs the same onConfirm handler as the
				// popup's confirm action.
				cont.transform.Find("Keyword/Input/Search").GetComponent<Button>().onClick.AddListener(()=>{WindowManager.ConfirmPopup(cont.scene);});
				Button[] tabs = cont.transform.Find("Type").GetComponentsInChildren<Button>();
				foreach (Button b in tabs) {
					// Each listener captures its own tab in btn.
					Button btn = b;
					b.onClick.AddListener (() => { ChangeType (tabs, btn); });
				}
			};
			_preset.onConfirm = delegate(GameObject cont) {
				Helpers.ClickSound();
				InputField keywordInput = cont.GetComponentInChildren<InputField>();
				string keyword = keywordInput.text.Trim();
				// Repeating the last successful keyword of the same type sends no request; the
				// keyword is stored only after data comes back, so a failed search can be retried.
				if(keyword != string.Empty && keyword == data.keyword){
					return false;
				}else if(keyword == string.Empty){
					Helpers.InputError(keywordInput.transform.parent.gameObject);
					return false;
				}
				Helpers.InlineLoading(true);
				// After the first search, any earlier result layout is animated back to the
				// initial height while the request runs.
				if(data.curState != "init"){
					ResetPop(cont);
				}
				// The disabled tab is the selected one; a tab named "Code" sends type 2, and any
				// other tab, or no disabled tab, sends 1.
				int searchType = 1;
				Button[] tabs = cont.transform.Find("Type").GetComponentsInChildren<Button>();
				foreach (Button b in tabs) {
					if(!b.interactable){
						searchType = (b.gameObject.name == "Code") ? 2 : 1;
						break;
					}	
				}
				string _callFunc = "ap_search_users";
				Dictionary<string, object> _postData = new Dictionary<string, object>();
				_postData.Add("st",(int)searchType);
				_postData.Add("sv",keyword.ToString());
				// On failure the previous keyword and list stay unchanged, and the loading
				// indicator is hidden in either case.
				APIManager.CallAPI<UsersList>(_callFunc, _postData, delegate(GeneralResult res, APIRetType ret) {
					if(ret == APIRetType.Success){
						data.keyword = keyword;
						data.list = ((UsersList)res).users;
						if(data.list.Length==0){NoResult(cont);}else{LoadList(cont);}
					}
					Helpers.InlineLoading(false);
				});
				return false;
			};
			_preset.onClose = delegate() {
				// A profile opens only when a row click has set userId above zero.
				if(data.userId>0){
					if(Helpers.menuHandler!=null){
						Helpers.menuHandler.ToggleMenu(false);
					}
					ToUserProfile();
				}
			};
			WindowManager.Popup (_preset);
		}

		/// <summary>
		/// Marks the clicked tab as selected by disabling it and turns the previously disabled tab
		/// grey again; the last keyword is forgotten, so the same keyword searches the new type.
		/// </summary>
		void ChangeType (Button[] tabs, Button clk) {
			data.keyword = string.Empty;
			foreach(Button b in tabs){
				if(!b.interactable){
					b.interactable = true;
					b.GetComponent<Image>().sprite = dom.greyButton;
					break;
				}
			}
			clk.interactable = false;
			clk.GetComponent<Image>().sprite = dom.greenButton;
		}

		void ResetPop(GameObject popCont){
			data.newState = "init";
			StartCoroutine( ResizePop(popCont) );
		}
		void NoResult (GameObject cont) {
			data.newState = "no";
			cont.transform.Find("Error").gameObject.SetActive(true);
			EmptyList(cont);
			StartCoroutine( ResizePop(cont) );
		}
		void EmptyList (GameObject cont) {
			ScrollRect tbl = cont.GetComponentInChildren<ScrollRect>();
			if(tbl!=null){
				// Removes the rows of a previous search, then hides the table's parent until
				// LoadList shows List again.
				foreach(Transform ch in tbl.content.transform){Destroy(ch.gameObject);}
				tbl.transform.parent.gameObject.SetActive(false);
			}
		}
		void LoadList (GameObject cont) {
			data.newState = "list";
			EmptyList(cont);
			cont.transform.Find("Error").gameObject.SetActive(false);
			cont.transform.Find("List").gameObject.SetActive(true);

			// Each row takes 115 units, with 10 removed once, capped at 858: 3 users give 335, and
			// 8 or more users give 910, which is capped to 858.
			float tdHeight = Mathf.Min( (data.list.Length*115)-10, 858);
			LayoutElement tblE = cont.transform.Find("List/TBody").GetComponent<LayoutElement>();
			tblE.preferredHeight = tdHeight;

			Transform ct = tblE.transform.Find("Viewport/Content");
			foreach(UserData u in data.list){
				Transform it = Instantiate(dom.rowPref,ct,false).transform;
				Helpers.Avatar(it.Find("TD/Avatar").gameObject, u.photo);
				// Rows rely on the prefab's child order: child 2 holds the name and child 0 the
				// crown count.
				it.GetChild(2).GetComponent<Text>().text = Helpers.Persian(u.first_name);
				if(!u.is_online){
					Destroy(it.Find("TD/Online").gameObject);
					it.Find("TD/Offline").gameObject.SetActive(true);
				}
				it.GetChild(0).GetComponent<Text>().text = Helpers.NumberFormat(u.param.crowns);

				// A per-row copy of the id, so each click listener keeps its own user.
				int userId = u.id;
				it.GetComponent<Button>().onClick.AddListener(()=>{ 
					Helpers.ClickSound();
					data.userId = userId;
					WindowManager.ClosePopup(cont.scene);
				});
			}

			// Adding 506 to the table height gives the full popup height, e.g. 335 + 506 = 841 for
			// three users.
			StartCoroutine( ResizePop(cont, tdHeight+506) );
		}

		void ToUserProfile () {
			if(data.userId<=0){return;}

			Helpers.ShowLoading( delegate() {
				string _scene = "Profile";
				Dictionary<string, object> _params = new Dictionary<string, object>();
				_params.Add("uid",data.userId);
				WindowManager.LoadWindow(_scene, _params);
			} );
		}

		/// <summary>
		/// Animates the "Popup" rect from its current height to the target for newState: 370 over
		/// 0.1 s for "init", 555 over 0.2 s for "no", or the passed height for "list". When the
		/// state is unchanged it skips the animation but still commits newState.
		/// </summary>
		IEnumerator ResizePop(GameObject popCont, float newHeight = 0){
			if(data.curState != data.newState){
				RectTransform pop = popCont.GetComponentInParent<Canvas>().transform.Find("Popup") as RectTransform;
				float curHeight = pop.rect.height;
				float stp = 0;
				float duration = 0.2f;
				if(data.newState == "init"){
					duration = 0.1f;
					newHeight = 370;
				}else if(data.newState == "no"){
					newHeight = 555;
				}
				// At 60 fps with 0.2 s, stp grows by about 0.083 per frame, so the loop runs about
				// 13 frames; Mathf.Lerp clamps stp, so the frame that passes 1 already lands on
				// the target.
				while(stp<=1){
					stp += Time.deltaTime / duration;
					pop.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical,Mathf.Lerp(curHeight,newHeight,stp));
					yield return new WaitForEndOfFrame();
				}
				pop.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical,newHeight);
			}
			data.curState = data.newState;
			data.newState = string.Empty;
		}


	}
}
