/*
 * Drives the clan screens end to end through Play.Run and checks what it prints. Each test gives
 * Play.Run a map from API name to reply JSON, built with R (or null), plus commands such as call,
 * click, type, toggle and wait. The output holds request lines of the form "API name {args}" and a
 * printed screen for each step. Clan, NoClan and Other build replies with Play.Reply, which edits
 * the JSON of the named API's reply. Screens cuts the output into steps, Top keeps the last popup
 * of a step, and Line forms the printed text line to look for. A few tests also read
 * Player.PlayerScreen after the run, so they depend on the scene that run leaves behind.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
	public class ClanTests
	{
		/// <summary>
		/// Path prefix of the open popup's content. Some tests swap its last content(Clone) for
		/// passPop(Clone) to reach the join password popup.
		/// </summary>
		const string Pop = "Popup/content/content/content(Clone)";
		/// <summary>
		/// Member rows in ClanMembers. With no index this is the first row, and Rows + "[k]" is row
		/// k+1, just as row + "[3]" is the fourth clan, rank 4, in the list test.
		/// </summary>
		const string Rows = "ClanMembers/listWrapper/tablePref(Clone)/adminRowPref(Clone)";


		/// <summary>
		/// Returns the ap_get_clan reply text after change has edited its JSON object.
		/// </summary>
		static string Clan (Action<JObject> change) { return Play.Reply ("ap_get_clan", change); }

		// The player without a clan.
		static string NoClan () { return Play.Reply ("ap_get_init_data", o => o["clan_id"] = 0); }

		// Another clan, with a password, seen by an outsider.
		static string Other (Action<JObject> more = null)
		{
			// Id 33 sets this clan apart from the player's own clan, which the default requests
			// fetch as cid=31.
			return Clan (o => {
				o["clan_id"] = 33;
				o["user_type"] = 0;
				o["clan_pass"] = "1234";
				o["clan_war"] = null;
				// 3725 seconds is 1:02:05. That is why OutsiderJoinsAClanWithItsPassword accepts a
				// countdown of 01:01 or 01:02 with any seconds.
				o["clan_war_timer"] = 3725;
				o["clan_creator"] = new JObject { ["id"] = 301, ["first_name"] = "" };
				// Members are renumbered 300, 301, ... in list order, so the creator id 301 above
				// names the second listed member. more runs after all of this, so it can overwrite
				// any field set here, as the full-clan case does with clan_members.
				int id = 300;
				foreach (JObject m in o["clan_members_list"])
					m["id"] = id++;
				more?.Invoke (o);
			});
		}

		// The screen printed after each command; [0] is the first one.
		static string[] Screens (string output)
		{
			// s[k] is the text after the k-th command, and s[0] is the screen before any command,
			// because Skip(1) drops what comes ahead of the first marker. For example, the list
			// test reads the result of its fifth command, a row click, as s[5]. Request lines
			// printed while the next command runs fall at the end of a step, ahead of the next
			// marker.
			return output.Split ("== DontDestroyOnLoad").Skip (1).ToArray ();
		}

		/// <summary>
		/// A printed text line is the path, two spaces, then the text in double quotes. Unlike
		/// GameReplies.Line, newlines are not escaped here.
		/// </summary>
		static string Line (string path, string text) { return path + "  \"" + text + "\""; }

		// The top popup of a screen.
		static string Top (string screen) { return screen.Substring (screen.LastIndexOf ("== Popup")); }

		/// <summary>
		/// Turns alternating arguments into API name → reply. A name given twice keeps its last
		/// reply, and an odd count throws IndexOutOfRangeException at kv[i + 1].
		/// </summary>
		static Dictionary<string, string> R (params string[] kv)
		{
			Dictionary<string, string> d = new Dictionary<string, string> ();
			for (int i = 0; i < kv.Length; i += 2)
				d[kv[i]] = kv[i + 1];
			return d;
		}

		[Fact]
		public void ClanListListsPagesSearchesAndOpensAClan ()
		{
			// row is the first clan row. pag holds the page buttons, each named by its number,
			// plus Next and Prev.
			string row = "ClanList/listWrapper/tablePref(Clone)/rowPref(Clone)", pag = "ClanList/pagination/paginationPref(Clone)/";
			// Twelve clans at eight per page (the limit=8 that is sent) make two pages. Page 1
			// shows ranks 1 to 8, and page 2, checked in s[2], starts at rank 9.
			string output = Play.Run (R ("ap_search_clan", Play.Reply ("ap_search_clan", o => o["total_clans"] = 12)),
				"call ToPage ClanList", "click " + pag + "2", "type ClanList/input  پارس ", "call Search", "click " + row + "[1]");
			string[] s = Screens (output);
			Assert.Contains ("API ap_search_clan {api_key=a1b2c3d4e5f6, search=, limit=8, page=1}", output);
			Assert.Contains (Line ("ClanList/pageTitle", Play.Fa ("فهرست کلن‌ها")), s[1]);
			Assert.Contains (Line (row + "/Rank", "1"), s[1]);
			Assert.Contains (Line (row + "/Name", Play.Fa ("شیرهای پارس")), s[1]);
			Assert.Contains (Line (row + "/Members", "6/20"), s[1]);
			Assert.Contains (Line (row + "/Stars/Text", "4,820"), s[1]);
			Assert.Contains (Line (row + "[3]/Rank", "4"), s[1]);
			// The current page prints as [button off], so this checks that page 1 is selected.
			Assert.Contains (pag + "1  [button off]", s[1]);
			Assert.Contains (Line ("ClanList/input/Label", "..." + Play.Fa ("جستجو")), s[1]);
			Assert.DoesNotContain ("noResultsText", s[1]);
			// The create button appears only in the no-clan run of
			// CreateClanFromTheListChecksTheNameAndCreates, not for the default player.
			Assert.DoesNotContain ("ClanList/createClan", s[1]);
			Assert.Contains ("search=, limit=8, page=2}", output);
			Assert.Contains (Line (row + "/Rank", "9"), s[2]);
			Assert.Contains (pag + "2  [button off]", s[2]);
			Assert.Contains ("search=پارس, limit=8, page=1}", output);
			// s[4] follows call Search, so the filtered results start again at rank 1.
			Assert.Contains (Line (row + "/Rank", "1"), s[4]);
			// row[1] is the second row. Its clan, id 32, is fetched, and s[5] shows the Clan page.
			Assert.Contains ("API ap_get_clan {api_key=a1b2c3d4e5f6, cid=32}", output);
			Assert.Contains ("== Clan", s[5]);
		}

		[Fact]
		public void ClanListPagesNineClansAndItsArrowsStepOnePage ()
		{
			string pag = "ClanList/pagination/paginationPref(Clone)/", next = "click " + pag + "Next", prev = "click " + pag + "Prev";
			// Nine clans still need a second page, so page 2 prints as an enabled button.
			string output = Play.Run (R ("ap_search_clan", Play.Reply ("ap_search_clan", o => o["total_clans"] = 9)), "call ToPage ClanList");
			Assert.Contains (pag + "2  [button]", Play.Screen (output));
			// 56 clans make seven pages of eight. From page 1, four Next steps reach page 5, two
			// Prev steps reach 3, and one more Next reaches 4. The last screen therefore marks 4
			// as current, with 3 and 5 beside it as buttons.
			output = Play.Run (R ("ap_search_clan", Play.Reply ("ap_search_clan", o => o["total_clans"] = 56)),
				"call ToPage ClanList", next, next, next, next, prev, prev, next);
			string last = Play.Screen (output);
			Assert.Contains (pag + "3  [button]", last);
			Assert.Contains (pag + "4  [button off]", last);
			Assert.Contains (pag + "5  [button]", last);
		}

		[Fact]
		public void CreateClanFromTheListChecksTheNameAndCreates ()
		{
			// NoClan leaves the player without a clan, so ClanList offers createClan. The fifteen
			// commands pick avatar 4 and close, confirm with no name, confirm the two-letter name
			// ab, then fill in name, description and password and confirm.
			string output = Play.Run (R ("ap_get_init_data", NoClan ()),
				"call ToPage ClanList", "call CreateClan", "click " + Pop + "/Avatar", "click " + Pop + "/4", "call Close", "call Close",
				"call Confirm", "call Close", "type " + Pop + "/Name/Input ab", "call Confirm", "call Close",
				"type " + Pop + "/Name/Input ستارگان شب", "type " + Pop + "/Body/Input درباره ما", "type " + Pop + "/Pass/Input 77", "call Confirm");
			string[] s = Screens (output);
			Assert.Contains (Line ("ClanList/createClan", Play.Fa ("ساخت کلن")), s[1]);
			// Pop's parentheses are escaped for the regex. The popup's Desc text must contain
			// 20000.
			Assert.Matches (Pop.Replace ("(", "\\(").Replace (")", "\\)") + "/Desc  \"[^\"]*20000", s[2]);
			Assert.DoesNotContain (Pop + "/Members", s[2]);
			Assert.DoesNotContain ("ClanSettings/content", s[2]);
			Assert.Contains (Line ("Popup/title", Play.Fa ("ساخت کلن تازه")), s[2]);
			Assert.Contains (Play.Fa ("رایگان"), Top (s[4]));
			Assert.Contains (Play.Fa ("وارد"), Top (s[7]));
			Assert.Contains (Play.Fa ("دست‌کم"), Top (s[10]));
			Assert.Contains ("3", Top (s[10]));
			Assert.Contains ("API ap_create_clan {api_key=a1b2c3d4e5f6, title=ستارگان شب, avatar=", output);
			// avatar=[123] accepts only 1, 2 or 3, so the avatar 4 picked in step 4 must not be
			// sent.
			Assert.Matches ("avatar=[123], pass=77, desc=درباره ما, flg=0}", output);
			// After creation, clan 31 is fetched, and the last step, s[15], must be the Clan page
			// with no popup left on it.
			Assert.Contains ("API ap_get_clan {api_key=a1b2c3d4e5f6, cid=31}", output);
			Assert.Contains ("== Clan", s[15]);
			Assert.DoesNotContain ("== Popup", s[15]);
		}

		[Fact]
		public void EditClanAsksForAPricedChangeAndSendsIt ()
		{
			// Path of the member-count picker. Its options are named by count, like m + "30".
			string m = "Popup/content/content/membersPop(Clone)/";
			// Steps 3–4 pick avatar 2. Steps 5–7 open the picker, tick 30 and reopen it. Step 8
			// closes it, step 9 confirms the edit and step 10 confirms the price.
			string output = Play.Run (null, "call ToPage Clan", "call Edit", "click " + Pop + "/Avatar", "click " + Pop + "/2",
				"click " + Pop + "/Members/Input", "toggle " + m + "30", "click " + Pop + "/Members/Input", "call Close", "call Confirm", "call Confirm");
			string[] s = Screens (output);
			// The edit popup starts from the clan's current values: 20 members, and the clan's
			// name already in the input.
			Assert.Contains (Line (Pop + "/Members/Input/Output", Play.Fa ("20 نفر")), s[2]);
			Assert.Contains (Pop + "/Name/Input  [input] \"شیرهای پارس\"", s[2]);
			Assert.Contains (Line (m + "30/Label", Play.Fa ("30 نفر")), s[5]);
			Assert.Contains (Line (Pop + "/Members/Input/Output", Play.Fa ("30 نفر")), s[6]);
			Assert.DoesNotContain ("membersPop(Clone)", s[6]);
			Assert.Contains (m + "30  [x]", s[7]);
			string ask = Top (s[9]);
			// In the last popup of s[9], the 2000 price must show before the ap_edit_clan request
			// line that follows it. The price prompt therefore comes before the request.
			Assert.True (ask.IndexOf ("2000") > 0 && ask.IndexOf ("2000") < ask.IndexOf ("API ap_edit_clan"));
			// pass is empty and flg=0. members=30 carries the count ticked in step 6, and avatar=2
			// the pick of step 4.
			Assert.Contains ("API ap_edit_clan {api_key=a1b2c3d4e5f6, title=شیرهای پارس, avatar=2, pass=, desc=کلن دوستانه برای علاقه‌مندان به اطلاعات عمومی. هر روز بازی کنید!, flg=0, members=30}", output);
			Assert.Contains ("== Clan", s[10]);
			Assert.DoesNotContain ("== ClanSettings", s[10]);
		}

		[Fact]
		public void EditClanWithNothingChangedJustCloses ()
		{
			// The edit is confirmed without any change, so no request may go out, and the Clan
			// page must be left with no settings page or popup above it.
			string output = Play.Run (null, "call ToPage Clan", "call Edit", "call Confirm");
			string last = Play.Screen (output);
			Assert.DoesNotContain ("ap_edit_clan", output);
			Assert.Contains ("== Clan", last);
			Assert.DoesNotContain ("== ClanSettings", last);
			Assert.DoesNotContain ("== Popup", last);
		}

		[Fact]
		public void OwnClanShowsItsFiguresTakesADonationAndKeepsItsCreator ()
		{
			// Step 2 asks for the donation (s[2] names 1000) and step 3 pays it. Step 5 tries
			// Leave, and step 7 opens the score tooltip.
			string output = Play.Run (null, "call ToPage Clan", "call Donate", "call Confirm", "call Close", "call Leave", "call Close", "call Tooltip score");
			string[] s = Screens (output);
			Assert.Contains ("API ap_get_clan {api_key=a1b2c3d4e5f6, cid=31}", output);
			Assert.Contains (Line ("Clan/clanName", Play.Fa ("شیرهای پارس")), s[1]);
			Assert.Contains (Line ("Clan/clanRank", "12"), s[1]);
			Assert.Contains (Line ("Clan/clanStars", "4820"), s[1]);
			Assert.Contains (Line ("Clan/clanWins", "37"), s[1]);
			Assert.Contains (Line ("Clan/clanCoins", "125,000"), s[1]);
			Assert.Contains (Line ("Clan/clanMemberNum", "6 / 20"), s[1]);
			Assert.Contains (Line ("Clan/members[3]/members[3]", Play.Fa ("نگار")), s[1]);
			Assert.Contains (Line ("Clan/warText", Play.Fa ("کلن در حال جنگ است.")), s[1]);
			Assert.Contains (Line ("Clan/roundsText", "1 - 1"), s[1]);
			Assert.Contains (Line ("Clan/guestName", Play.Fa ("عقاب‌های البرز")), s[1]);
			Assert.Contains (Line ("Clan/chatNum/chatNum", "3"), s[1]);
			Assert.Contains ("1000", s[2]);
			Assert.Contains ("API ap_set_clan_donation {api_key=a1b2c3d4e5f6}", output);
			// The 1000 donation moves coins from the player to the clan. The clan goes from
			// 125,000 to 126,000, and the player's default 12,500 (the Home/coins that GamesTests
			// reads) drops to 11,500.
			Assert.Contains (Line ("Clan/clanCoins", "126,000"), s[3]);
			Assert.Contains (Line ("MenuHandler/wealthCoins", "11,500"), s[3]);
			Assert.Contains (Play.Fa ("ممنون"), Top (s[3]));
			// The default player is the clan's creator, so Leave only shows a popup naming سازنده
			// and sends no ap_set_clan_kick. The member case in LeavingAndDonatingFollowTheRules
			// differs only in user_type and creator id.
			Assert.Contains (Play.Fa ("سازنده"), Top (s[5]));
			Assert.DoesNotContain ("ap_set_clan_kick", output);
			// The search starts at Tooltip/Text, so امتیاز is looked for only in the tooltip.
			Assert.Contains (Play.Fa ("امتیاز"), s[7].Substring (s[7].IndexOf ("Tooltip/Text")));
		}

		[Fact]
		public void OutsiderJoinsAClanWithItsPassword ()
		{
			// With NoClan as init data and Other as the clan, the player is an outsider of clan
			// 33. Join opens the password popup, and Confirm with the input still empty fails
			// (s[3]). After Close, 1234 is typed and confirmed.
			string output = Play.Run (R ("ap_get_init_data", NoClan (), "ap_get_clan", Other ()),
				"call ToPage Clan", "call Join", "call Confirm", "call Close", "type " + Pop.Replace ("content(Clone)", "passPop(Clone)") + "/Pass/Input 1234", "call Confirm");
			string[] s = Screens (output);
			Assert.Contains (Line ("Clan/joinText", Play.Fa ("عضویت")), s[1]);
			Assert.Contains (Line ("Clan/clansText", Play.Fa ("فهرست کلن‌ها")), s[1]);
			Assert.Matches ("Clan/countdown  \"01:0[12]:\\d\\d\"", s[1]);
			Assert.Contains (Line ("Clan/warText", Play.Fa ("زمان مانده تا جنگ بعدی")), s[1]);
			Assert.Contains (Play.Fa ("سارا") + " <color", s[1]);
			Assert.DoesNotContain ("Clan/exitText", s[1]);
			Assert.Contains (Line ("Popup/title", Play.Fa ("عضویت")), s[2]);
			Assert.Contains (Pop.Replace ("content(Clone)", "passPop(Clone)") + "/Pass/Input  [input] \"\"", s[2]);
			Assert.Contains (Pop.Replace ("content(Clone)", "passPop(Clone)") + "/Desc", s[2]);
			Assert.DoesNotContain ("Clan/passPop", s[2]);
			Assert.Contains (Play.Fa ("رمز"), Top (s[3]));
			Assert.Contains ("API ap_set_clan_join {api_key=a1b2c3d4e5f6, cid=33, pass=1234}", output);
			// The search starts at the join request, so this proves clan 33 is fetched again after
			// joining and not only when the page first opened.
			Assert.Contains ("API ap_get_clan {api_key=a1b2c3d4e5f6, cid=33}", output.Substring (output.IndexOf ("ap_set_clan_join")));
		}

		[Theory]
		[InlineData (false, "عضو")]
		[InlineData (true, "ظرفیت")]
		public void JoinIsRefusedToAMemberOfAClanAndWhenFull (bool outsider, string word)
		{
			// The default player already belongs to a clan, so Join is refused with عضو. As an
			// outsider, clan_members 20 fills the 20 places shown as 6 / 20 for the default clan,
			// and the refusal names ظرفیت.
			Dictionary<string, string> r = outsider ? R ("ap_get_init_data", NoClan (), "ap_get_clan", Other (o => o["clan_members"] = 20)) : null;
			string output = Play.Run (r, "call ToPage Clan", "call Join");
			Assert.Contains (Play.Fa (word), Top (Play.Screen (output)));
			Assert.DoesNotContain ("ap_set_clan_join", output);
		}

		[Fact]
		public void WarStartsOnlyWithEnoughReadyMembersAndCanBeCancelled ()
		{
			// Every member after the first two gets war_in 0, so too few are ready. The popup
			// names آماده and 5, and no war attempt is sent.
			string few = Clan (o => {
				o["clan_war"] = null;
				foreach (JObject m in o["clan_members_list"].Skip (2))
					m["war_in"] = 0;
			});
			string output = Play.Run (R ("ap_get_clan", few), "call ToPage Clan", "call ReadyForWar");
			Assert.Contains (Play.Fa ("آماده"), Top (Play.Screen (output)));
			Assert.Contains ("5", Top (Play.Screen (output)));
			Assert.DoesNotContain ("ap_set_clan_war_attempt", output);

			// A 5-second timer first prints as 00:0x, and an early ReadyForWar names زودتر (s[2]).
			// After wait 6 the timer has run out: warReadyText replaces the countdown. ReadyForWar
			// then asks for 500 before ap_set_clan_war_attempt, and the fetch of war 41 opens
			// ClanWar.
			output = Play.Run (R ("ap_get_clan", Clan (o => { o["clan_war"] = null; o["clan_war_timer"] = 5; })),
				"call ToPage Clan", "call ReadyForWar", "call Close", "wait 6", "call ReadyForWar", "call Confirm");
			string[] s = Screens (output);
			Assert.Matches ("Clan/countdown  \"00:0\\d\"", s[1]);
			Assert.Contains (Play.Fa ("زودتر"), Top (s[2]));
			Assert.Contains (Line ("Clan/warReadyText", Play.Fa ("آماده جنگ")), s[4]);
			Assert.DoesNotContain ("Clan/countdown", s[4]);
			Assert.DoesNotContain (Play.Fa ("زودتر"), s[5]);
			Assert.Contains ("500", Top (s[5]));
			Assert.Contains ("API ap_set_clan_war_attempt {api_key=a1b2c3d4e5f6}", output);
			Assert.Contains ("API ap_get_clan_war {api_key=a1b2c3d4e5f6, wid=41}", output);
			Assert.Contains ("== ClanWar", s[6]);

			// clan_war_status 0 on the default war gives the red cancel button. The \n in the
			// expected text means the cancel request must be followed directly by the refetch of
			// clan 31.
			output = Play.Run (R ("ap_get_clan", Clan (o => o["clan_war"]["clan_war_status"] = 0)), "call ToPage Clan", "call CancelWar");
			Assert.Contains (Line ("Clan/warRedButtonText", Play.Fa ("لغو جنگ 2 نفره")), Screens (output)[1]);
			Assert.Contains ("API ap_set_clan_war_cancelation {api_key=a1b2c3d4e5f6}\nAPI ap_get_clan {api_key=a1b2c3d4e5f6, cid=31}", output);
		}

		[Fact]
		public void LeavingAndDonatingFollowTheRules ()
		{
			// user_type 1 and creator 102 make the player an ordinary member. Leave and Confirm
			// then kick uid 1, the player, and fetch clan 31 again.
			string member = Clan (o => { o["user_type"] = 1; o["clan_creator"]["id"] = 102; });
			string output = Play.Run (R ("ap_get_clan", member), "call ToPage Clan", "call Leave", "call Confirm");
			Assert.Contains ("API ap_set_clan_kick {api_key=a1b2c3d4e5f6, uid=1}\nAPI ap_get_clan {api_key=a1b2c3d4e5f6, cid=31}", output);

			// With only the first member left, leaving is the last one out. The popup names آخرین,
			// and after the kick the clan list is searched and shown instead of the clan being
			// fetched again.
			string alone = Clan (o => o["clan_members_list"] = new JArray (o["clan_members_list"][0]));
			output = Play.Run (R ("ap_get_clan", alone), "call ToPage Clan", "call Leave", "call Confirm");
			Assert.Contains (Play.Fa ("آخرین"), Top (Screens (output)[2]));
			Assert.Contains ("API ap_set_clan_kick {api_key=a1b2c3d4e5f6, uid=1}\nAPI ap_search_clan", output);
			Assert.Contains ("== ClanList", Play.Screen (output));

			// 20000 is more than the player's coins, so Donate shows کافی and sends nothing.
			output = Play.Run (R ("ap_get_clan", Clan (o => o["default_clan_donation"] = 20000)), "call ToPage Clan", "call Donate");
			Assert.Contains (Play.Fa ("کافی"), Top (Play.Screen (output)));
			Assert.DoesNotContain ("ap_set_clan_donation", output);
		}

		[Fact]
		public void ClanMembersLetsAdminsManageMembers ()
		{
			// Step 3 toggles admin on the third row (uid 103) and step 4 toggles war on the sixth
			// (uid 108). Steps 5–6 kick the second row (uid 102). Step 7 opens the row that is
			// second after the kick, which is now uid 103.
			string output = Play.Run (null, "call ToPage Clan", "call Members", "click " + Rows + "[2]/Admin/Checkbox",
				"click " + Rows + "[5]/Game/Checkbox", "click " + Rows + "[1]/Kick/Button", "call Confirm", "click " + Rows + "[1]");
			string[] s = Screens (output);
			Assert.Contains (Line ("ClanMembers/pageTitle", Play.Fa ("اعضای کلن شیرهای پارس")), s[2]);
			Assert.Contains (Line ("ClanMembers/adminHeaders[3]", Play.Fa ("در جنگ")), s[2]);
			Assert.Contains (Line (Rows + "[1]/Donate", "9,500"), s[2]);
			// The first row has no Kick button, unlike the rows after it.
			Assert.DoesNotContain (Rows + "/Kick", s[2]);
			Assert.Contains (Line ("ClanMembers/inWarCountText", "5/5"), s[2]);
			Assert.Contains ("API ap_clan_admin_toggle {api_key=a1b2c3d4e5f6, uid=103}", output);
			Assert.Contains ("API ap_clan_warin_toggle {api_key=a1b2c3d4e5f6, uid=108}", output);
			Assert.Contains (Line ("ClanMembers/inWarCountText", "6/10"), s[4]);
			Assert.Contains ("API ap_set_clan_kick {api_key=a1b2c3d4e5f6, uid=102}", output);
			// Six members drop to 5 after the kick, and the former third row moves up to Rows[1].
			Assert.Contains (Line ("ClanMembers/membersCount", "5"), s[6]);
			Assert.Contains (Line (Rows + "[1]/Name", Play.Fa ("علی")), s[6]);
			Assert.Contains ("API ap_get_profile {api_key=a1b2c3d4e5f6, uid=103}", output);
			Assert.Contains ("== Profile", s[7]);
		}

		[Fact]
		public void ClanMembersPagesAndAFailedToggleFreesTheScreen ()
		{
			// Six added members make twelve. At eight per page, page 1 ends at Rows[7], the eighth
			// row, عضو1. Page 2 holds عضو2 onward in four rows, hence no Rows[4] there.
			string many = Clan (o => {
				JArray list = (JArray)o["clan_members_list"];
				for (int i = 0; i < 6; i++)
					list.Add (new JObject { ["id"] = 400 + i, ["first_name"] = "عضو" + i, ["war_in"] = 1, ["clan_role"] = 1 });
				o["clan_members"] = 12;
			});
			string output = Play.Run (R ("ap_get_clan", many), "call ToPage Clan", "call Members", "click ClanMembers/pagination/paginationPref(Clone)/2", "call Tooltip in_war",
				"click " + Rows + "/Kick/Button", "call Confirm");
			string[] s = Screens (output);
			Assert.Contains (Line (Rows + "[7]/Name", Play.Fa ("عضو1")), s[2]);
			Assert.Contains (Line (Rows + "/Name", Play.Fa ("عضو2")), s[3]);
			Assert.DoesNotContain (Rows + "[4]/Name", s[3]);
			// 11 is the default clan's 5 ready members, as printed in
			// ClanMembersLetsAdminsManageMembers, plus the six added with war_in 1.
			Assert.Contains (Line ("ClanMembers/inWarCountText", "11/20"), s[3]);
			Assert.Contains ("20", s[4].Substring (s[4].IndexOf ("Tooltip/Text")));
			// After the first page-2 row is kicked, s[6] must still have page 2 selected.
			Assert.Contains ("paginationPref(Clone)/2  [button off]", s[6]);

			// Both toggles get er 1 replies. Each txt shows in a popup (s[3] for the war toggle,
			// s[5] for admin).
			output = Play.Run (R ("ap_clan_admin_toggle", "{\"er\":1,\"txt\":\"no\"}", "ap_clan_warin_toggle", "{\"er\":1,\"txt\":\"nowar\"}"),
				"call ToPage Clan", "call Members", "click " + Rows + "[5]/Game/Checkbox", "call Close", "click " + Rows + "[2]/Admin/Checkbox");
			s = Screens (output);
			Assert.Contains (Line ("Popup/contentText", "nowar"), s[3]);
			Assert.Contains (Line ("Popup/contentText", "no"), s[5]);
			// The loader and the admin checkbox's first child must be inactive again after the
			// failed toggle.
			Assert.False (Player.PlayerScreen.FindPath ("Inline Loading").activeSelf);
			Assert.False (Player.PlayerScreen.FindPath (Rows + "[2]/Admin/Checkbox").transform.GetChild (0).gameObject.activeSelf);
		}

		[Fact]
		public void ClanWarShowsTheGamesAndAFinishedWarsStats ()
		{
			// Clicking Clan/game fetches war 41, and Chats then opens the clan chat from the war
			// page.
			string output = Play.Run (null, "call ToPage Clan", "click Clan/game", "call Chats");
			string[] s = Screens (output);
			string g = "ClanWar/games/gamePref(Clone)";
			Assert.Contains ("API ap_get_clan_war {api_key=a1b2c3d4e5f6, wid=41}", output);
			Assert.Contains (Line ("ClanWar/homeName", Play.Fa ("شیرهای پارس")), s[2]);
			Assert.Contains (Line ("ClanWar/awayName", Play.Fa ("عقاب‌های البرز")), s[2]);
			Assert.Contains (Line ("ClanWar/homeRounds", "1"), s[2]);
			Assert.Contains (Line ("ClanWar/awayRounds", "1"), s[2]);
			Assert.Contains (Line ("ClanWar/questionsText", "3 - 4"), s[2]);
			Assert.Contains (g + "[1]/Away  [button] \"" + Play.Fa ("پریا") + "\"", s[2]);
			Assert.Contains (Line (g + "[1]/Result/Text", "1 - 3"), s[2]);
			Assert.Contains (Line ("ClanWar/chatsNumTxt", "3"), s[2]);
			Assert.DoesNotContain ("ClanWar/gameDoneText", s[2]);
			Assert.Contains ("API ap_get_clan_chat", output);
			Assert.Contains ("== Chat", s[3]);

			// Status 2 with winner 31, the player's clan, ends the war. The done text replaces the
			// chat count.
			string fin = Play.Reply ("ap_get_clan_war", o => { o["clan_war_status"] = 2; o["clan_war_winner"] = 31; });
			// Step 3 opens the stats page and step 4 closes it back to ClanWar (s[4]). Step 5
			// fetches clan 32, the other side.
			output = Play.Run (R ("ap_get_clan_war", fin), "call ToPage Clan", "click Clan/game", "call Stats", "call Close", "call ToClan false");
			s = Screens (output);
			Assert.Contains (Line ("ClanWar/gameDoneText", Play.Fa ("جنگ تمام شد")), s[2]);
			Assert.DoesNotContain ("ClanWar/chatsNumTxt", s[2]);
			Assert.Contains (Line ("GameStats/pageTitle", Play.Fa ("آمار جنگ کلن")), s[3]);
			Assert.Contains (Line ("GameStats/awayName", Play.Fa ("عقاب‌های البرز")), s[3]);
			Assert.Contains (Line ("GameStats/stats[0]/Home", "4"), s[3]);
			Assert.Contains (Line ("GameStats/stats[0]/Away", "3"), s[3]);
			Assert.Contains (Line ("GameStats/stats[2]/Home", "35"), s[3]);
			Assert.Contains (Line ("GameStats/stats[3]/Away", "2,000"), s[3]);
			Assert.DoesNotContain ("== GameStats", s[4]);
			Assert.Contains ("== ClanWar", s[4]);
			Assert.Contains ("API ap_get_clan {api_key=a1b2c3d4e5f6, cid=32}", output);
		}

		[Fact]
		public void ClanChatListsTheMessagesAndSendsOne ()
		{
			// After SendChat, s[4] shows the message as the second right-hand bubble and the input
			// as empty.
			string output = Play.Run (null, "call ToPage Clan", "call Chats", "type Chat/input سلام بچه‌ها", "call SendChat");
			string[] s = Screens (output);
			Assert.Contains ("API ap_get_clan_chat {api_key=a1b2c3d4e5f6}", output);
			Assert.Contains (Line ("Chat/content/leftChat(Clone)/Title/Username", Play.Fa ("سارا (مدیر)")), s[2]);
			Assert.Contains (Line ("Chat/content/rightChat(Clone)/Title/Date", "1402/08/23 (02:13)"), s[2]);
			Assert.Contains (Line ("Chat/content/leftChat(Clone)[2]/Title/Username", Play.Fa ("نگار")), s[2]);
			Assert.Contains ("API ap_set_clan_chat {api_key=a1b2c3d4e5f6, msg=سلام بچه‌ها}", output);
			Assert.Contains (Line ("Chat/content/rightChat(Clone)[1]/Text", Play.Fa ("سلام بچه‌ها")), s[4]);
			Assert.Contains ("Chat/input  [input] \"\"", s[4]);
		}
	}
}
