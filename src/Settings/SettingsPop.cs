/*
 * Declares the inspector-wired references for a settings popup, grouped as Personal, Security,
 * Invite and Footer. It also defines SubmitData, a plain container of profile and preference
 * fields.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Settings {
	[System.Serializable]
	public class Dom{
		public GameObject tabs, contents;

		/// <summary>
		/// Header only groups the following fields in the inspector.
		/// </summary>
		[Header("Personal")]
		public Text avatarLabel;
		public GameObject avatar;
		public InputField nameInput, usernameInput;
		public Text usernameDesc;
		public Text provinceLabel, provinceValue;
		public Text sexLabel, sexValue;
		public Text soundLabel;
		public ToggleHandler soundToggle;
		public Text soundDesc;
		public Text musicLabel;
		public ToggleHandler musicToggle;
		public Text musicDesc;
		public GameObject provincesPopup, sexPopup;

		[Header("Security")]
		public InputField emailInput;
		public InputField passInput;
		public Text passDesc;
		public Text pmLabel;
		public Text pmValue;
		public Text frLabel;
		public ToggleHandler frToggle;
		public GameObject pmPopup;

		[Header("Invite")]
		public InputField codeInput;
		public Text codeDesc;
		public Text inviterLabel, inviterDesc;
		public Text inviteDesc, inviteLabel, friendsLabel;

		[Header("Footer")]
		public Text submitButton, resetButton;
		public Text version;
		public Sprite greenButton, greyButton, redButton;
	}

	/// <summary>
	/// fr, snd and msc start at 1 and inviter starts empty; the other fields keep type defaults
	/// until filled.
	/// </summary>
	public class SubmitData {
		public string first_name, province;
		public int sex;
		public string email;
		public int pm;
		public string password;
		public int fr = 1, snd = 1, msc = 1;
		public string inviter = string.Empty;
	}
}
