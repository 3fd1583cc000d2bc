using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Question {

	/// <summary>
	/// Self, world and current scores; the broken flags mark records beaten.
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

		[Header ("Answers")]
		[HideInInspector]
		public Dictionary <int, GameObject> answButtons = new Dictionary <int, GameObject> ();

		public GameObject corrAnsw;
		public Sprite corrSprite, wrongSprite;

		public GameObject timeHolder;
		public Text timeText;
		public RectTransform timeBar;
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

	/// <summary>
	/// Runtime state of the question screen. The static members are shared by every instance.
	/// </summary>
	public class Data {

		public RoundData round;
		public RoundData nextRound = new RoundData ();
		public int gameType;
		public QuestionData question;
		public string fileName;

		public static string filePre = "rnd";
		public int questionIdx;
		public Record record = new Record ();
		public Dictionary <int, QuestionAnswer> roundAnswers;
		public List <int> usedCards = new List <int> ();
		public Dictionary <string, Dictionary <string, int>> cards =
			new Dictionary <string, Dictionary <string, int>> ();
		public static Color disCardColor = new Color (.2f, .2f, .2f, 1);
		public int maxTime = 10;
		public int qstWrapSize;

		public int usedCard;
		public int firstChance;
		public int expTime = 0;
		public Color initTimerColor;
		/// <summary>
		/// Shared by every instance, so changing it changes all of them.
		/// </summary>
		public static int freezeTime = 5;
		public int freezeTimer = 0;
		public long curQStartTime;

		public int sngWizStep = 5;
		public bool sngWiz = false;

		public bool savePopReady = false;
		public bool saveTimerPaused = false;
		public bool skipped = false;
		public Coroutine saveBarCR;
	}
}
