/*
 * Drives the game result screen. It loads one game, works out whether the viewer plays in it and
 * whose turn it is, then fills avatars, per-round question tiles, scores, bars and footer buttons.
 * GetData obtains the game and hands it to AfterData, which fills the shared Data fields and
 * either opens the Categories window or calls InitPage. InitPage must run UpdateRounds before
 * UpdateResult, because UpdateRounds recomputes the correct-answer counts, round wins and question
 * totals that UpdateResult draws. The public methods are button handlers that mostly show loading
 * and open another window or call an API.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using Pathfinding.Serialization.JsonFx;

namespace Result {
public class Result : GameScene {
	/// <summary>
	/// Shared state for every method. AfterData fills it first, then UpdateRounds and UpdateResult
	/// change its scores and win flags before UpdateButtons and the handlers read it.
	/// </summary>
	Data data = new Data();

	/// <summary>
	/// SerializeField exposes this private field to the Unity inspector, so the scene's UI
	/// references are assigned there.
	/// </summary>
	[SerializeField]
	Dom dom = new Dom();

	void Start () {
		base.Start();
		GetData();
	}
	void GetData () {
		// When initData was never loaded, both init data and game are deserialized locally and
		// AfterData runs at once. Otherwise the game is fetched from the server by id.
		if(DataManager.initData == null) {
			DataManager.initData = JsonReader.Deserialize<InitialData>("");
			data.game = JsonReader.Deserialize<GameData>("");
			AfterData();
		} else {
			// The window must have been opened with a game_id parameter, because the dictionary
			// indexer throws if the key is missing.
			Dictionary<string, object> winParams = WindowManager.GetWinParams(sceneName);
			APIManager.CallAPI<GameData>("ap_get_game", new Dictionary<string, object>(){
				{"gid", winParams["game_id"]}
			}, (res, ret) => {
				if(ret == APIRetType.Success) {
					data.game = res as GameData;
					AfterData();
				} else {
					// On failure both splash and loading are hidden so the screen is not left
					// covered, and the server text is shown only when it is non-empty.
					Helpers.HideSplash();
					Helpers.HideLoading();
					if(res.txt != string.Empty) Helpers.ShowMessage(res.txt);
				}
			});
		}
	}
	void AfterData () {
		data.myId = DataManager.initData.user.id;
		data.roundsCount = DataManager.initData.config.game_rounds_count;
		// Viewers who are neither host nor guest get a read-only view: no turn logic, no wizards
		// and no chat.
		data.myGame = data.game.host.id == data.myId || data.game.guest.id == data.myId;
		data.gameFin = data.game.game_status == 5 || data.game.game_status == 6;
		// The last round is treated as the current one. An empty rounds list makes the index -1
		// and throws.
		data.round = data.game.rounds[data.game.rounds.Count-1];
		if(data.myGame) {
			// For a host at game status 1 the scene hands over to Categories to pick this round's
			// category, and InitPage is never reached.
			if(data.game.game_status == 1 && data.game.host.id == data.myId) {
				WindowManager.LoadWindow("Categories", new Dictionary<string, object>() {
					{"cats", data.round.round_category_options},
					{"game_id", data.game.game_id},
					{"round_id", data.round.round_id}
				});
			} else {
				// In type 1 rounds it is the viewer's turn when they hold a side of this round and
				// have no answers on it yet, e.g. round_host == myId with an empty
				// round_host_answers gives true.
				if(data.round.round_type == 1)
					data.myTurn = (data.round.round_host == data.myId && data.round.round_host_answers.Count == 0) || (data.round.round_guest == data.myId && data.round.round_guest_answers.Count == 0);
				else {
					// For other round types, statuses 1–2 make it the round host's turn and
					// statuses 3–4 make it the round guest's turn.
					bool homeFin = data.round.round_status == 1 || data.round.round_status == 2;
					bool awayFin = data.round.round_status == 3 || data.round.round_status == 4;
					data.myTurn = (data.round.round_host == data.myId && homeFin) || (data.round.round_guest == data.myId && awayFin);
				}
				InitPage();
			}
		} else {
			InitPage();
		}
	}
	void InitPage () {
		UpdateUsersInfo();
		UpdateRounds();
		UpdateResult();
		UpdateButtons();
		// With a splash up, only the splash is hidden and the wizards are not shown. Otherwise the
		// wizards appear after loading hides.
		if(Helpers.splash != null)
			Helpers.HideSplash();
		else
			Helpers.HideLoading(() => { Wizards(); });
	}
	void Wizards () {
		// Hints are offered only to players of an unfinished game.
		if(!data.myGame || data.gameFin) return;
		List<WizardItem> itms = new List<WizardItem>();
		// A guest id of zero or less counts as no opponent yet, matching the placeholder set in
		// UpdateUsersInfo.
		if(data.game.guest.id <= 0) {
			itms.Add(new WizardItem() {
				id = "rs_no_op",
				text = Helpers.Lang("result", "msg_wiz_no_opponent", false),
				target = dom.awayAvatar.transform.parent.gameObject
			});
		} else {
			Dictionary<string, object> flags = DataManager.initData.user.param.flags;
			// The flags "owt" and "opt" suppress their hint only when they hold 1. A missing key
			// or any other value shows it, and a non-numeric value makes Convert.ToInt32 throw.
			if(data.myTurn && (!flags.ContainsKey("owt") || Convert.ToInt32(flags["owt"]) != 1)) {
			itms.Add(new WizardItem() {
					id = "rs_my_turn",
					text = Helpers.Lang("result", "msg_wiz_my_turn", false),
					target = dom.turnBtn.gameObject
				});
			} else if(!data.myTurn && (!flags.ContainsKey("opt") || Convert.ToInt32(flags["opt"]) != 1)) {
				itms.Add(new WizardItem() {
					id = "rs_op_turn",
					text = Helpers.Lang("result", "msg_wiz_op_turn", false),
					target = dom.turnBtn.gameObject
				});
			}
		}
		// At most one hint is queued, and ShowWizard is called only when one was.
		if(itms.Count > 0) Helpers.ShowWizard(itms);
	}
	void HighlightMe () {
		if(!data.myGame) return;
		// Picks the viewer's own panel: the home side for the host, the away side otherwise. The
		// child lookups are by name, so renaming a child makes Find return null and GetComponent
		// throw.
		Transform usCont = data.game.host.id != data.myId ? dom.awayAvatar.transform.parent : dom.homeAvatar.transform.parent;
		Outline out1 = usCont.Find("Avatar").GetComponent<Outline>();
		Image img2 = usCont.Find("Crowns").GetComponent<Image>();
		Text txt2 = usCont.Find("Crowns/Num").GetComponent<Text>();
		Image img3 = usCont.Find("Level").GetComponent<Image>();
		Text txt3 = usCont.Find("Level/Num").GetComponent<Text>();
		Text txt1 = usCont.Find("Name").GetComponent<Text>();
		out1.effectColor = data.yellow;
		img2.color = data.yellow;
		txt2.color = data.brown;
		img3.color = data.yellow;
		txt3.color = data.brown;
		txt1.color = data.yellow;
	}
	void UpdateUsersInfo () {
		// The home side always shows the game host and the away side the game guest.
		UserData homeUser = data.game.host;
		UserData awayUser = data.game.guest;
		dom.homeCrowns.text = Helpers.NumberFormat(homeUser.param.crowns);
		dom.homeLevel.text = Helpers.NumberFormat(homeUser.param.level);
		dom.homeName.text = Helpers.Persian(homeUser.first_name);
		Helpers.Avatar(dom.homeAvatar, homeUser.photo);
		// The best-category badge is shown only for a positive id. Otherwise its whole parent
		// object is destroyed.
		if(data.game.host_best_cat > 0) {
			dom.homeBest.texture = Helpers.CatIcon(data.game.host_best_cat, true);
			dom.homeBest.SetNativeSize();
		} else
			Destroy(dom.homeBest.transform.parent.gameObject);
		// Without a real guest, the away side gets a translated placeholder name, the "-1" avatar
		// and no badge.
		if(awayUser.id > 0) {
			dom.awayCrowns.text = Helpers.NumberFormat(awayUser.param.crowns);
			dom.awayLevel.text = Helpers.NumberFormat(awayUser.param.level);
			dom.awayName.text = Helpers.Persian(awayUser.first_name);
			Helpers.Avatar(dom.awayAvatar, awayUser.photo);
			if(data.game.guest_best_cat > 0) {
				dom.awayBest.texture = Helpers.CatIcon(data.game.guest_best_cat, true);
				dom.awayBest.SetNativeSize();
			} else
				Destroy(dom.awayBest.transform.parent.gameObject);
		} else {
			dom.awayName.text = Helpers.Lang("result", "random_op", true);
			Helpers.Avatar(dom.awayAvatar, "-1");
			Destroy(dom.awayBest.transform.parent.gameObject);
		}
		// Runs after the fields are filled so the highlight colours are the last applied.
		HighlightMe();
	}
	void UpdateResult () {
		// These totals come from UpdateRounds, which must run first or they would still hold the
		// server values.
		dom.homeScoreText.text = data.game.host_corrects.ToString();
		dom.awayScoreText.text = data.game.guest_corrects.ToString();
		string gType = string.Empty;
		// Friendly takes priority over clan war, which takes priority over normal. The icon choice
		// below uses the same order.
		if(data.game.is_friendly == 1) gType = Helpers.Lang("games", "friendly_game", true);
		else if(data.game.game_clan_war_id > 0) gType = Helpers.Lang("clan", "war", true);
		else gType = Helpers.Lang("home", "multi_player", true);
		dom.gameTypeTxt.text = gType;
		if(data.game.is_friendly == 1)
			dom.gameType.transform.Find("Friendly Icon").gameObject.SetActive(true);
		else if(data.game.game_clan_war_id > 0) {
			dom.gameType.transform.Find("Clan Icon").gameObject.SetActive(true);
			// Only clan war games make the type label clickable, and the Button component is added
			// at runtime.
			dom.gameType.AddComponent<Button>().onClick.AddListener(() => { ToClanWar(data.game.game_clan_war_id); });
		} else
			dom.gameType.transform.Find("Normal Icon").gameObject.SetActive(true);
		if(data.gameFin) {
			// A winner_id matching neither player makes both flags false, which counts as a draw.
			data.homeWin = data.game.winner_id == data.game.host.id;
			data.awayWin = data.game.winner_id == data.game.guest.id;
			data.draw = !data.homeWin && !data.awayWin;
			// Surrender needs a decisive result at game status 6. Timeout is any other decisive
			// result where the current round lacks answers from the host or the guest.
			data.surr = !data.draw && data.game.game_status == 6;
			data.timeout = !data.draw && !data.surr && (data.round.round_host_answers.Count == 0 || data.round.round_guest_answers.Count == 0);
			if(!data.draw) {
				Color greenish = new Color(0f, 0.784f, 0f);
				Color redish = new Color32(216, 0, 0, 255);
				dom.homeRounds.color = Color.white;
				dom.awayRounds.color = Color.white;
				// The winner's rounds badge turns green and the loser's red. The Victory marker
				// goes on the badge opposite the winner, which also widens by 20 units.
				dom.homeRounds.transform.parent.GetComponent<Image>().color = data.homeWin ? greenish : redish;
				dom.awayRounds.transform.parent.GetComponent<Image>().color = data.awayWin ? greenish : redish;
				(data.homeWin ? dom.awayRounds : dom.homeRounds).transform.parent.Find("Victory").gameObject.SetActive(true);	
				RectTransform tp = (data.homeWin ? dom.awayRounds : dom.homeRounds).transform.parent as RectTransform;
				tp.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, tp.rect.width + 20);
			}
			if(data.surr || data.timeout) {
				// On surrender or timeout the displayed round counts are replaced by 3–0 for the
				// winner, overriding the tallies from UpdateRounds. For example, home winning by
				// timeout shows 3 against 0.
				data.game.host_rounds = data.homeWin ? 3 : 0;
				data.game.guest_rounds = data.homeWin ? 0 : 3;
				dom.victoryReason.gameObject.SetActive(true);
				dom.victoryReason.GetComponentInChildren<Text>().text = Helpers.Lang("result", data.surr ? "surrender" : "timeout", true);
				if(data.surr) {
					// A surrender enables its icon and destroys the Timeout one. A timeout leaves
					// both icons as the prefab has them.
					dom.victoryReason.Find("Surrender").gameObject.SetActive(true);
					Destroy(dom.victoryReason.Find("Timeout").gameObject);
				}
				// The reason label and the game-type label get opposite pivots and are shifted 5
				// units in opposite directions, so they sit side by side depending on the winner.
				dom.victoryReason.pivot = new Vector2(data.homeWin ? 1 : 0, dom.victoryReason.pivot.y);
				dom.victoryReason.anchoredPosition = new Vector2(dom.victoryReason.anchoredPosition.x + (data.homeWin ? -5 : 5), dom.victoryReason.anchoredPosition.y);
				RectTransform rt = dom.gameType.transform as RectTransform;
				rt.pivot = new Vector2(data.homeWin ? 0 : 1, rt.pivot.y);
				rt.anchoredPosition = new Vector2(rt.anchoredPosition.x + (data.homeWin ? 5 : -5), rt.anchoredPosition.y);
			}
		}
		dom.homeRounds.text = data.game.host_rounds.ToString();
		dom.awayRounds.text = data.game.guest_rounds.ToString();
		// Each bar gets half the mask width less 15, scaled by corrects over answered questions.
		// With a mask width of 415, barAvaW is 200, so 6 correct of 9 gives about 133.3. A zero
		// total gives width 0 and avoids dividing by zero.
		float barAvaW = (dom.barMask.rect.width-15) / 2;
		dom.homeBar.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, data.totalHomeQs > 0 ? data.game.host_corrects * barAvaW / data.totalHomeQs : 0);
		dom.awayBar.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, data.totalAwayQs > 0 ? data.game.guest_corrects * barAvaW / data.totalAwayQs : 0);
	}
	void UpdateRounds () {
		// Index 0 colours a won round tile and index 1 a lost one.
		Color[] resColors = new Color[] {
			new Color(0f, 0.38f, 0f),
			new Color(0.474f, 0f, 0f)
		};
		int rWrapSize = 0;
		// The counters are zeroed because the loop re-accumulates them from the finished rounds.
		data.game.host_corrects = 0;
		data.game.host_rounds = 0;
		data.game.guest_corrects = 0;
		data.game.guest_rounds = 0;
		// One slot per configured round, counted from 1. The last slot uses tfRoundPref, so with 6
		// rounds, slots 1–5 are normal and slot 6 is not. Slots past the played rounds stay blank.
		for(int i = 1; i <= data.roundsCount; i++) {
			RoundData rData = null;
			if(data.game.rounds.Count >= i) rData = data.game.rounds[i-1];
			GameObject roundObj = Instantiate(i >= data.roundsCount ? dom.tfRoundPref : dom.normalRoundPref, dom.roundsCont.transform, false);
			if(rData != null) {
				// In a finished game every round is forced to status 5, so all of them take the
				// scored branch below.
				if(data.gameFin) rData.round_status = 5;
				// Category text shows for type 1 rounds or once a category exists, and the "Cat
				// Alt" placeholder is removed.
				if(rData.round_type == 1 || rData.round_category.cat_id > 0) {
					if(rData.round_type == 0 && data.gameFin) {
						// Needs a non-empty round_questions list.
						rData.round_category.cat_title = rData.round_questions[0].question_cat.cat_title;
					}
					Destroy(roundObj.transform.Find("Cat Alt").gameObject);
					string catTtl = rData.round_type == 1 ? Helpers.Lang("question", "true_false", false) : rData.round_category.cat_title;
					GameObject catObj = roundObj.transform.Find("Cat").gameObject;
					Text catTxt = catObj.GetComponentInChildren<Text>();
					// The wrap width is measured once from the first labelled round and reused for
					// later rounds.
					if(rWrapSize <= 0) {
						Rect catRect = (catTxt.transform as RectTransform).rect;
						rWrapSize = Helpers.WrapSize(catRect.width, catTxt.fontSize) -3;
					}
					catTxt.text = Helpers.PersianWrap(catTtl, rWrapSize);
					catObj.SetActive(true);
				}
				// Right holds the game host's tiles and Left the game guest's, as the status 5
				// branch shows.
				Transform cont1 = roundObj.transform.Find("Right");
				Transform cont2 = roundObj.transform.Find("Left");
				// Status 2 shows the viewer's locally stored answers on the round host's side, and
				// only when it is the viewer's turn. The other side stays blank.
				if(rData.round_status == 2) {
					List<QuestionAnswer> answs = !data.myTurn ? null : GetAnswsFromFile(rData.round_id);
					SetQuestionsStatus(rData, rData.round_host != data.game.host.id ? cont2 : cont1, answs);
					SetQuestionsStatus(rData, rData.round_host != data.game.host.id ? cont1 : cont2, null);
				} else if(rData.round_status == 3 || rData.round_status == 4) {
					bool hostMe = rData.round_host == data.myId;
					// In type 1 rounds the viewer's server answers are used, or the local file
					// when none exist. They are drawn on the viewer's own side, and the other side
					// is left blank.
					if(rData.round_type == 1) {
						List<QuestionAnswer> answs;
						if(hostMe)
							answs = rData.round_host_answers.Count > 0 ? rData.round_host_answers : GetAnswsFromFile(rData.round_id);
						else
							answs = rData.round_guest_answers.Count > 0 ? rData.round_guest_answers : GetAnswsFromFile(rData.round_id);
						SetQuestionsStatus(rData, data.game.guest.id != data.myId ? cont1 : cont2, answs);
						SetQuestionsStatus(rData, data.game.host.id != data.myId ? cont1 : cont2, null);
					} else {
						// Otherwise the round guest's side gets local answers on the viewer's
						// turn. The round host's side shows the round host's answers only when the
						// viewer is the round host, and question marks for anyone else.
						SetQuestionsStatus(rData, rData.round_host != data.game.guest.id ? cont2 : cont1, !data.myTurn ? null : GetAnswsFromFile(rData.round_id));
						SetQuestionsStatus(rData, rData.round_host != data.game.guest.id ? cont1 : cont2, hostMe ? rData.round_host_answers : null, !hostMe);
					}
				} else if(rData.round_status == 5) {
					// Each game player's answers are drawn on their own side, mapped by whether
					// the game host hosted this round.
					SetQuestionsStatus(rData, cont1, rData.round_host != data.game.host.id ? rData.round_guest_answers : rData.round_host_answers);
					SetQuestionsStatus(rData, cont2, rData.round_host != data.game.guest.id ? rData.round_guest_answers : rData.round_host_answers);
					// Corrects are counted per round role, then converted to game host and guest
					// wins. For example, in a round hosted by the game guest with hCors 4 and
					// gCors 2, gWon is true and guest_rounds increases. A tie gives both a round
					// point.
					int hCors = rData.round_host_answers.FindAll((QuestionAnswer answ) => { return answ.correct == 1; }).Count;
					int gCors = rData.round_guest_answers.FindAll((QuestionAnswer answ) => { return answ.correct == 1; }).Count;
					bool hWon = true;
					bool gWon = true;
					if(hCors == gCors) {
						data.game.host_rounds++;
						data.game.guest_rounds++;
					} else {
						bool hBeat = hCors > gCors;
						bool gBeat = !hBeat;
						hWon = data.game.host.id == rData.round_host && hBeat || (data.game.host.id != rData.round_host && gBeat);
						gWon = data.game.guest.id == rData.round_host && hBeat || (data.game.guest.id != rData.round_host && gBeat);
						if(hWon) data.game.host_rounds++;
						if(gWon) data.game.guest_rounds++;
					}
					// Tiles are tinted only when both sides answered. On a tie both flags stay
					// true, so both turn green.
					if(rData.round_host_answers.Count > 0 && rData.round_guest_answers.Count > 0) {
						cont1.GetComponent<Image>().color = resColors[hWon ? 0 : 1];
						cont2.GetComponent<Image>().color = resColors[gWon ? 0 : 1];
					}
					// Corrects and answered counts are added per game side, feeding the scores and
					// bars in UpdateResult.
					data.game.host_corrects += rData.round_host != data.game.host.id ? gCors : hCors;
					data.game.guest_corrects += rData.round_host != data.game.host.id ? hCors : gCors;
					data.totalHomeQs += data.game.host.id != rData.round_host ? rData.round_guest_answers.Count : rData.round_host_answers.Count;
					data.totalAwayQs += data.game.host.id != rData.round_host ? rData.round_host_answers.Count : rData.round_guest_answers.Count;
				}
			}
		}
	}
	/// <summary>
	/// Flattens the stored round file into a list in the dictionary's enumeration order, and is
	/// empty when the file holds no entries.
	/// </summary>
	List<QuestionAnswer> GetAnswsFromFile (int roundId) {
		List<QuestionAnswer> answs = new List<QuestionAnswer>();
		Dictionary<string, QuestionAnswer> rFl = Helpers.ReadRoundFile(roundId);
		foreach (KeyValuePair<string, QuestionAnswer> rIt in rFl)
			answs.Add(rIt.Value);
		return answs;
	}
	/// <summary>
	/// Pairs each child tile of parent, in child order, with the answer at the same index. Tiles
	/// beyond the answers, or every tile when answers is null, get a question mark and grey colours
	/// only when quest is true, and are left untouched otherwise.
	/// </summary>
	void SetQuestionsStatus (RoundData round, Transform parent, List<QuestionAnswer> answers = null, bool quest = false) {
		Color[] statColors = new Color[] {
			new Color(0.384f, 0.411f, 0.423f), //0
			new Color(0.168f, 0.184f, 0.188f), //1
			new Color(0f, 0.784f, 0f), //2
			new Color(0f, 0.266f, 0f), //3
			new Color(0.847f, 0f, 0f), //4
			new Color(0.345f, 0f, 0f) //5
		};
		int aCount = 0;
		foreach(Transform qstTr in parent) {
			if(answers == null || aCount >= answers.Count) {
				if(quest) {
					Instantiate(dom.questionMarkPref, qstTr, false);
					qstTr.GetComponent<Image>().color = statColors[0];
					qstTr.GetComponent<Outline>().effectColor = statColors[1];
				}
			} else if(answers.Count > 0) {
				// Copies the index so the click handler keeps this tile's position instead of the
				// shared aCount, which keeps changing after the loop moves on.
				int tmp = aCount;
				QuestionAnswer answ = answers[tmp];
				RectTransform qstRect = qstTr as RectTransform;
				// A non-zero correct value uses the green pair (2 and 3), and zero uses the red
				// pair (4 and 5).
				qstTr.GetComponent<Image>().color = statColors[answ.correct != 0 ? 2 : 4];
				qstTr.GetComponent<Outline>().effectColor = statColors[answ.correct != 0 ? 3 : 5];
				qstTr.gameObject.AddComponent<Button>().onClick.AddListener(() => {
					Helpers.ClickSound();
					QuestionData qData = round.round_questions[tmp];
					string youSel = string.Empty;
					// A negative ans means no answer. In type 1 rounds 2 reads as false and any
					// other value as true. Otherwise ans is 1-based, so ans 3 maps to
					// question_answers[2], and question_correct_ans is read the same way.
					if(answ.ans < 0) youSel = Helpers.Lang("result", "msg_no_answer", false);
					else if(round.round_type == 1) youSel = Helpers.Lang("question", answ.ans != 2 ? "true" : "false", false);
					else youSel = qData.question_answers[answ.ans-1];
					string totTtip = Helpers.Lang("result", "msg_question_ttip", false).Replace("{qst}", qData.question_text).Replace("{cr}", round.round_type != 1 ? qData.question_answers[qData.question_correct_ans-1] : Helpers.Lang("question", qData.question_correct_ans != 2 ? "true" : "false", false)).Replace("{ans}", youSel);
					// Keyed by the tile's instance id, so each tile has its own tooltip.
					Helpers.Tooltip(qstRect.GetInstanceID().ToString(), qstRect, totTtip, 0.8f);
				});
			}
			aCount++;
		}
	}
	void UpdateButtons () {
		// foot1 is set only for an unfinished game and foot2 only for a finished one, so at most
		// one footer is shown.
		bool foot1 = false;
		bool foot2 = false;
		if(data.myGame) {
			// Surr
			if(data.game.guest.id <= 0)
				Destroy(dom.surrBtn);
			if(data.gameFin) {
				Destroy(dom.chatsBtn);
				dom.rematchBtnTxt.text = Helpers.Lang("question", "rematch", true);
				dom.rematchBtn.gameObject.SetActive(true);
				if(data.game.dbl_exp > 0) dom.doubleBtn.SetActive(true);
				foot2 = true;
			} else {
				foot1 = true;
				// The turn button is green and clickable only on the viewer's turn.
				dom.turnBtn.GetComponent<Image>().sprite = !data.myTurn ? dom.greyBtnSprite : dom.greenBtnSprite;
				dom.turnBtn.GetComponent<Button>().interactable = data.myTurn;
				// The countdown runs when an opponent exists or the game status is 2 or below.
				// Otherwise the button just reads as waiting.
				if(data.game.guest.id > 0 || data.game.game_status <= 2) {
					dom.turnBtn.GetComponentInChildren<Text>().text = Helpers.Lang("result", !data.myTurn ? "opponent_turn" : "my_turn", true);
					StartCoroutine(TurnCountdown());
				} else
					dom.turnBtn.GetComponentInChildren<Text>().text = Helpers.Lang("result", "waiting_for_opponent", true);
				if(data.game.chat_cnt > 0) {
					dom.chatsNum.SetActive(true);
					dom.chatsNumTxt.text = data.game.chat_cnt.ToString();
				}
			}
		} else {
			// Spectators never get chat, and for an unfinished game they see the clan war
			// description instead.
			Destroy(dom.chatsBtn);
			if(!data.gameFin) {
				dom.bottomDescTxt.alignment = TextAnchor.MiddleRight;
				dom.bottomDescTxt.fontSize = 40;
				int wrapSize = Helpers.WrapSize(dom.bottomDescTxt.rectTransform.rect.width, dom.bottomDescTxt.fontSize);
				dom.bottomDescTxt.text = Helpers.PersianWrap(Helpers.Lang("clan", "msg_war_bottom_desc", false), wrapSize);
				dom.bottomDesc.SetActive(true);
			}
		}
		if(data.gameFin) {
			dom.shareBtn.SetActive(true);
			dom.statsBtn.SetActive(true);
			foot2 = true;
		}
		if(foot1) dom.runningBtns.SetActive(true);
		else if(foot2) dom.finishedBtns.gameObject.SetActive(true);
	}
	public void DoubleXP () {
		Helpers.ClickSound();
		// When dbl_exp is 2, confirming calls SubmitDoubleXP(false), which shows the video but
		// sends no request. Any other value plays it and submits.
		if(data.game.dbl_exp == 2) {
			WindowManager.Popup(new Popup.Params() {
				type = "confirm",
				contentText = Helpers.Lang("result", "msg_double_xp_confirm", false),
				onConfirm = (GameObject popCnt) => {
					SubmitDoubleXP (false);
					return true;
				}
			});
		} else SubmitDoubleXP(true);
	}
	void SubmitDoubleXP (bool submit) {
		Helpers.ShowTapsell((int award) => {
			if(submit) {
				// A reward of zero or less counts as a skipped video, and nothing is sent.
				if(award <= 0) { // Skipped video
					Helpers.ShowMessage(Helpers.Lang("result", "msg_skipped_video", false), "error");
					return;
				}
				Helpers.InlineLoading(true);
				APIManager.CallAPI<GeneralResult>("ap_vas_action", new Dictionary<string, object>() {
					{"type", 1},
					{"code", 3},
					{"data", JsonWriter.Serialize(new Dictionary<string, object>() { {"gid", data.game.game_id} })}
				}, (res, ret) => {
					if(ret == APIRetType.Success) {
						Helpers.ShowMessage(Helpers.Lang("result", "msg_double_xp_success", false), "success");
						// Setting 2 locally routes later taps through the confirm path. Inline
						// loading is cleared on both outcomes.
						data.game.dbl_exp = 2;
					} else {
						Helpers.ShowMessage(Helpers.Lang("generic", "msg_server_error_continue", false), "error");
					}
					Helpers.InlineLoading(false);
				});
			}
		});
	}
	IEnumerator TurnCountdown () {
		// The deadline is round_wait_start plus max_round_waitlock, in the same units as
		// Helpers.CurTime. For example, 1000 + 86400 with now at 50000 leaves 37400. The label
		// updates once per second, and an already-past deadline goes straight to the popup.
		long timeEnd = (long)data.round.round_wait_start + DataManager.initData.config.max_round_waitlock;
		dom.turnCountdown.transform.parent.gameObject.SetActive(true);
		int rem = (int)(timeEnd-Helpers.CurTime());
		while(rem > 0) {
			dom.turnCountdown.text = Helpers.CountdownText(rem);
			yield return new WaitForSeconds(1);
			rem = (int)(timeEnd-Helpers.CurTime());
		}
		WindowManager.Popup(new Popup.Params() {
			type = "error",
			contentText = Helpers.Lang("result", "msg_turn_timeout", false),
			onClose = () => {
				// Closing the timeout popup leaves for the Home window.
				Helpers.ShowLoading(() => {
					WindowManager.LoadWindow("Home", null);
				});
			}
		});
	}
	public void ChatClick () {
		Helpers.ClickSound();
		Helpers.ShowLoading(() => {
			WindowManager.LoadWindow("Chat", new Dictionary<string, object>{ {"gameid", data.game.game_id} });
		});
	}
	public void PlayTurn () {
		Helpers.ClickSound();
		Helpers.ShowLoading(() => {
			// Round status 1 still needs a category, so it opens Categories. Any other status
			// opens the Question window.
			if(data.round.round_status == 1) {
				WindowManager.LoadWindow("Categories", new Dictionary<string, object>() {
					{"from_result", true},
					{"round_id", data.round.round_id},
					{"game_id", data.round.game_id},
					{"cats", data.round.round_category_options}
				});
			} else {
				WindowManager.LoadWindow("Question", new Dictionary<string, object>() {
					{"round_id", data.round.round_id}
				});
			}
		});
	}
	public void GoToProfile (bool home) {
		// Tapping the away profile does nothing while there is no opponent.
		if(!home && data.game.guest.id <= 0) return;
		Helpers.ClickSound();
		Helpers.ShowLoading(() => {
			WindowManager.LoadWindow("Profile", new Dictionary<string, object>() {
				{"uid", !home ? data.game.guest.id : data.game.host.id}
			});
		});
	}
	void ToClanWar (int warId) {
		Helpers.ClickSound();
		Helpers.ShowLoading(() => {
			WindowManager.LoadWindow("ClanWar", new Dictionary<string, object>() {
				{"war_id", warId}
			});
		});
	}
	public void Surrender () {
		Helpers.ClickSound();
		Popup.Params p = new Popup.Params();
		p.contentText = Helpers.Lang("result", "msg_confirm_surrender", false);
		p.type = "confirm";
		p.onConfirm = (GameObject cont) => {
			Helpers.ShowLoading(() => {
				APIManager.CallAPI<GeneralResult>("ap_set_surrender", new Dictionary<string, object>() {
					{"gid", data.game.game_id}
				}, (res, ret) => {
					// On success the Result window reloads for the same game. On failure loading
					// is hidden and any server text is shown.
					if(ret == APIRetType.Success)
						WindowManager.LoadWindow("Result", new Dictionary<string, object>() {
							{"game_id", data.game.game_id}
						});
					else {
						Helpers.HideLoading();
						if(res.txt != string.Empty) Helpers.ShowMessage(res.txt);
					}
				});
			});
			return true;
		};
		WindowManager.Popup(p);
	}
	public void Rematch () {
		Helpers.ClickSound();
		// The rematch goes to the other player. The button is disabled and greyed only in the
		// request's callback.
		int pid = data.game.host.id == data.myId ? data.game.guest.id : data.game.host.id;
		Helpers.SendFriendlyGameRequest(pid, () => {
			dom.rematchBtn.interactable = false;
			dom.rematchBtn.GetComponent<Image>().sprite = dom.greyBtnSprite;
		});
	}
	public void Share () {
		Helpers.ClickSound();
		Helpers.ShareScreenShot(Helpers.Lang("result", "msg_share_text", false), null);
	}
	public void Stats () {
		Helpers.ClickSound();
		Helpers.InlineLoading(true);
		// Passes the game object itself, including the counts recomputed by UpdateRounds and
		// UpdateResult.
		WindowManager.LoadWindow("GameStats", new Dictionary<string, object>(){
			{"type", "game"},
			{"game", data.game}
		});
	}
	public void ToCardsPage () {
		Helpers.ClickSound();
		Helpers.ShowLoading(() => {
			WindowManager.LoadWindow("Cards", null);
		});
	}
	public void Tooltip (string key) {
		string ttipKey = string.Empty;
		// Only "best" maps to a text, so any other key shows nothing.
		switch(key) {
			case "best":
				ttipKey = Helpers.Lang("tooltip", "best_cat", false);
			break;
		}
		if(ttipKey != string.Empty) Helpers.Tooltip(ttipKey);
	}
	public void Tootip (string key) {
		// Passes the key straight through, with no click sound or mapping.
		Helpers.GenericTooltip(key);
	}
}
}
