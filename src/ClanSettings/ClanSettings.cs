/*
 * Declares two holders for the clan settings screen. Dom is marked serializable so the editor can
 * fill its UI references, such as the name, about and password input fields. Data is plain state
 * with an edit flag, a clan, the chosen avatar (empty by default), the avatar list and several
 * integer settings.
 */
using UnityEngine;
using UnityEngine.UI;
using Pathfinding.Serialization.JsonFx;

namespace ClanSettings {
	[System.Serializable]
	public class Dom {
		public RectTransform content;
		public GameObject avatar;
		public Text avatarLabel;
		public InputField name;
		public Text nameLabel;
		public GameObject nameDesc;
		public Text nameDescText;
		public InputField about;
		public Text aboutText;
		public GameObject members;
		public Text membersText;
		public Text membersLabel;
		public Text membersDesc;
		public Transform membersPop;
		public InputField pass;
		public Text passLabel;
		public Text passDesc;
		public Text desc;
	}

	public class Data {
		public bool edit;
		public ClanData clan;
		public string avatar = string.Empty;
		public AvatarData[] avatars;
		public int maxUsers;
		public bool membersPopReady;
		public string memberLang;
		public int createCost;
		public int nameMin;
	}
}
