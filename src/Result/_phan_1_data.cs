/*
 * Declares the containers for the Result scene: Data holds match state and computed flags, and Dom
 * holds the scene object references set in the Inspector.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Result {
	/// <summary>
	/// Plain runtime state with no serialization attribute, so none of it is saved with the scene.
	/// </summary>
	public class Data {
		public bool gameFin, myGame, myTurn;
		public int myId, roundsCount, totalHomeQs, totalAwayQs;
		public GameData game;
		public RoundData round;
		public bool surr, timeout, draw, homeWin, awayWin;
		/// <summary>
		/// The colour channels are floats from 0 to 1, with alpha 1 meaning fully opaque.
		/// </summary>
		public  Color brown = new Color(0.215f, 0.098f, 0f, 1f);
		public  Color yellow = new Color(1f, 0.815f, 0f, 1f);
	}


	/// <summary>
	/// Serializable lets Unity save and edit these references when a component holds a Dom field.
	/// The Header attributes only group them in the Inspector.
	/// </summary>
	[System.Serializable]
	public class Dom {
		[Header("Users Info")]
		public GameObject homeAvatar;
		public Text homeCrowns, homeLevel, homeName;
		public RawImage homeBest;
		public GameObject awayAvatar;
		public Text awayCrowns, awayLevel, awayName;
		public RawImage awayBest;

		[Header("Result")]
		public Text homeScoreText;
		public Text homeRounds;
		public Text awayScoreText;
		public Text awayRounds;
		public RectTransform barMask;
		public RectTransform homeBar;
		public RectTransform awayBar;
		public RectTransform victoryReason;
		public GameObject gameType;
		public Text gameTypeTxt;

		[Header("Rounds")]
		public GameObject roundsCont;
		public GameObject questionMarkPref;
		public GameObject normalRoundPref;
		public GameObject tfRoundPref;

		[Header("Buttons")]
		public GameObject runningBtns;
		public RectTransform finishedBtns;
		public Button rematchBtn;
		public Text rematchBtnTxt;
		public GameObject surrBtn, turnBtn;
		public Text turnCountdown;
		public GameObject shareBtn;
		public GameObject statsBtn;
		public GameObject doubleBtn;
		public Sprite greenBtnSprite, greyBtnSprite;

		public GameObject bottomDesc;
		public Text bottomDescTxt;

		public GameObject chatsBtn, chatsNum;
		public Text chatsNumTxt;
	}
}
