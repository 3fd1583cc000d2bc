/*
 * Fills the game-stats window from the parameters that WindowManager holds under this window's
 * scene name. The "type" parameter picks the layout. "clan" shows a clan war with four figure rows
 * and hides the fifth row and the rounds list. Any other value shows a single game with five
 * figure rows, plus one instantiated row per round. Both paths write into the inspector-wired Dom
 * through SetStat, and Close plays the click and closes the top window.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace GameStats
{
	[Serializable]
	public class Dom
	{
		public Text pageTitle;

		[Header("Sides")]
		public GameObject homeAvatar;
		public Text homeName;
		public GameObject awayAvatar;
		public Text awayName;

		/// <summary>
		/// One row per figure, each with the children "Label", "Home" and "Away".
		/// </summary>
		[Header("Stats")]
		public GameObject[] stats = new GameObject[5];

		/// <summary>
		/// Round rows have the children "Num", "Home" and "Away".
		/// </summary>
		[Header("Rounds")]
		public GameObject rounds;
		public Text roundsTitle;
		public Transform roundsCont;
		public GameObject roundPref;
	}

	public class Data
	{
		public string type;
		public GameData game;
		public ClanWarData war;
	}

	/// <summary>
	/// Figures of a game or of a clan war, handed over by the window under it; host on the home side.
	/// </summary>
	public class GameStats : GameScene
	{
		[SerializeField]
		private Dom dom = new Dom();
		private Data data = new Data();

		void Start()
		{
			// base.Start has to run first because it sets sceneName, which GetData uses as the key
			// to read the params.
			base.Start();
			GetData();
		}

		private void GetData()
		{
			Dictionary<string, object> prms = WindowManager.GetWinParams(sceneName);
			// Only "clan" selects the war layout; any other type string goes to the game layout.
			data.type = (string)prms["type"];
			if(data.type == "clan")
			{
				data.war = prms["game"] as ClanWarData;
				SetClan();
			}
			else
			{
				data.game = prms["game"] as GameData;
				SetGame();
			}
			// The inline loader is hidden only after every row has been filled.
			Helpers.InlineLoading(false);
		}

		private void SetGame()
		{
			GameData game = data.game;
			dom.pageTitle.text = Helpers.Lang("stats", "game_title", true);
			dom.homeName.text = Helpers.Persian(game.host.first_name);
			Helpers.Avatar(dom.homeAvatar, game.host.photo);
			// A guest id of 0 or less means no opponent joined, so the away side shows the
			// random-opponent label and avatar "-1".
			if(game.guest.id > 0)
			{
				dom.awayName.text = Helpers.Persian(game.guest.first_name);
				Helpers.Avatar(dom.awayAvatar, game.guest.photo);
			}
			else
			{
				dom.awayName.text = Helpers.Lang("result", "random_op", true);
				Helpers.Avatar(dom.awayAvatar, "-1");
			}

			SetStat(0, Helpers.Lang("stats", "rounds", true), game.host_rounds, game.guest_rounds);
			SetStat(1, Helpers.Lang("profile", "corrects", true), game.host_corrects, game.guest_corrects);
			SetStat(2, Helpers.Lang("generic", "crown", true), game.host_crowns, game.guest_crowns);
			SetStat(3, Helpers.Lang("generic", "coin", true), game.host_money, game.guest_money);
			SetStat(4, Helpers.Lang("generic", "experience", true), game.host_xp, game.guest_xp);

			dom.roundsTitle.text = Helpers.Lang("stats", "round_scores", true);
			for(int i = 0; i < game.rounds.Count; i++)
			{
				RoundData round = game.rounds[i];
				Transform row = Instantiate(dom.roundPref, dom.roundsCont, false).transform;
				// round_host may be either player, so the scores are mapped to the sides by id.
				bool hostFirst = round.round_host == game.host.id;
				// Num is 1-based, so the first entry of game.rounds shows "1".
				row.Find("Num").GetComponent<Text>().text = (i + 1).ToString();
				// Example: if the guest hosted a round and scored 5 against the host's 3,
				// round_host differs from game.host.id, so Home shows 3 and Away shows 5.
				row.Find("Home").GetComponent<Text>().text = (hostFirst ? round.round_host_score : round.round_guest_score).ToString();
				row.Find("Away").GetComponent<Text>().text = (hostFirst ? round.round_guest_score : round.round_host_score).ToString();
			}
		}

		private void SetClan()
		{
			ClanWarData war = data.war;
			dom.pageTitle.text = Helpers.Lang("stats", "war_title", true);
			dom.homeName.text = Helpers.Persian(war.clan_host.clan_title);
			Helpers.Avatar(dom.homeAvatar, war.clan_host.clan_photo, true);
			dom.awayName.text = Helpers.Persian(war.clan_guest.clan_title);
			Helpers.Avatar(dom.awayAvatar, war.clan_guest.clan_photo, true);

			SetStat(0, Helpers.Lang("stats", "score", true), war.clan_host_score, war.clan_guest_score);
			SetStat(1, Helpers.Lang("stats", "rounds", true), war.clan_host_rounds, war.clan_guest_rounds);
			SetStat(2, Helpers.Lang("stats", "stars", true), war.clan_host_stars, war.clan_guest_stars);
			SetStat(3, Helpers.Lang("generic", "coin", true), war.clan_host_money, war.clan_guest_money);
			// A war fills only rows 0 to 3, so the fifth row and the per-round section are hidden.
			dom.stats[4].SetActive(false);
			dom.rounds.SetActive(false);
		}

		/// <summary>
		/// index picks the row in dom.stats, 0 to 4. Values get invariant thousands separators, so
		/// 12345 shows as "12,345".
		/// </summary>
		private void SetStat(int index, string label, int home, int away)
		{
			Transform row = dom.stats[index].transform;
			row.Find("Label").GetComponent<Text>().text = label;
			row.Find("Home").GetComponent<Text>().text = Helpers.NumberFormat(home);
			row.Find("Away").GetComponent<Text>().text = Helpers.NumberFormat(away);
		}

		public void Close()
		{
			Helpers.ClickSound();
			WindowManager.CloseTopWindow();
		}
	}
}
