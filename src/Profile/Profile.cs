/*
 * Declares the inspector-bound references and runtime state for a user profile scene, with no
 * behaviour of its own. Dom groups text fields, buttons, materials, sprites and popup objects
 * under inspector headers. BadgeDom pairs a label with a background image for each badge. Data
 * holds the loaded profile, several boolean flags and the selected report subject.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

namespace Profile {
	[Serializable]
	public class BadgeDom {
		public Text label;
		public RawImage bg;
	}
	
	[Serializable]
	public class Dom {
		[Header("Top User Info")]
		public Text username;
		public RawImage online;
		public Texture onlineTexture;
		public Text province;
		public Text crowns;
		public Text level;
		public GameObject report;
		public GameObject avatar;
		public GameObject avatarEdit;
		
		[Header("Middle Stats")]
		public Text totalRank;
		public Text totalRankLabel;
		public Text singleRank;
		public Text singleRankLabel;
		
		public Text totalWins;
		public Text totalWinsLabel;
		public Text singleRecord;
		public Text singleRecordLabel;
		
		public Text corrects;
		public Text correctsLabel;
		public Text friends;
		public Text friendsLabel;
		
		public GameObject clan;
		public GameObject noClan;
		public Text noClanText;
		public GameObject clanData;
		public GameObject clanIcon;
		public Text clanName;
		public Text clanLabel;
		
		public Text badgesText;
		public Text badgesLabel;
		
		public Text resultLabel;
		public GameObject result;
		
		
		[Header("Social Buttons")]
		public Material greyMaterial;
		public Sprite greyButton;
		public Sprite greenButton;
		public Button challenge;
		public Button sendHeart;
		public Button ban;
		public Button pm;
		public Button friend;
		
		public GameObject reportPop;
		public GameObject reportSubjectPop;
		public GameObject pmPopup;
		
		
		/// <summary>
		/// The sizes 2 and 3 are only initial lengths; serialized inspector values can replace
		/// them.
		/// </summary>
		public BadgeDom[] badges = new BadgeDom[2];
		public Texture[] resultIcons = new Texture[3];
	}
	
	public class Data {
		public ProfileData prf;
		
		public bool frGameRequested = false;
		public bool pmPopReady = false, reportPopReady = false, reportSubPopReady = false;
		public int actReportSubject = 1;
	}


}
