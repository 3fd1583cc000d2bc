/*
 * Shows the player's inbox as a tabbed, paginated table of message rows, with a detail popup for
 * reading, replying and deleting. Start calls GetData, which fetches the first page, and AfterData
 * then builds the tabs, header, rows and pagination. Later tab clicks, page clicks and deletes
 * call the same inbox API, store the reply in data.main and rebuild the rows, replacing the single
 * row group under the table holder. The shared data object holds the reply, the messages and row
 * objects by id, and the active tab. The message field holds the message open in the detail view,
 * which Reply and Delete read.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Inbox
{
	public class Inbox : GameScene
	{
		/// <summary>
		/// The message open in the detail popup; MessageDetails sets it, and Reply and Delete send
		/// its id.
		/// </summary>
		private Message message;
		/// <summary>
		/// Row limit read from the config. The first load asks for this many messages; when
		/// pagination is on, each page shows one row fewer.
		/// </summary>
		private int rowCount;
		/// <summary>
		/// Set by InitPage when the section holds more messages than rowCount; LoadRows then raises
		/// the table's bottom edge and draws one row fewer.
		/// </summary>
		private bool hasPag;

		[SerializeField]
		private Dom dom = new Dom ();

		private Data data = new Data ();

		/// <summary>
		/// Colors for empty and read rows: index 0 goes to the row image and index 1 to its
		/// outline.
		/// </summary>
		private Color[] rowColors = new Color[] { new Color (.294f, .309f, .321f), new Color (.133f, .145f, .149f) };


		// Use this for initialization
		void Start ()
		{
			base.Start ();
			GetData ();
		}

		/// <summary>
		/// Reads the row limit, then either fetches the first page or, when data.main already holds
		/// a reply, only rebuilds the message map through InitPage.
		/// </summary>
		private void GetData ()
		{
			rowCount = Convert.ToInt32 (Helpers.Config ("inbox", "rows_count"));
			// LoadPage and LoadTab store their reply in data.main before calling, so they take the
			// InitPage branch.
			if (data.main == null) {
				// Without initial data no server call is made: both objects come from the JSON
				// reader and the page is built at once.
				if (DataManager.initData == null) {
					DataManager.initData = Pathfinding.Serialization.JsonFx.JsonReader.Deserialize<InitialData> (string.Empty);
					data.main = Pathfinding.Serialization.JsonFx.JsonReader.Deserialize<InboxMain> (string.Empty);
					AfterData ();
				} else {
					// The first request sends only the limit, so the server picks the section;
					// AfterData reads it back from selected_section.
					APIManager.CallAPI<InboxMain> ("ap_get_user_inbox", 
						new Dictionary<string, System.Object> { 
							{ "limit", rowCount }
						},
						(res, ret) => {
							if (ret == APIRetType.Success) {
								data.main = res as InboxMain;
								AfterData ();
							} else {
								// On failure the loading screen is hidden and the page stays
								// unbuilt. The server text is shown only when it is not empty.
								Helpers.HideLoading ();
								if (res.txt != string.Empty) {
									Helpers.ShowMessage (res.txt, "error");
								}
							}
						}
					);
				}
			} else {
				InitPage ();
			}

		}

		/// <summary>
		/// Order matters here. actTab must be set before SetTabs highlights it, and InitPage must
		/// fill hasPag and data.msgs before LoadRows reads them. LoadRows(true) skips destroying an
		/// old row group because none exists yet.
		/// </summary>
		private void AfterData ()
		{
			data.actTab = data.main.selected_section;
			InitPage ();
			SetTabs ();
			SetTableHeader ();
			LoadRows (true);
			SetPagination ();
			Helpers.HideLoading ();

		}

		/// <summary>
		/// Recomputes hasPag and rebuilds data.msgs from the latest reply, keyed by message id;
		/// Dictionary.Add throws if the reply repeats an id.
		/// </summary>
		private void InitPage ()
		{
			// Example: with rowCount 10, a section_count of 11 or more turns pagination on, and 10
			// or fewer leaves it off.
			hasPag = data.main.section_count > rowCount;

			data.msgs = new Dictionary<int, Message> ();
			foreach (Message msg in data.main.messages) {
				data.msgs.Add (msg.id, msg);
			}
		}

		private void SetPagination ()
		{
			// Each call with enough messages makes a new pagination object; any earlier one is
			// destroyed first.
			if (data.main.section_count > rowCount) {
				Destroy (dom.pagin);
				dom.pagin = Instantiate (dom.pagePrefab, dom.pagCont, false);
				Pagination.Pagination pagCom = dom.pagin.GetComponent<Pagination.Pagination> ();
				pagCom.itemsCount = data.main.section_count;
				// Pages hold rowCount - 1 items, the same number LoadRows draws when hasPag is
				// set. With rowCount 10 and 25 messages, the component gets 25 items at 9 per
				// page.
				pagCom.itemsPerPage = rowCount - 1;
				// A page click comes back through LoadPage with the page number.
				pagCom.clickCB = LoadPage;
				dom.pagin.SetActive (true);
			} else if (dom.pagin != null) {
				Destroy (dom.pagin);
				dom.pagin = null;
			}
		}

		/// <summary>
		/// Fetches one page of the active tab. Example: rowCount 10 and page 3 give offset (3 - 1)
		/// * 9 = 18 and limit 9, matching the per-page size set in SetPagination. On success
		/// GetData rebuilds the message map and LoadRows(false) swaps the rows; tabs and pagination
		/// stay as they are. A failed reply changes nothing.
		/// </summary>
		private void LoadPage (int page)
		{
			APIManager.CallAPI<InboxMain> ("ap_get_user_inbox", 
				new Dictionary<string, System.Object> { 
					{ "offset", (page - 1) * (rowCount - 1) }, 
					{ "limit", rowCount - 1 }, 
					{ "selected", data.actTab }, 
				},
				(res, ret) => {
					if (ret == APIRetType.Success) {
						data.main = res as InboxMain;
						GetData ();
						LoadRows (false);
					}
				}
			);
		}

		/// <summary>
		/// Each tab object is named "Tab &lt;id&gt;", and that id keys the unread lookup, the
		/// language key and dom.tabs. After the loop the tabs are reached only through dom.tabs.
		/// </summary>
		private void SetTabs ()
		{
			foreach (GameObject tabObj in dom.tabObjs) {
				GameObject countObj = tabObj.transform.GetChild (0).gameObject;
				// Example: an object named "Tab 2" gives tabId 2 and reads unread_messages["2"].
				int tabId = Convert.ToInt32 (tabObj.name.Replace ("Tab ", string.Empty));
				int unreadCount = data.main.unread_messages [tabId.ToString ()];

				// Set count
				if (unreadCount <= 0) {
					// A count of zero or less hides the badge; otherwise the number goes into the
					// badge's first child text.
					countObj.SetActive (false);
				} else {
					countObj.transform.GetChild (0).GetComponent<Text> ().text = unreadCount.ToString ();
				}

				// Set title
				Text tabText = tabObj.transform.GetChild (1).GetComponent<Text> ();
				tabText.text = Helpers.Lang ("inbox", "section_" + tabId.ToString (), true);

				// Add to list
				dom.tabs.Add (tabId, tabObj);
			}

			// Clean temp tabs
			dom.tabObjs = null;

			// Set tabs
			SetActiveTab (data.actTab);
		}

		/// <summary>
		/// Records the section and restyles every tab. The active tab gets the active sprite, its
		/// own text and shadow colors, and a button that cannot be clicked, so it cannot be
		/// reloaded by a click. All other tabs get the normal sprite, white text and a
		/// half-transparent black shadow.
		/// </summary>
		private void SetActiveTab (int section)
		{
			data.actTab = section;

			foreach (KeyValuePair<int, GameObject> entry in dom.tabs) {
				GameObject tabObj = entry.Value;
				GameObject tabText = tabObj.transform.GetChild (1).gameObject;

				if (entry.Key == section) {
					// Set to active
					tabObj.GetComponent<Image> ().sprite = dom.activeTabSprite;
					tabObj.GetComponent<Button> ().interactable = false;

					tabText.GetComponent<Text> ().color = new Color (126f / 255f, 62f / 255f, 0f, 1f);
					tabText.GetComponent<Shadow> ().effectColor = new Color (1f, .815f, 0f, 1f);

				} else {
					// Set to normal
					tabObj.GetComponent<Image> ().sprite = dom.normalTabSprite;
					tabObj.GetComponent<Button> ().interactable = true;

					tabText.GetComponent<Text> ().color = new Color (1f, 1f, 1f, 1f);
					tabText.GetComponent<Shadow> ().effectColor = new Color (0f, 0f, 0f, .5f);

				}
			}
		}

		private void SetTableHeader ()
		{
			dom.tableHeaders [0].text = Helpers.Lang ("inbox", "from", true);
			dom.tableHeaders [1].text = Helpers.Lang ("inbox", "subject", true);
			dom.tableHeaders [2].text = Helpers.Lang ("generic", "date", true);
		}

		/// <summary>
		/// Draws one group of rows into the table holder. With pagination the wrapper's bottom
		/// inset grows from 42 to 182 and one row fewer is drawn. Message rows come first, in the
		/// order of data.msgs, and empty rows then fill up to rowsLoop, so the table always holds
		/// rowsLoop rows. Example: rowCount 10, hasPag set and 4 messages give 4 message rows and 5
		/// empty rows.
		/// </summary>
		private void LoadRows (bool init)
		{
			if (hasPag) {
				dom.wrapper.offsetMin = new Vector2 (30f, 182f);
			} else {
				dom.wrapper.offsetMin = new Vector2 (30f, 42f);
			}

			if (!init) {
				// On reloads the previous row group is the holder's first child, and it is removed
				// before the new group is added.
				Destroy (dom.tableHolder.GetChild (0).gameObject);	
			}
			
			// Create group of rows
			GameObject rowGroup = Instantiate (dom.rowGroupPrefab);
			rowGroup.transform.SetParent (dom.tableHolder, false);

			// Create rows
			int rowsLoop = !hasPag ? rowCount : rowCount - 1;
			int i = 0;
			// Rebuilt on each call, so SetAsRead only reaches rows of the current group.
			data.rows = new Dictionary<int, GameObject> ();
			foreach (KeyValuePair<int, Message> entry in data.msgs) {
				if (i >= rowsLoop) {
					break;
				}

				Message msg = entry.Value;
				data.rows.Add (entry.Key, MsgRowDom (rowGroup, msg));

				// Style rows that are already read
				if (msg.read) {
					// SetAsRead returns early for messages already flagged read, so here it only
					// colors the row and leaves the counters alone.
					SetAsRead (msg.id);
				}
				i++;
			}

			// Fill table rows with last empty rows
			for (int e = i; e < rowsLoop; e++) {
				MsgRowDom (rowGroup);
			}
		}

		/// <summary>
		/// Instantiates a row under the group. Without a message the row gets the read colors and
		/// "---" in every text. With a message, the texts are filled in prefab order (date, title,
		/// sender), and an added button opens the detail view for that id.
		/// </summary>
		private GameObject MsgRowDom (GameObject rowGroup, Message msg = null)
		{
			GameObject row = Instantiate (dom.rowPrefab, rowGroup.transform, false);
			Text[] texts = row.GetComponentsInChildren<Text> ();

			if (msg == null) {
				row.GetComponent<Image> ().color = rowColors [0];
				row.GetComponent<Outline> ().effectColor = rowColors [1];

				for (int t = 0; t < texts.Length; t++) {
					texts [t].text = "---";
				}
			} else {
				// Correct admin message
				if (msg.type == 3) {
					// Type 3 messages and any sender id of zero or less are shown as from the
					// admin. This edits the cached Message object itself.
					msg.from_id = 0;
				}
				if (msg.from_id <= 0) {
					msg.from_username = Helpers.Lang ("generic", "admin", false);
				}

				texts [0].text = Helpers.PersianDate ("%y/%m/%d", msg.sent_time);
				texts [1].text = Helpers.Persian (msg.title);
				texts [2].text = Helpers.Persian (msg.from_username);

				// Send to details
				row.AddComponent<Button> ().onClick.AddListener (() => {
					// The lambda captures msg, so each row opens its own message.
					MessageDetails (msg.id);
				});
			}

			return row;
		}

		/// <summary>
		/// Colors the row on every call, but the counters change only the first time an unread
		/// message is seen. Then the tab count keyed by the message type is decremented, its badge
		/// is updated or hidden, the global unread count is decremented and the menu is refreshed.
		/// The read flag is set last, so a repeated call only recolors. The id must be among the
		/// rows drawn by the last LoadRows.
		/// </summary>
		private void SetAsRead (int id)
		{
			GameObject row = data.rows [id];

			// Set as read
			row.GetComponent<Image> ().color = rowColors [0];
			row.GetComponent<Outline> ().effectColor = rowColors [1];

			if (data.msgs [id].read) {
				return;
			}

			// Reduce type count
			int msgType = data.msgs [id].type;
			data.main.unread_messages [msgType.ToString ()]--;

			// Set counter
			int unreadCount = data.main.unread_messages [msgType.ToString ()];
			GameObject countObj = dom.tabs [msgType].transform.GetChild (0).gameObject;

			if (unreadCount <= 0) {
				countObj.SetActive (false);
			} else {
				countObj.transform.GetChild (0).GetComponent<Text> ().text = unreadCount.ToString ();
			}

			DataManager.initData.unread_messages--;
			if (Helpers.menuHandler != null) {
				Helpers.menuHandler.UpdateInfo ();
			}

			data.msgs [id].read = true;
		}

		public void TabClick (int section)
		{
			Helpers.ClickSound ();
			// Reloads with the clicked section, which becomes the active tab once the reply
			// arrives.
			LoadTab (section);
		}

		/// <summary>
		/// Requests the first rowCount messages of a section; a negative section means the active
		/// tab. On success it calls GetData, SetActiveTab, LoadRows(false) and SetPagination in
		/// that order, and it closes the detail view when called after a delete. The inline
		/// indicator is turned off on both outcomes.
		/// </summary>
		private void LoadTab (int section = -1, bool fromDet = false)
		{
			Helpers.InlineLoading (true);

			// Load all
			if (section < 0) {
				section = data.actTab;
			}

			APIManager.CallAPI<InboxMain> ("ap_get_user_inbox", 
				new Dictionary<string, System.Object> { 
					{ "limit", rowCount }, 
					{ "selected", section } 
				},
				(res, ret) => {
					if (ret == APIRetType.Success) {
						data.main = res as InboxMain;
						GetData ();
						SetActiveTab (section);
						LoadRows (false);
						SetPagination ();
						if (fromDet) {
							HideDetails ();
						}
						Helpers.InlineLoading (false);
					} else {
						Helpers.InlineLoading (false);
						if (res.txt != string.Empty) {
							Helpers.ShowMessage (res.txt, "error");
						}
					}
				}
			);
		}

		/// <summary>
		/// Fetches the full message, marks its row read and then builds the popup. The inline
		/// indicator stays on until MessageDetailsDom finishes or the call fails.
		/// </summary>
		private void MessageDetails (int id)
		{
			Helpers.ClickSound ();
			Helpers.InlineLoading (true);

			APIManager.CallAPI<Message> ("ap_get_message", 
				new Dictionary<string, System.Object> { 
					{ "mid", id }
				},
				(res, ret) => {
					if (ret == APIRetType.Success) {
						message = res as Message;
						SetAsRead (id);
						MessageDetailsDom ();
					} else {
						Helpers.InlineLoading (false);
						if (res.txt != string.Empty) {
							Helpers.ShowMessage (res.txt, "error");
						}
					}
				}
			);
		}

		private void MessageDetailsDom ()
		{
			Message msg = message;
			int myId = DataManager.initData.user.id;

			// Uses the same admin rule as the rows; admin senders also get a fixed photo value for
			// their avatar.
			if (msg.type == 3) {
				msg.from_id = 0;
			}
			if (msg.from_id <= 0) {
				msg.from_photo = "0";
				msg.from_username = Helpers.Lang ("generic", "admin", false);
			}

			(dom.input.transform.Find ("Box").GetComponent<Text> ()).text = Helpers.Lang ("inbox", "msg_reply", true);

			dom.detTitle.text = Helpers.Persian (Helpers.Lang ("inbox", "msg_from", false).Replace ("{from}", msg.from_username));
			dom.detTitle.text += "\n";
			dom.detTitle.text += Helpers.Persian (Helpers.Lang ("inbox", "msg_subject", false).Replace ("{title}", msg.title));

			RectTransform viewport = (dom.detMsgCont.parent.parent as RectTransform);
			// The viewport's bottom inset is 268 when the reply box is shown and 40 otherwise,
			// leaving room for the box.
			viewport.offsetMin = new Vector2 (viewport.offsetMin.x, msg.repliable ? 268 : 40);
			dom.detParent.transform.Find ("Reply").gameObject.SetActive (msg.repliable);

			string myName = DataManager.initData.user.first_name;
			string myPhoto = DataManager.initData.user.photo;

			int i = 0;
			foreach (SubMessage subMsg in msg.body) {
				// The current user's sub-messages use the right template with their own name and
				// photo; all others use the left template with the sender's.
				bool me = subMsg.user == myId;

				// Create msg container
				Transform msgCont = Instantiate (!me ? dom.detLeftMsg : dom.detRigthMsg, dom.detMsgCont, false).transform;

				// Set date
				msgCont.Find ("Title/Date").GetComponent<Text> ().text = Helpers.PersianDate ("%y/%m/%d (%H:%I)", subMsg.date);

				// Set name
				Text userName = (msgCont.Find ("Title/Name").GetComponent<Text> ());
				userName.text = Helpers.Persian (!me ? msg.from_username : myName);

				// Set photo
				GameObject photoObj = msgCont.Find ("Title/Avatar").gameObject;
				Helpers.Avatar (photoObj, (!me ? msg.from_photo : myPhoto));

				// Set text
				Text msgText = msgCont.Find ("Text/Text").GetComponent<Text> ();
				// Computed once from the viewport width minus 80 and the font size, minus 2, then
				// reused for every later bubble and popup.
				if (data.wrapSize <= 0) {
					data.wrapSize = Helpers.WrapSize ((dom.detMsgCont.parent.parent as RectTransform).rect.width - 80f, msgText.fontSize) - 2;
				}
				msgText.text = Helpers.PersianWrap (Helpers.CleanText (subMsg.text), data.wrapSize);

				// Send to user profile if sent from a player
				if (msg.type == 0 && !me) {
					int userId = subMsg.user;
					photoObj.AddComponent<Button> ().onClick.AddListener (() => {
						ToProfile (userId);
					});
					userName.gameObject.AddComponent<Button> ().onClick.AddListener (() => {
						ToProfile (userId);
					});
				}

				i++;
			}

			// Show pop
			dom.detParent.SetActive (true);
			// While the popup is open the back button runs HideDetails.
			WindowManager.backButtonCB = HideDetails;

			// Focus last msg
			viewport.GetComponent<ScrollRect> ().normalizedPosition = Vector2.zero;

			Helpers.InlineLoading (false);
		}

		private void ToProfile (int user_id)
		{
			Helpers.ClickSound ();
			Helpers.ShowLoading ((GenericCB)delegate {
				WindowManager.LoadWindow ("Profile", new Dictionary<string, object> { 
					{ "uid", user_id }
				});
			});
		}

		/// <summary>
		/// Clears the reply text, destroys every bubble MessageDetailsDom built, hides the popup
		/// and clears the back-button callback set when it opened.
		/// </summary>
		private void HideDetails ()
		{
			// Clean input
			dom.input.text = string.Empty;

			// Remove style messages
			foreach (Transform msg in dom.detMsgCont) {
				Destroy (msg.gameObject);
			}

			// Hide pop
			dom.detParent.SetActive (false);
			WindowManager.backButtonCB = null;

		}

		/// <summary>
		/// Sends the cleaned reply for the open message; a reply that is empty after cleaning sends
		/// nothing. On success the popup closes with a success message and the list is not
		/// reloaded.
		/// </summary>
		public void Reply ()
		{
			Helpers.ClickSound ();

			string reply = Helpers.CleanText (dom.input.text);
			if (reply == string.Empty) {
				return;
			}

			Helpers.InlineLoading (true);

			APIManager.CallAPI<GeneralResult> ("ap_set_reply", 
				new Dictionary<string, System.Object> { 
					{ "mid", message.id },
					{ "txt", reply },
				},
				(res, ret) => {
					if (ret == APIRetType.Success) {
						Helpers.InlineLoading (false);
						Helpers.ShowMessage (Helpers.Lang ("inbox", "msg_replied", false), "success");
						HideDetails ();
					} else {
						Helpers.InlineLoading (false);
						if (res.txt != string.Empty) {
							Helpers.ShowMessage (res.txt, "error");
						}
					}
				}
			);


		}

		/// <summary>
		/// Asks for confirmation, then deletes the open message; on success LoadTab(-1, true)
		/// reloads the active tab and closes the detail view.
		/// </summary>
		public void Delete ()
		{
			Helpers.ClickSound ();

			Popup.Params p = new Popup.Params {
				type = "confirm",
				title = Helpers.Lang ("inbox", "delete", true),
				contentText = Helpers.Lang ("inbox", "msg_confirm_delete", false),
				onConfirm = delegate {
					Helpers.InlineLoading (true);

					APIManager.CallAPI<GeneralResult> ("ap_delete_message", 
						new Dictionary<string, System.Object> { 
							{ "mid", message.id },
						},
						(res, ret) => {
							if (ret == APIRetType.Success) {
								LoadTab (-1, true);
							} else {
								Helpers.InlineLoading (false);
								if (res.txt != string.Empty) {
									Helpers.ShowMessage (res.txt, "error");
								}
							}
						}
					);

					// Returns without waiting for the server's reply.
					return true;
				}
			};

			WindowManager.Popup (p);
		}


	}

}
