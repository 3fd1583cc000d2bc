/*
 * Holds the state and scene references for the quiz scene and the controller that drives it.
 * Record tracks the single-mode streak against the own and world records, Dom holds
 * Inspector-wired objects, and Data holds the round, question index, given answers and
 * per-question card and timer state. Control runs GetData, SetRound, the countdown, ShowQuestion,
 * Timer and Answer. The next button then walks NextQuestion and Transition until EndRound sends
 * the answers, and its API reply opens the Result window, starts another single-mode round through
 * NextRound, or ends the run in EndRun.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Pathfinding.Serialization.JsonFx;

namespace Question {

	/// <summary>
	/// The single-mode streak (current) compared with the player's own and the world record. The
	/// broken flags are only ever set to true, by UpdateRecord.
	/// </summary>
	public class Record {

		public int self;
		public int world;
		public int current;
		public bool selfBroken = false;
		public bool worldBroken = false;
	}

	[Serializable]
	public class Dom {

		/// <summary>
		/// Answer buttons keyed by their 1-based answer number. The dictionary is rebuilt by
		/// ShowQuestion for every question.
		/// </summary>
		[Header ("Answers")]
		[HideInInspector]
		public Dictionary <int, GameObject> answButtons = new Dictionary <int, GameObject> ();

		public GameObject corrAnsw;
		public Sprite corrSprite, wrongSprite;

		public GameObject timeHolder;
		public Text timeText;
		public RectTransform timeBar;
		/// <summary>
		/// Taken from timeBar in GetData.
		/// </summary>
		[HideInInspector]
		public Image timeBarImg;
		public Sprite greenButtonSprite;
		public Sprite lightGreenButtonSprite;
		public Sprite redButtonSprite;
		public Sprite yellowButtonSprite;
		public Material greyMaterial;

		public Transform answHolder;
		public GameObject answPrefab, tfAnswPrefab;

		[Header ("Question")]
		public GameObject question;
		public Text questionText;
		public Text questionIndex;
		public Text questionCategory;
		public RawImage qstCatIcon;
		public GameObject record;
		public GameObject answerStatPref;
		public CanvasGroup questionTransition;

		[Header ("Cards")]
		public Transform cards;
		public GameObject cardPref;
		public TimerCardAnim timerCard, timerCardSingle;

		[Header ("Buttons")]
		public GameObject nextButton;
		public GameObject singleButtons;

		[Header ("Stats")]
		public GameObject stats;
		public Text statsText;
		public HorizontalLayoutGroup statsWrapper;
		public Text diffText, diffNum;
		public LayoutElement correct;
		public Text corrText;
		public GameObject corrIcon;
		public GameObject wrong;
		public Text wrongText;
		public GameObject wrongIcon;

		[Header ("Countdown")]
		public RawImage countHolder;

		[Header ("Block")]
		public GameObject topBlock, botBlock;

		[Header("Sounds")]
		public AudioSource countSound;
		public AudioSource correctSound, wrongSound, timeoutSound, cardSound;

		[Header ("Save Me")]
		public GameObject savePop;
		public Text saveBtnTxt, savePrice, saveDesc;
		public GameObject saveBar;
	}

	public class Data {

		/// <summary>
		/// The round being played. It is null until the first SetRound, which is how SetRound tells
		/// the first round from later ones.
		/// </summary>
		public RoundData round;
		public RoundData nextRound = new RoundData ();
		/// <summary>
		/// 1 for single mode. It is set only in GetData and stays 0 otherwise.
		/// </summary>
		public int gameType;
		/// <summary>
		/// Null until the first ShowQuestion. EndCount relies on this.
		/// </summary>
		public QuestionData question;
		public string fileName;

		public static string filePre = "rnd";
		public int questionIdx;
		public Record record = new Record ();
		/// <summary>
		/// Answers keyed by question index. A key present means that question is answered, and
		/// Answer and UseCard stop there.
		/// </summary>
		public Dictionary <int, QuestionAnswer> roundAnswers;
		public List <int> usedCards = new List <int> ();
		/// <summary>
		/// Card settings by card id string: "v" is the price after the round's multiplier and "t"
		/// the currency.
		/// </summary>
		public Dictionary <string, Dictionary <string, int>> cards =
			new Dictionary <string, Dictionary <string, int>> ();
		public static Color disCardColor = new Color (.2f, .2f, .2f, 1);
		public int maxTime = 10;
		public int qstWrapSize;

		public int usedCard;
		/// <summary>
		/// 1 while a second-chance card is active for the current question.
		/// </summary>
		public int firstChance;
		public int expTime = 0;
		public Color initTimerColor;
		public static int freezeTime = 5;
		/// <summary>
		/// Ticks still frozen. Timer spends these before counting expTime.
		/// </summary>
		public int freezeTimer = 0;
		public long curQStartTime;

		public int sngWizStep = 5;
		public bool sngWiz = false;

		public bool savePopReady = false;
		public bool saveTimerPaused = false;
		/// <summary>
		/// True after a bought save. A later wrong answer then ends the round without offering
		/// another save.
		/// </summary>
		public bool skipped = false;
		public Coroutine saveBarCR;
	}
}

namespace Question {

	/// <summary>
	/// Plays one round: a 3-2-1 countdown, then each question with its timer and cards; sends the
	/// answers at the end. Single mode chains rounds until a wrong answer ends the run.
	/// </summary>
	public class Question : GameScene {

		[SerializeField] private Dom dom = new Dom();

		private Data data = new Data();

		/// <summary>
		/// The running Timer coroutine, so Answer can stop it. It is null when no timer runs.
		/// </summary>
		private Coroutine timerCR;

		void Start () {
			base.Start();
			// The countdown stays hidden until SetRound shows it once loading is hidden.
			dom.countHolder.gameObject.SetActive(false);
			dom.savePop.SetActive(false);
			dom.timerCard.Stop();
			dom.timerCardSingle.Stop();
			dom.nextButton.GetComponent<Button>().onClick.AddListener(NextQuestion);
			GetData();
		}

		/// <summary>
		/// Starts a single round from the round passed in the window parameters without a request.
		/// Otherwise it fetches the round by "round_id".
		/// </summary>
		void GetData () {
			Dictionary<string, object> prms = WindowManager.GetWinParams(sceneName);
			dom.timeBarImg = dom.timeBar.GetComponent<Image>();
			data.initTimerColor = dom.timeBarImg.color;
			// The question wrap size is measured once and reused for every question.
			data.qstWrapSize = Helpers.WrapSize(dom.questionText.rectTransform.rect.width, dom.questionText.fontSize);
			if (prms.ContainsKey("single")) {
				data.gameType = 1;
				data.sngWiz = !Helpers.IsWizardSeen("qs_sng_end");
				data.record.self = DataManager.initData.user.param.single_game_record;
				SetRound(prms["round"] as RoundData);
				return;
			}
			APIManager.CallAPI<RoundData>("ap_get_round", new Dictionary<string, object>() {
				{"round_id", prms["round_id"]}
			}, (res, ret) => {
				if (ret == APIRetType.Success) {
					SetRound(res as RoundData);
				} else {
					Helpers.HideLoading();
					Helpers.ShowMessage(res.txt, "error");
				}
			});
		}

		/// <summary>
		/// Resets per-round state. A later round skips the countdown and fades straight to its
		/// first question. The first round blocks input and starts the countdown, whose end reaches
		/// EndCount.
		/// </summary>
		void SetRound (RoundData round) {
			bool first = data.round == null;
			data.round = round;
			data.questionIdx = 0;
			data.fileName = round.round_id.ToString();
			data.roundAnswers = new Dictionary<int, QuestionAnswer>();
			data.maxTime = round.qtime;
			data.record.world = round.world_record;
			data.usedCards.Clear();
			dom.singleButtons.SetActive(false);
			// The record panel is shown only in single mode.
			dom.record.SetActive(data.gameType == 1);
			UpdateRecord();
			if (!first) {
				StartCoroutine(Transition());
				return;
			}
			Block(true);
			Helpers.HideLoading(() => {
				dom.countHolder.gameObject.SetActive(true);
				dom.countSound.Play();
			});
		}

		/// <summary>
		/// Called by CountAnim when the countdown animation ends.
		/// </summary>
		public void EndCount () {
			// data.question is null only before the first question, so a repeated countdown event
			// does nothing.
			if (data.question == null) ShowQuestion();
		}

		/// <summary>
		/// Rebuilds the card bar for the current question. Used cards come back each question.
		/// </summary>
		void Cards () {
			data.cards.Clear();
			foreach (Transform old in dom.cards) Destroy(old.gameObject);
			foreach (var item in DataManager.initData.config.cards) {
				var c = new Dictionary<string, int>(item.Value);
				// Prices are scaled by the round's card_mult and truncated. A "v" of 33 with a
				// card_mult of 1.5 gives 49.
				c["v"] = (int)(c["v"] * data.round.card_mult);
				data.cards.Add(item.Key, c);
			}
			foreach (int id in DataManager.initData.user.param.user_cards) {
				int cardId = id;
				// Every card id the user owns must exist in the config cards, or this lookup
				// throws.
				Dictionary<string, int> inf = data.cards[cardId.ToString()];
				GameObject card = Instantiate(dom.cardPref, dom.cards, false);
				card.name = cardId.ToString();
				card.transform.Find("Icon").GetComponent<RawImage>().texture = Helpers.Card(cardId);
				card.transform.Find("Name").GetComponent<Text>().text = Helpers.Lang("cards", "card_" + cardId);
				card.transform.Find("Price/Text").GetComponent<Text>().text = inf["v"].ToString();
				card.transform.Find("Price/Coin").gameObject.SetActive(inf["t"] != 2);
				card.transform.Find("Price/Diamond").gameObject.SetActive(inf["t"] == 2);
				card.GetComponent<Button>().onClick.AddListener(() => { UseCard(cardId, card); });
			}
		}

		void ShowQuestion () {
			QuestionData q = data.round.round_questions[data.questionIdx];
			data.question = q;
			Cards();
			data.firstChance = 0;
			data.freezeTimer = 0;
			dom.questionText.text = Helpers.PersianWrap(q.question_text, data.qstWrapSize);
			dom.questionIndex.text = (data.questionIdx + 1) + "/" + DataManager.initData.config.game_round_questions;
			dom.questionCategory.text = data.round.round_type == 1 ? Helpers.Lang("question", "true_false") : Helpers.Persian(q.question_cat.cat_title);
			dom.qstCatIcon.texture = Helpers.CatIcon(q.question_cat.cat_id);
			foreach (GameObject old in dom.answButtons.Values) Destroy(old);
			dom.answButtons.Clear();
			// True/false rounds (round_type 1) always get two buttons: 1 is "true" and 2 is
			// "false".
			bool tf = data.round.round_type == 1;
			int count = tf ? 2 : q.question_answers.Count;
			for (int i = 1; i <= count; i++) {
				// The answer number is copied so each button's handler keeps its own value. The
				// for variable would be count + 1 by the time of a click.
				int ans = i;
				GameObject btn = Instantiate(tf ? dom.tfAnswPrefab : dom.answPrefab, dom.answHolder, false);
				btn.GetComponentInChildren<Text>().text = tf ? Helpers.Lang("question", ans != 2 ? "true" : "false") : Helpers.Persian(q.question_answers[ans - 1]);
				btn.GetComponent<Button>().onClick.AddListener(() => { Answer(ans); });
				dom.answButtons.Add(ans, btn);
			}
			dom.corrAnsw.SetActive(false);
			dom.stats.SetActive(false);
			dom.nextButton.SetActive(false);
			dom.timeHolder.SetActive(true);
			Block(false);
			// The start time lets Answer record how long the answer took.
			data.curQStartTime = Helpers.CurTime();
			timerCR = StartCoroutine(Timer());
		}

		IEnumerator Timer () {
			data.expTime = 0;
			UpdateTimer();
			// A tick first spends a frozen tick and only then counts time. With a maxTime of 10
			// and a freeze card, the question can last 15 seconds.
			while (data.expTime < data.maxTime) {
				yield return new WaitForSeconds(1);
				if (data.freezeTimer > 0) data.freezeTimer--;
				else data.expTime++;
				UpdateTimer();
			}
			timerCR = null;
			dom.timeoutSound.Play();
			// Running out of time counts as answer -1.
			Answer(-1);
		}

		void UpdateTimer () {
			int left = data.maxTime - data.expTime;
			dom.timeText.text = left.ToString();
			dom.timeBar.localScale = new Vector3((float)left / data.maxTime, 1, 1);
			// The last three ticks turn the bar red. With a maxTime of 10 and an expTime of 7, the
			// bar is at 0.3 scale and red.
			dom.timeBarImg.color = left > 3 ? data.initTimerColor : Color.red;
		}

		/// <summary>
		/// ans is 1-based; -1 is a timeout. A second-chance card turns the first wrong pick into a
		/// disabled red button.
		/// </summary>
		void Answer (int ans) {
			// Stops a second answer for the same question, such as a timeout racing a click.
			if (data.roundAnswers.ContainsKey(data.questionIdx)) return;
			QuestionData q = data.question;
			bool correct = ans == q.question_correct_ans;
			// A wrong pick with second chance active uses up the card and disables that button. It
			// returns before the timer is stopped, so the clock keeps running.
			if (ans > 0 && !correct && data.firstChance == 1) {
				data.firstChance = 0;
				dom.wrongSound.Play();
				dom.answButtons[ans].GetComponent<Image>().sprite = dom.redButtonSprite;
				dom.answButtons[ans].GetComponent<Button>().interactable = false;
				return;
			}
			if (timerCR != null) StopCoroutine(timerCR);
			timerCR = null;
			(data.gameType == 1 ? dom.timerCardSingle : dom.timerCard).Stop();
			// The answer is stored before the UI changes; from here on, cards and further answers
			// are refused.
			data.roundAnswers.Add(data.questionIdx, new QuestionAnswer() {
				qid = q.question_id,
				ans = ans,
				time = (int)(Helpers.CurTime() - data.curQStartTime),
				correct = correct ? 1 : 0
			});
			foreach (var item in dom.answButtons) {
				item.Value.GetComponent<Button>().interactable = false;
				if (item.Key == q.question_correct_ans) item.Value.GetComponent<Image>().sprite = dom.greenButtonSprite;
				else if (item.Key == ans) item.Value.GetComponent<Image>().sprite = dom.redButtonSprite;
			}
			// Only real picks play a result sound; a timeout already played the timeout sound.
			if (ans > 0) (correct ? dom.correctSound : dom.wrongSound).Play();
			dom.corrAnsw.GetComponent<Image>().sprite = correct ? dom.corrSprite : dom.wrongSprite;
			dom.corrAnsw.SetActive(true);
			AnswerStats();
			Stats();
			// In single mode a correct answer extends the streak. A first wrong answer offers the
			// save popup, and a wrong answer after a save ends the round.
			if (data.gameType == 1) {
				if (correct) {
					data.record.current++;
					UpdateRecord();
				} else if (!data.skipped) {
					SavePop();
					return;
				} else {
					EndRound(false);
					return;
				}
			}
			dom.nextButton.SetActive(true);
		}

		void AnswerStats () {
			foreach (var item in dom.answButtons) {
				bool shown = false;
				// A stat already added, found by the prefab's name, is skipped, so card 4 followed
				// by an answer adds no duplicates.
				foreach (Transform k in item.Value.transform) shown |= k.name == dom.answerStatPref.name;
				if (shown) continue;
				int freq = 0;
				// Keys are answer numbers as strings; a missing key shows 0%.
				data.question.question_ans_freq.TryGetValue(item.Key.ToString(), out freq);
				GameObject stat = Instantiate(dom.answerStatPref, item.Value.transform, false);
				stat.name = dom.answerStatPref.name;
				stat.GetComponentInChildren<Text>().text = freq + "%";
			}
		}

		void Stats () {
			QuestionData q = data.question;
			int wrong = q.question_views - q.question_right_answers;
			dom.statsText.text = Helpers.Lang("question", "stats");
			dom.diffText.text = Helpers.Lang("question", "hardness");
			dom.diffNum.text = q.question_hardness + "%";
			// The two bars share width by flexibleWidth. With 80 views and 60 right answers, the
			// correct bar is three times the wrong one's 20.
			dom.correct.flexibleWidth = q.question_right_answers;
			dom.corrText.text = q.question_right_answers.ToString();
			dom.corrIcon.SetActive(q.question_right_answers > 0);
			dom.wrong.GetComponent<LayoutElement>().flexibleWidth = wrong;
			dom.wrongText.text = wrong.ToString();
			dom.wrongIcon.SetActive(wrong > 0);
			dom.stats.SetActive(true);
		}

		/// <summary>
		/// Cards: 1 removes wrong answers but two, 2 freezes the timer, 3 gives a second chance,
		/// 4 shows the other players' answers. Each is usable once a question and costs its "v" in
		/// coins ("t" 1) or diamonds ("t" 2).
		/// </summary>
		void UseCard (int cardId, GameObject card) {
			Helpers.ClickSound();
			// Cards do nothing before the first question or once it is answered.
			if (data.question == null || data.roundAnswers.ContainsKey(data.questionIdx)) return;
			Dictionary<string, int> inf = data.cards[cardId.ToString()];
			UserParamsData user = DataManager.initData.user.param;
			bool diam = inf["t"] == 2;
			if ((diam ? user.diamonds : user.money) < inf["v"]) {
				Helpers.LowWealth(diam ? "diamond" : "coin");
				return;
			}
			if (cardId == 1) {
				// Disables wrong answers until only two remain usable. With four answers and
				// answer 3 correct, 1 and 2 are disabled. A true/false round loses none.
				int remove = dom.answButtons.Count - 2;
				foreach (var item in dom.answButtons) {
					if (remove <= 0) break;
					if (item.Key == data.question.question_correct_ans) continue;
					item.Value.GetComponent<Button>().interactable = false;
					item.Value.GetComponent<Image>().material = dom.greyMaterial;
					remove--;
				}
			} else if (cardId == 2) {
				// The freeze sets, and does not add to, the frozen ticks.
				data.freezeTimer = Data.freezeTime;
				(data.gameType == 1 ? dom.timerCardSingle : dom.timerCard).Play(Data.freezeTime);
			} else if (cardId == 3) {
				data.firstChance = 1;
			} else if (cardId == 4) {
				AnswerStats();
			}
			data.usedCards.Add(cardId);
			dom.cardSound.Play();
			card.GetComponent<Button>().interactable = false;
			card.GetComponent<Image>().color = Data.disCardColor;
			card.transform.Find("Icon").GetComponent<RawImage>().material = dom.greyMaterial;
			// The new totals are passed after subtracting the price from the matching currency
			// only.
			Helpers.UpdateWealth(new Dictionary<string, int>() {
				{"coin", user.money - (diam ? 0 : inf["v"])},
				{"diamond", user.diamonds - (diam ? inf["v"] : 0)}
			});
		}

		void NextQuestion () {
			Helpers.ClickSound();
			dom.nextButton.SetActive(false);
			// After the last question the round ends. With five questions, index 4 gives 5 >= 5.
			if (data.questionIdx + 1 >= data.round.round_questions.Count) {
				EndRound(true);
				return;
			}
			data.questionIdx++;
			StartCoroutine(Transition());
		}

		IEnumerator Transition () {
			Block(true);
			// The question fades out over about 0.3 s, changes while invisible, then fades back
			// in.
			for (float a = 1; a > 0; a -= Time.deltaTime / 0.3f) {
				dom.questionTransition.alpha = a;
				yield return null;
			}
			ShowQuestion();
			for (float a = 0; a < 1; a += Time.deltaTime / 0.3f) {
				dom.questionTransition.alpha = a;
				yield return null;
			}
			// Alpha is forced to 1 because the fade loop stops short of it.
			dom.questionTransition.alpha = 1;
		}

		void Block (bool on) {
			dom.topBlock.SetActive(on);
			dom.botBlock.SetActive(on);
		}

		void UpdateRecord () {
			Record r = data.record;
			if (r.current > r.self) r.selfBroken = true;
			if (r.current > r.world) r.worldBroken = true;
			dom.record.transform.Find("Current").GetComponent<Text>().text = r.current.ToString();
			// Own and world values show the higher of the record and the current streak. A self
			// record of 12 and a streak of 13 shows 13 and sets selfBroken.
			dom.record.transform.Find("Self").GetComponent<Text>().text = Mathf.Max(r.self, r.current).ToString();
			dom.record.transform.Find("World").GetComponent<Text>().text = Mathf.Max(r.world, r.current).ToString();
		}

		/* Save me: a wrong answer in single mode may be bought back once a run for skip_price diamonds. */

		void SavePop () {
			dom.saveBtnTxt.text = Helpers.Lang("question", "save_me");
			dom.savePrice.text = data.round.skip_price.ToString();
			dom.saveDesc.text = Helpers.Lang("question", "msg_save_desc");
			dom.savePop.SetActive(true);
			data.savePopReady = true;
			// The popup closes by itself when SaveBar runs out.
			data.saveBarCR = StartCoroutine(SaveBar());
		}

		IEnumerator SaveBar () {
			RectTransform bar = dom.saveBar.transform as RectTransform;
			float left = 5;
			while (left > 0) {
				yield return null;
				// The five seconds only count down while not paused; with 2.5 s left the bar is at
				// half scale.
				if (!data.saveTimerPaused) left -= Time.deltaTime;
				bar.localScale = new Vector3(left / 5, 1, 1);
			}
			data.saveBarCR = null;
			SaveDone(false);
		}

		public void SaveMe () {
			Helpers.ClickSound();
			// Presses are ignored while the save popup is not open.
			if (!data.savePopReady) return;
			UserParamsData user = DataManager.initData.user.param;
			if (user.diamonds < data.round.skip_price) {
				data.saveTimerPaused = true;
				// Without enough diamonds the bar pauses during the low-wealth flow and resumes
				// when it returns, whether or not anything was bought.
				Helpers.LowWealth("diamond", (tab, bought) => { data.saveTimerPaused = false; });
				return;
			}
			Helpers.UpdateWealth(new Dictionary<string, int>() {
				{"coin", user.money},
				{"diamond", user.diamonds - data.round.skip_price}
			});
			// The server learns of the save through the "skip" flag that EndRound sends.
			SaveDone(true);
		}

		public void SaveCancel () {
			Helpers.ClickSound();
			if (data.savePopReady) SaveDone(false);
		}

		/// <summary>
		/// Closes the save popup. A save lets the run continue with the already recorded wrong
		/// answer; declining ends the round.
		/// </summary>
		void SaveDone (bool saved) {
			data.savePopReady = false;
			data.saveTimerPaused = false;
			if (data.saveBarCR != null) StopCoroutine(data.saveBarCR);
			data.saveBarCR = null;
			dom.savePop.SetActive(false);
			data.skipped = saved;
			if (saved) dom.nextButton.SetActive(true);
			else EndRound(false);
		}

		/* End of a round */

		/// <summary>
		/// alive: in single mode, whether the run goes on with a next round.
		/// </summary>
		void EndRound (bool alive) {
			List<QuestionAnswer> answers = new List<QuestionAnswer>(data.roundAnswers.Values);
			// The answers are also written to a local file named "rnd" plus the round id.
			Helpers.SaveFile(Data.filePre + data.fileName, JsonWriter.Serialize(answers));
			Helpers.InlineLoading();
			APIManager.CallAPI<GeneralResult>("ap_set_round_answers", new Dictionary<string, object>() {
				{"round_id", data.round.round_id},
				{"answers", JsonWriter.Serialize(answers)},
				{"cards", JsonWriter.Serialize(data.usedCards)},
				{"skip", data.skipped ? 1 : 0}
			}, (res, ret) => {
				Helpers.InlineLoading(false);
				// On failure only the message is shown and the scene stays as it is.
				if (ret != APIRetType.Success) {
					Helpers.ShowMessage(res.txt, "error");
				} else if (data.gameType != 1) {
					Helpers.ShowLoading(() => {
						WindowManager.LoadWindow("Result", new Dictionary<string, object>() { {"game_id", data.round.game_id} });
					});
				} else if (alive) {
					NextRound();
				} else {
					EndRun();
				}
			});
		}

		void NextRound () {
			// A new round allows a new save.
			data.skipped = false;
			Helpers.InlineLoading();
			// Joins another single-mode round. SetRound sees a previous round and fades to it
			// without a countdown.
			APIManager.CallAPI<RoundData>("ap_set_singleplayer_join", null, (res, ret) => {
				Helpers.InlineLoading(false);
				if (ret == APIRetType.Success) {
					data.nextRound = res as RoundData;
					SetRound(data.nextRound);
				} else {
					Helpers.ShowMessage(res.txt, "error");
					EndRun();
				}
			});
		}

		void EndRun () {
			// A broken own record updates the cached user record and shows the world or own record
			// message.
			if (data.record.selfBroken) {
				DataManager.initData.user.param.single_game_record = data.record.current;
				Helpers.ShowMessage(Helpers.Lang("question", data.record.worldBroken ? "msg_world_record" : "msg_self_record", false), "success");
			}
			dom.timeHolder.SetActive(false);
			dom.singleButtons.SetActive(true);
			// The end-of-run wizard is shown at most once, and only if it was unseen when the
			// scene opened.
			if (data.sngWiz) {
				data.sngWiz = false;
				Helpers.ShowWizard(new List<WizardItem>() {
					new WizardItem() { id = "qs_sng_end", text = Helpers.Lang("question", "msg_wiz_sng_end", false), target = dom.singleButtons }
				});
			}
		}

		/* Single mode buttons */

		public void PlayAgain () {
			Helpers.ClickSound();
			Helpers.StartSingleplayerGame();
		}

		public void ToHome () {
			Helpers.ClickSound();
			Helpers.ShowLoading(() => {
				WindowManager.LoadWindow("Home");
			});
		}
	}
}
