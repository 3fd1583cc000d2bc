/*
 * Loads the user's question list and fills a paged table with one row per question, plus totals
 * for accepted questions and prize. Start fetches the data through the API, or deserializes an
 * empty payload when DataManager.initData is null. Both paths then run AfterData, which fills the
 * static labels, builds page 1 and wires the pager. Later page clicks build a new table and
 * cross-fade it with the current one, which is tracked in dom.curTable.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

namespace Questions {
	public class Questions : GameScene {
		[SerializeField] private Dom dom = new Dom();
		private Data data = new Data();

		private void Start() {
			base.Start();
			this.GetData();
		}

		private void GetData() {
			if (DataManager.initData == null) {
				// With no init data, the API call is skipped and the screen is built straight from
				// this locally deserialized object.
				data.api = Pathfinding.Serialization.JsonFx.JsonReader.Deserialize<UserQuestions>(string.Empty);
				this.AfterData();
			}
			else
				APIManager.CallAPI<UserQuestions>("ap_get_user_questions", new Dictionary<string, object>(),
					delegate (GeneralResult res, APIRetType ret) {
						if (ret == APIRetType.Success) {
							data.api = res as UserQuestions;
							this.AfterData();
						}
						else {
							// On failure the loading overlay is still hidden, and a message
							// appears only when the result carries text.
							Helpers.HideLoading();
							if (res.txt != string.Empty) Helpers.ShowMessage(res.txt);
						}
					});
		}

		private void AfterData() {
			// LoadPage must run before Paginate, because it sets dom.curTable, which later page
			// loads fade away from.
			this.SetDom();
			this.LoadPage();
			this.Paginate();
			Helpers.HideLoading();
		}

		private void SetDom() {
			this.dom.title.text = Helpers.Lang("suggest", "history", true);
			this.dom.countLabel.text = Helpers.Lang("suggest", "approved", true);
			this.dom.countNum.text = data.api.accepted.ToString();
			this.dom.gainLabel.text = Helpers.Lang("suggest", "gain", true);
			this.dom.gainNum.text = data.api.prize.ToString();
			this.dom.tableHeaders[0].text = Helpers.Lang("generic", "number", true);
			this.dom.tableHeaders[1].text = Helpers.Lang("suggest", "category", true);
			this.dom.tableHeaders[2].text = Helpers.Lang("suggest", "status", true);
			this.dom.tableHeaders[3].text = Helpers.Lang("suggest", "prize", true);
		}

		private void Paginate() {
			// A list that fits in rowsCount + 1 rows gets no pager. With rowsCount 5, six
			// questions show on one page, and seven make a pager with 5 per page.
			if (data.api.questions.Length <= data.rowsCount + 1)
				return;

			this.dom.pag.itemsCount = data.api.questions.Length;
			this.dom.pag.itemsPerPage = data.rowsCount;
			this.dom.pag.clickCB = (int page) => { this.LoadPage(page); };
			this.dom.pag.gameObject.SetActive(true);
		}

		private void LoadPage(int page = 1) {
			bool first = this.dom.curTable == null;
			Transform table = Instantiate(this.dom.tablePref, this.dom.list, false).transform;

			int tmpRowsCount = data.rowsCount;
			// This matches Paginate's cutoff, so the single page gains one row instead of pushing
			// one item onto a second page.
			if (data.api.questions.Length <= tmpRowsCount + 1)
				tmpRowsCount++;

			int start = (page - 1) * data.rowsCount;
			int end = start + tmpRowsCount - 1;
			string newStr = Helpers.Lang("suggest", "pending", true);
			// Each page always has tmpRowsCount rows. Indexes past the array stay as blank prefab
			// rows. With rowsCount 5, page 2 of 7 questions runs i from 5 to 9, and only rows 5
			// and 6 are filled.
			for (int i = start; i <= end; i++) {
				GameObject row = Instantiate(this.dom.rowPref, table, false);
				if (data.api.questions.Length > i) {
					var q = data.api.questions[i];
					row.GetComponent<Image>().color = data.rowColors[0];
					row.GetComponent<Outline>().effectColor = data.rowColors[1];

					Text numTxt = row.transform.GetChild(3).GetComponent<Text>();
					// The row number uses the overall index, so numbering carries on across pages
					// instead of restarting at 1.
					numTxt.text = (i + 1).ToString();
					numTxt.fontSize = 55;

					Text catName = row.transform.GetChild(2).GetComponent<Text>();
					catName.text = Helpers.Persian(q.question_cat.cat_title);
					catName.fontSize = 45;

					Text statusTxt = row.transform.GetChild(1).GetComponentInChildren<Text>();
					if (q.question_status == 0) {
						statusTxt.text = newStr;
						statusTxt.fontSize = 45;
					}
					else {
						statusTxt.transform.parent.Find("Check").gameObject.SetActive(true);
						Destroy(statusTxt.gameObject);
					}

					if (q.question_status == 1) {
						Text prizeTxt = row.transform.GetChild(0).GetComponentInChildren<Text>();
						prizeTxt.text = data.api.each_prize.ToString();
						prizeTxt.fontSize = 55;
						prizeTxt.transform.parent.Find("Coin").gameObject.SetActive(true);
					}
				}
			}

			// With no questions, Paginate adds no pager and every row stays blank, with this
			// message placed in the list beside them.
			if (data.api.questions.Length == 0) {
				GameObject noRes = Instantiate(dom.noResPref, dom.list, false);
				noRes.GetComponentInChildren<Text>().text = Helpers.Lang("suggest", "msg_no_questions", true);
			}

			// The first table appears at once. Later tables fade in, and dom.curTable is swapped
			// when the fade starts, so a page clicked during a fade fades out the table coming in.
			if (first) {
				table.GetComponent<CanvasGroup>().alpha = 1f;
				this.dom.curTable = table;
			}
			else {
				StartCoroutine(this.FadeTables(table));
			}
		}

		private System.Collections.IEnumerator FadeTables(Transform newTable) {
			Transform oldTable = dom.curTable;
			dom.curTable = newTable;
			// The outgoing table leaves the layout, so the new table takes its place while both
			// are still visible.
			oldTable.GetComponent<LayoutElement>().ignoreLayout = true;
			CanvasGroup newCnv = newTable.GetComponent<CanvasGroup>();
			CanvasGroup oldCnv = oldTable.GetComponent<CanvasGroup>();

			float stp = 0f;
			while (stp <= 1f) {
				// Dividing by 0.3 makes the fade last about 0.3 seconds. At 60 fps, stp rises by
				// about 0.056 per frame, so it takes around 18 frames.
				stp += Time.deltaTime / 0.3f;
				newCnv.alpha = Mathf.Lerp(0f, 1f, stp);
				oldCnv.alpha = Mathf.Lerp(1f, 0f, stp);
				yield return new WaitForEndOfFrame();
			}

			// The last step can leave stp just over 1, so the alpha is set to exactly 1 before the
			// old table is destroyed.
			newCnv.alpha = 1f;
			Destroy(oldTable.gameObject);
		}
	}
}
