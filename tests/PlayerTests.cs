/*
 * Drives the Player through the friends list, profiles, the avatar picker, badges, user search,
 * the inbox, the rankings listing and the settings screen. Each test starts a fresh game through
 * Play.Run, with its own replies layered over the defaults. The output is split into one chunk per
 * screen, so chunk k is the screen after the k-th command, and a request sent by command k shows
 * at the end of chunk k-1 because its log line comes before that command's screen. Assertions
 * match element lines built by Line, the topmost popup cut out by Top, logged API calls, and after
 * a run the engine's last screen or DataManager. Tests run one at a time, since that engine state
 * is shared between them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Player;

namespace Tests
{
	// Issues 8 and 12: Friends, Profile, Avatar, Badges, SearchUser, Inbox, Listing and Settings in the Player.
	public class PlayersTests
	{
		/// <summary>
		/// Path of the first friend cell; an index such as "[1]" after a name picks the second
		/// sibling of that name, and the bare name is the first.
		/// </summary>
		const string Cell = "Friends/list/pagePrefab(Clone)/rowPrefab(Clone)/cellPrefab(Clone)";
		const string Search = "Popup/content/content/pop(Clone)/";
		const string Row = "Inbox/tableHolder/rowGroupPrefab(Clone)/rowPrefab(Clone)";
		const string Table = "Listing/list/listWrapper/tablePref(Clone)/row4Pref(Clone)";


		/// <summary>
		/// Arguments alternate key and value, so R("a", "x", "b", "y") gives {a: x, b: y}; a
		/// repeated key keeps its last value, and an odd count throws when reading the missing
		/// value.
		/// </summary>
		static Dictionary<string, string> R (params string[] kv)
		{
			Dictionary<string, string> d = new Dictionary<string, string> ();
			for (int i = 0; i < kv.Length; i += 2)
				d[kv[i]] = kv[i + 1];
			return d;
		}

		// The screen after each command; [0] is the one after the start.
		static string[] Screens (string output)
		{
			// Text before the first marker belongs to no screen and is dropped by Skip(1); any
			// request logged while a command runs sits at the end of the previous chunk.
			return output.Split ("== DontDestroyOnLoad").Skip (1).ToArray ();
		}

		/// <summary>
		/// A labelled element prints as its path, two spaces and its quoted text, which is the form
		/// looked for in the screen dump.
		/// </summary>
		static string Line (string path, string text) { return path + "  \"" + text + "\""; }

		/// <summary>
		/// Cuts from the last popup header so checks see only the popup on top; with no popup,
		/// LastIndexOf gives -1 and Substring throws.
		/// </summary>
		static string Top (string screen) { return screen.Substring (screen.LastIndexOf ("== Popup", StringComparison.Ordinal)); }

		static string Fa (string text) { return Play.Fa (text); }

		static JArray Friends (int n)
		{
			// Friends get ids from 200 up and names f0, f1 and so on, so the contents of a page
			// can be read off by name.
			return new JArray (Enumerable.Range (0, n).Select (i => new JObject { ["id"] = 200 + i, ["first_name"] = "f" + i, ["photo"] = "1", ["sex"] = 1 }));
		}

		[Fact]
		public void FriendsOwnListHasStatsAnothersHasNoneAClickOpensProfile ()
		{
			// Chunk 2 is the own list after ToFriendsPage; clicking the second cell requests
			// profile 103, logged in chunk 2, and chunk 3 is the Profile screen.
			string[] s = Screens (Play.Run (null, "call ToPage Games", "call ToFriendsPage", "click " + Cell + "[1]"));
			Assert.Contains (Line ("Friends/pageTitle", Fa ("دوستان من")), s[2]);
			Assert.Contains (Line ("Friends/points[1]", "150"), s[2]);
			Assert.Contains (Line ("Friends/coins[1]", "600"), s[2]);
			Assert.Contains (Line ("Friends/invites[1]", "2"), s[2]);
			Assert.Contains (Line ("Friends/friendsCount[1]", "3"), s[2]);
			Assert.Contains (Line (Cell + "[2]/Name", Fa ("مریم")), s[2]);
			Assert.Contains (Line ("Friends/invBtnCoins", "+300"), s[2]);
			// The list request comes from ToFriendsPage, the second command, so it is logged at
			// the end of chunk 1.
			Assert.Contains ("API ap_get_friends_list {api_key=a1b2c3d4e5f6, user_id=1}", s[1]);
			Assert.Contains ("API ap_get_profile {api_key=a1b2c3d4e5f6, uid=103}", s[2]);
			Assert.Contains ("== Profile", s[3]);

			// Opening profile 102 first makes ToFriendsPage load that user's list, requested with
			// user_id=102, titled with their name and without the own stats.
			string output = Play.Run (null, "call ToMyProfile 102", "call ToFriendsPage");
			string other = Play.Screen (output);
			Assert.Contains ("user_id=102}", output);
			Assert.Contains (Line ("Friends/pageTitle", Fa ("دوستان سارا")), other);
			Assert.Contains (Line (Cell + "/Name", Fa ("سارا")), other);
			Assert.DoesNotContain ("Friends/points", other);
		}

		[Fact]
		public void FriendsEmptyListShowsNoResultAndALongOnePages ()
		{
			// With an empty friends array the page shows only the no-result row and no cells.
			string empty = Play.Screen (Play.Run (R ("ap_get_friends_list", Play.Reply ("ap_get_friends_list", o => o["friends"] = new JArray ())),
				"call ToPage Games", "call ToFriendsPage"));
			Assert.Contains (Line ("Friends/list/pagePrefab(Clone)/noResPrefab(Clone)", Fa ("هنوز دوستی نداری.")), empty);
			Assert.DoesNotContain ("cellPrefab", empty);

			// 14 friends at four rows of three cells make 12 a page: page 1 ends with f11 in row
			// [3], cell [2], and page 2 holds f12 and f13 in its first row.
			string[] s = Screens (Play.Run (R ("ap_get_friends_list", Play.Reply ("ap_get_friends_list", o => o["friends"] = Friends (14))),
				"call ToPage Games", "call ToFriendsPage", "click Friends/pagination/paginationPref(Clone)/2"));
			Assert.Contains (Line ("Friends/list/pagePrefab(Clone)/rowPrefab(Clone)[3]/cellPrefab(Clone)[2]/Name", "f11"), s[2]);
			Assert.DoesNotContain ("f12", s[2]);
			Assert.Contains (Line (Cell + "/Name", "f12"), s[3]);
			Assert.Contains (Line (Cell + "[1]/Name", "f13"), s[3]);
			Assert.DoesNotContain ("\"f0\"", s[3]);
		}

		[Fact]
		public void ProfileOfAnotherShowsStatsAndSendsItsActions ()
		{
			string pm = "Popup/content/content/pmPopup(Clone)/";
			// The commands number 1 to 24, so s[k] is the screen after command k; the first
			// Confirm comes while title and body are still empty.
			string output = Play.Run (null, "call ToMyProfile 102",
				"call SendPM", "call Confirm", "call Close", "type " + pm + "Title سلام", "type " + pm + "Body خوبی؟", "call Confirm", "call Close",
				"call Report", "click Popup/content/content/reportPop(Clone)/Subject/Input", "toggle Popup/content/content/reportSubjectPop(Clone)/2", "type Popup/content/content/reportPop(Clone)/Body/Input بد", "call Confirm", "call Close",
				"call DonateLife", "call Confirm", "call Close", "call ToggleBlock", "call Confirm", "call ToggleFriendship", "call Confirm",
				"call ToggleFriendship", "call Close", "click Profile/result/result(Clone)");
			string[] s = Screens (output);
			Assert.Contains (Line ("Profile/username", Fa ("سارا")), s[1]);
			Assert.Contains (Line ("Profile/corrects", "1,840"), s[1]);
			Assert.Contains (Line ("Profile/clanName", Fa ("شیرهای پارس")), s[1]);
			Assert.Contains (Line ("Profile/badgesText", "4"), s[1]);
			Assert.Contains ("Profile/pm  [button]", s[1]);
			// Confirm with empty fields leaves a popup naming the title field on top.
			Assert.Contains (Fa ("عنوان"), Top (s[3]));
			// Chunks 0 to 5 hold the requests from commands 1 to 6, so no message goes out before
			// the Confirm that follows the typed title and body.
			Assert.DoesNotContain ("ap_send_message", string.Concat (s.Take (6)));
			// Subject and body are logged as typed, unshaped, while the screen shows them shaped
			// as Fa does.
			Assert.Contains ("API ap_send_message {api_key=a1b2c3d4e5f6, to_id=102, subject=سلام, body=خوبی؟}", output);
			Assert.Contains ("API ap_set_abuse {api_key=a1b2c3d4e5f6, uid=102, type=2, comment=بد}", output);
			Assert.Contains ("API ap_set_life_donation {api_key=a1b2c3d4e5f6, uid=102}", output);
			Assert.Contains ("API ap_set_block {api_key=a1b2c3d4e5f6, uid=102}", output);
			// Once blocking is confirmed, the challenge button is off.
			Assert.Contains ("Profile/challenge  [button off]", s[20]);
			// Both directions of the friendship toggle are sent, and the second toggle leaves a
			// popup about the friendship on top.
			Assert.Contains ("API ap_cancel_friendship {api_key=a1b2c3d4e5f6, uid=102}", output);
			Assert.Contains ("API ap_set_friendship {api_key=a1b2c3d4e5f6, uid=102}", output);
			Assert.Contains (Fa ("دوستی"), Top (s[22]));
			// Clicking the shared game result loads game 16 and opens the Result screen.
			Assert.Contains ("API ap_get_game {api_key=a1b2c3d4e5f6, gid=16}", output);
			Assert.Contains ("== Result", s[24]);
		}

		[Fact]
		public void ProfileWithoutDonationsLeftOffersTheShop ()
		{
			// With ld_stat 0 in the profile reply, DonateLife shows a popup in place of the
			// donation request.
			string output = Play.Run (R ("ap_get_profile", Play.Reply ("ap_get_profile", o => o["ld_stat"] = 0)), "call ToMyProfile 102", "call DonateLife");
			Assert.Contains (Fa ("هدیه"), Top (Play.Screen (output)));
			Assert.DoesNotContain ("ap_set_life_donation", output);
		}

		[Fact]
		public void AvatarFromOwnProfileLocksPricesAndPicks ()
		{
			// Marking the profile as own with user id 1 makes ToMyProfile show the player's own
			// profile, where clicking the avatar opens the picker.
			string own = Play.Reply ("ap_get_profile", o => { o["own"] = true; o["user_info"]["id"] = 1; });
			string item = "click Popup/content/content/content(Clone)/";
			string output = Play.Run (R ("ap_get_profile", own), "call ToMyProfile", "click Profile/avatar", item + "16", item + "10", "call Confirm");
			string[] s = Screens (output);
			// The ban button is off on the own profile, and the avatar list is requested by the
			// click on the avatar.
			Assert.Contains ("Profile/ban  [button off]", s[1]);
			Assert.Contains ("API ap_get_avatars", s[1]);
			// In the picker, item 13 shows price 15 and item 20 a countdown of 47 or 48 hours,
			// which the regex allows because it runs on the clock; item 2 is a button and item 7
			// is not.
			Assert.Contains (Line ("Popup/content/content/content(Clone)/13/Price", "15"), s[2]);
			Assert.Matches (@"content\(Clone\)/20/Timer/Text  ""4[78]:[0-5][0-9]:[0-5][0-9]""", s[2]);
			Assert.Contains ("Popup/content/content/content(Clone)/2  [button]", s[2]);
			Assert.DoesNotContain ("Avatar/content", s[2]);
			Assert.DoesNotContain ("content(Clone)/7  [button]", s[2]);
			// Clicking item 16 shows a tooltip with its price; clicking item 10 opens a price
			// popup, and only Confirm sends set_avatar.
			Assert.Contains ("12,000", s[3].Substring (s[3].IndexOf ("Tooltip/Text", StringComparison.Ordinal)));
			Assert.Contains ("2000", Top (s[4]));
			Assert.Contains ("API ap_set_avatar {api_key=a1b2c3d4e5f6, avatar=10}", s[4]);
			Assert.DoesNotContain ("== Avatar", s[5]);
			// The engine still holds the last screen, so the profile photo and DataManager both
			// show avatar 10.
			Assert.Equal ("10", PlayerScreen.FindPath ("Profile/avatar/Photo").GetComponent<RawImage> ().texture.name);
			Assert.Equal ("10", DataManager.initData.user.photo);

			// With the third avatar in the reply priced at 90000, the click on item 10 offers the
			// shop and sends no set_avatar.
			output = Play.Run (R ("ap_get_profile", own, "ap_get_avatars", Play.Reply ("ap_get_avatars", o => o["avatars"][2]["price"] = 90000)),
				"call ToMyProfile", "click Profile/avatar", item + "10");
			Assert.Contains (Fa ("فروشگاه"), Top (Play.Screen (output)));
			Assert.DoesNotContain ("ap_set_avatar", output);
		}

		// A failed request shows the server's error and leaves no loader up.
		[Theory]
		[InlineData ("ap_set_multiplayer_join", "call StartMultiplayerGame")]
		[InlineData ("ap_get_games_list", "call ToPage Games")]
		[InlineData ("ap_get_game", "call ToPage Games|click Games/openGamesCont/prfOpenGamesRow(Clone)")]
		[InlineData ("ap_set_surrender", "call ToPage Games|click Games/openGamesCont/prfOpenGamesRow(Clone)|call Surrender|call Confirm")]
		[InlineData ("ap_get_user_cards", "call StartMultiplayerGame|call ToCardsPage")]
		[InlineData ("ap_get_user_questions", "call ToPage Questions")]
		[InlineData ("ap_set_shop_buy", "call ToShop 1|click Popup/content/content/content/content/content/content(Clone)/1/rowPref(Clone)/121")]
		[InlineData ("ap_get_full_user", "call ToPage Settings")]
		[InlineData ("ap_get_avatars", "call ToPage Settings|call PickAvatar")]
		[InlineData ("ap_set_avatar", "call ToPage Settings|call PickAvatar|click Popup/content/content/content(Clone)/2")]
		[InlineData ("ap_get_users_lists", "call ToPage Listing")]
		[InlineData ("ap_get_user_inbox", "call ToPage Inbox")]
		[InlineData ("ap_search_clan", "call ToPage ClanList")]
		public void AScreenShowsAFailedRequestAndFreesItself (string api, string commands)
		{
			// Each case keeps its commands joined by '|' and splits them back; the named api gets
			// an error reply whose txt is the message expected in the popup.
			string screen = Play.Screen (Play.Run (R (api, "{\"er\":1,\"txt\":\"خطا\"}"), commands.Split ('|')));
			Assert.Contains (Line ("Popup/contentText", Fa ("خطا")), Top (screen));
			Assert.DoesNotContain ("Loading/Text", screen);
			// With no Inline Loading object the null-conditional yields null, which also passes
			// NotEqual(true, …).
			Assert.NotEqual (true, PlayerScreen.FindPath ("Inline Loading")?.activeSelf);
		}

		[Fact]
		public void BadgesShowTheirStateAndProgress ()
		{
			string b = "Badges/content/row(Clone)/badge(Clone)";
			string[] s = Screens (Play.Run (null, "call ToMyProfile 102", "call ToBadgesPage", "click " + b + "[1]"));
			// The title template is shaped first, then the colored, shaped name is put in place of
			// {name}.
			Assert.Contains (Line ("Badges/title", Fa ("نشان‌های {name}").Replace ("{name}", "<color=#ffd100>" + Fa ("سارا") + "</color>")), s[2]);
			Assert.Contains (Line ("Badges/num", "4"), s[2]);
			Assert.Contains (b + "  [button] \"" + Fa ("جغرافیا") + "\"", s[2]);
			// Row [1], badge [2] is the third badge in the second row.
			Assert.Contains (b.Replace ("row(Clone)", "row(Clone)[1]") + "[2]  [button] \"" + Fa ("سینما") + "\"", s[2]);
			// Clicking the second badge shows a tooltip whose text holds the progress figures 65
			// and 80.
			string tip = s[3].Substring (s[3].IndexOf ("Tooltip/Text", StringComparison.Ordinal));
			Assert.Contains ("65", tip);
			Assert.Contains ("80", tip);
		}

		[Fact]
		public void SearchUserByNameAndCodeOpensTheProfile ()
		{
			string go = "click " + Search + "Keyword/Input/Search";
			string output = Play.Run (null, "call ToPage SearchUser", go, "type " + Search + "Keyword/Input سارا", go,
				"click " + Search + "Type/Code", go, "type " + Search + "Keyword/Input 3001", go, "click " + Search + "List/TBody/Viewport/Content/rowPref(Clone)[1]");
			string[] s = Screens (output);
			// Searching with an empty keyword sends nothing: requests from commands 1 to 3 land in
			// chunks 0 to 2.
			Assert.DoesNotContain ("ap_search_users", string.Concat (s.Take (3)));
			Assert.Contains ("API ap_search_users {api_key=a1b2c3d4e5f6, st=1, sv=سارا}", s[3]);
			Assert.Contains (Line (Search + "List/TBody/Viewport/Content/rowPref(Clone)[1]/Name", Fa ("مریم")), s[4]);
			Assert.Contains (Line (Search + "List/TBody/Viewport/Content/rowPref(Clone)[1]/Crowns", "143"), s[4]);
			// The same keyword searched again by code is sent.
			Assert.Contains ("API ap_search_users {api_key=a1b2c3d4e5f6, st=2, sv=سارا}", s[5]);
			Assert.Contains ("API ap_search_users {api_key=a1b2c3d4e5f6, st=2, sv=3001}", s[7]);
			// The code search returns three rows, bare, [1] and [2]; clicking [1] requests profile
			// 104 and the Profile screen replaces the search popup.
			Assert.Contains ("rowPref(Clone)[2]", s[8]);
			Assert.DoesNotContain ("rowPref(Clone)[3]", s[8]);
			Assert.Contains ("API ap_get_profile {api_key=a1b2c3d4e5f6, uid=104}", s[8]);
			Assert.Contains ("== Profile", s[9]);
			Assert.DoesNotContain ("== SearchUser", s[9]);

			// An empty users array shows the not-found text and hides the result list.
			output = Play.Run (R ("ap_search_users", "{\"er\":0,\"txt\":\"\",\"users\":[]}"), "call ToPage SearchUser", go, "type " + Search + "Keyword/Input zz", go);
			Assert.Contains (Line (Search + "Error", Fa ("بازیکنی پیدا نشد.")), Play.Screen (output));
			Assert.False (PlayerScreen.FindPath (Search + "List").activeInHierarchy);
		}

		[Fact]
		public void InboxOpensRepliesDeletesAndSwitchesTabs ()
		{
			// Commands 1 to 11: open, read the first row, reply, close, reopen, delete, confirm,
			// open the second row, go back, and switch to tab 2.
			string output = Play.Run (null, "call ToPage Inbox", "click " + Row, "type Inbox/input ممنون", "call Reply", "call Close",
				"click " + Row, "call Delete", "call Confirm", "click " + Row + "[1]", "back", "call TabClick 2");
			string[] s = Screens (output);
			// Tab 0 shows one unread message and the menu counter 2; opening the first message
			// requests mid 9001, lowers the counter to 1 and removes the tab badge.
			Assert.Contains (Line ("Inbox/Tabs/Tab 0/Child0/Child0", "1"), s[1]);
			Assert.Contains (Line ("Inbox/Tabs/Tab 3/Child1", Fa ("پشتیبانی")), s[1]);
			Assert.Contains (Line (Row + "/Date", "1402/08/23"), s[1]);
			Assert.Contains (Line (Row + "[1]/Subject", Fa ("بازی دوستانه")), s[1]);
			Assert.Contains (Line (Row + "[9]/Subject", "---"), s[1]);
			Assert.Contains (Line ("MenuHandler/msgCount/msgCount/msgCount", "2"), s[1]);
			Assert.Contains ("API ap_get_message {api_key=a1b2c3d4e5f6, mid=9001}", s[1]);
			Assert.Contains (Line ("MenuHandler/msgCount/msgCount/msgCount", "1"), s[2]);
			Assert.DoesNotContain ("Tab 0/Child0/Child0", s[2]);
			Assert.Contains (Line ("Inbox/detMsgCont/detMsgCont/detMsgCont/detRigthMsg(Clone)/Title/Name", Fa ("منصور")), s[2]);
			Assert.Contains ("API ap_set_reply {api_key=a1b2c3d4e5f6, mid=9001, txt=ممنون}", s[3]);
			Assert.Contains ("API ap_delete_message {api_key=a1b2c3d4e5f6, mid=9001}", s[7]);
			// Confirming the delete sends it and reloads the current tab, selected=0.
			Assert.Contains ("API ap_get_user_inbox {api_key=a1b2c3d4e5f6, limit=10, selected=0}", s[7]);
			Assert.DoesNotContain ("detLeftMsg(Clone)", s[8]);
			// The second message's detail adds left-side items, and back returns to the list
			// without them.
			Assert.Contains ("detLeftMsg(Clone)", s[9]);
			Assert.DoesNotContain ("detLeftMsg(Clone)", s[10]);
			Assert.Contains ("== Inbox", s[10]);
			// TabClick 2 reloads with selected=2 and leaves tab 2 marked as current.
			Assert.Contains ("API ap_get_user_inbox {api_key=a1b2c3d4e5f6, limit=10, selected=2}", s[10]);
			Assert.Contains ("Inbox/Tabs/Tab 2  [button off]", s[11]);
		}

		[Fact]
		public void InboxPagesKeepOneBar ()
		{
			string pag = "Inbox/pagCont/pagePrefab(Clone)";
			// A section_count of 15 at nine rows a page gives two pages.
			string[] s = Screens (Play.Run (R ("ap_get_user_inbox", Play.Reply ("ap_get_user_inbox", o => o["section_count"] = 15)),
				"call ToPage Inbox", "click " + pag + "/2", "call TabClick 3"));
			// Page 1 has rows bare to [8], nine in all, and the click on page 2 asks for offset=9,
			// limit=9.
			Assert.Contains (Row + "[8]", s[1]);
			Assert.DoesNotContain (Row + "[9]", s[1]);
			Assert.Contains ("API ap_get_user_inbox {api_key=a1b2c3d4e5f6, offset=9, limit=9, selected=0}", s[1]);
			// The current page's button is off; after TabClick 3 paging starts again at page 1,
			// with no second pagination bar.
			Assert.Contains (pag + "/2  [button off]", s[2]);
			Assert.Contains (pag + "/1  [button off]", s[3]);
			Assert.DoesNotContain (pag + "[1]", s[3]);
		}

		[Fact]
		public void InboxFailedCallsShowTheErrorAndFreeTheScreen ()
		{
			// Reply and delete get error replies r1 and d1; s[4] is the screen after Reply and
			// s[7] the one after Confirm.
			string output = Play.Run (R ("ap_set_reply", "{\"er\":1,\"txt\":\"r1\"}", "ap_delete_message", "{\"er\":1,\"txt\":\"d1\"}"),
				"call ToPage Inbox", "click " + Row, "type Inbox/input ممنون", "call Reply", "call Close", "call Delete", "call Confirm");
			string[] s = Screens (output);
			Assert.Contains (Line ("Popup/contentText", "r1"), Top (s[4]));
			Assert.Contains (Line ("Popup/contentText", "d1"), Top (s[7]));
			// The loader is off after both failures, and a failed get_message then shows m1 the
			// same way.
			Assert.False (PlayerScreen.FindPath ("Inline Loading").activeSelf);
			output = Play.Run (R ("ap_get_message", "{\"er\":1,\"txt\":\"m1\"}"), "call ToPage Inbox", "click " + Row);
			Assert.Contains (Line ("Popup/contentText", "m1"), Top (Play.Screen (output)));
			Assert.False (PlayerScreen.FindPath ("Inline Loading").activeSelf);
		}

		[Fact]
		public void ListingTypesProvincesAndPages ()
		{
			string types = "toggle Popup/content/content/typesPopup(Clone)/checkboxPref(Clone)";
			// Commands 1 to 8: open, pick the second type, pick the third type, open provinces,
			// pick the fifth province, and click the second row.
			string output = Play.Run (null, "call ToPage Listing", "call TypesPopup", types + "[1]", "call TypesPopup", types + "[2]",
				"call ProvincesPopup", "toggle Popup/content/content/provincesPopup(Clone)/checkboxPref(Clone)[4]", "click " + Table + "[1]");
			string[] s = Screens (output);
			// The default table loads with limit=100 and has four columns, its fourth value with
			// thousands separators.
			Assert.Contains ("API ap_get_users_lists {api_key=a1b2c3d4e5f6, limit=100}", output);
			Assert.Contains (Line ("Listing/list/header4Pref(Clone)/TD 4", Fa ("تجربه")), s[1]);
			Assert.Contains (Line (Table + "/TD 4", "98,000"), s[1]);
			// The second type switches to three-column rows and drops the four-column header.
			Assert.Contains (Line ("Listing/typeList", Fa ("تاج")), s[3]);
			Assert.Contains (Line ("Listing/list/listWrapper/tablePref(Clone)/row3Pref(Clone)/TD 3", "143"), s[3]);
			Assert.DoesNotContain ("header4Pref", s[3]);
			Assert.Contains (Line ("Listing/provincesList/provincesList", Fa ("تهران")), s[5]);
			// No province request comes from the type popups or from opening the province popup;
			// toggling a province sends it by name, logged in chunk 6.
			Assert.DoesNotContain ("by_province", string.Concat (s.Take (6)));
			Assert.Contains ("API ap_get_users_lists_by_province {api_key=a1b2c3d4e5f6, limit=100, province=اصفهان}", s[6]);
			// Clicking the second row requests profile 105 and opens it.
			Assert.Contains (Line (Table + "[1]/Name", Fa ("حسین")), s[7]);
			Assert.Contains ("API ap_get_profile {api_key=a1b2c3d4e5f6, uid=105}", s[7]);
			Assert.Contains ("== Profile", s[8]);

			// Fifteen rows with ids from 300 up and names p0 to p14.
			JArray rows = new JArray (Enumerable.Range (0, 15).Select (i => new JObject { ["id"] = 300 + i, ["fn"] = "p" + i, ["lvl"] = 5 }));
			s = Screens (Play.Run (R ("ap_get_users_lists", Play.Reply ("ap_get_users_lists", o => o["result"]["1"] = rows)),
				"call ToPage Listing", "click Listing/pagination/paginationPref(Clone)/2"));
			// Page 1 shows ten rows, p0 to p9; page 2 starts with p10 ranked 11, so ranks run on
			// across pages.
			Assert.Contains (Line (Table + "[9]/Name", "p9"), s[1]);
			Assert.DoesNotContain ("\"p10\"", s[1]);
			Assert.Contains (Line (Table + "/Name", "p10"), s[2]);
			Assert.Contains (Line (Table + "/Rank", "11"), s[2]);

			string prov = "toggle Popup/content/content/provincesPopup(Clone)/checkboxPref(Clone)[4]";
			// The by-province list pages the same way, leaving p10 to p14 on page 2 with p14 in
			// row [4]; an error reply there shows its txt in a popup.
			output = Play.Run (R ("ap_get_users_lists_by_province", Play.Reply ("ap_get_users_lists_by_province", o => o["result"] = rows)),
				"call ToPage Listing", "call ProvincesPopup", prov, "click Listing/pagination/paginationPref(Clone)/2");
			Assert.Contains (Line (Table + "[4]/Name", "p14"), Play.Screen (output));
			output = Play.Run (R ("ap_get_users_lists_by_province", "{\"er\":1,\"txt\":\"noprov\"}"), "call ToPage Listing", "call ProvincesPopup", prov);
			Assert.Contains (Line ("Popup/contentText", "noprov"), Top (Play.Screen (output)));
		}

		[Fact]
		public void SettingsTabsValidateAndSubmit ()
		{
			// Commands 1 to 17; the name input is typed with no text, so the first Submit fails,
			// and Reset restores the loaded values before the popups and the sound toggle change
			// them.
			string output = Play.Run (null, "call ToPage Settings", "click Settings/tabs/Security", "click Settings/tabs/Personal",
				"type Settings/nameInput", "call ChangeValueFromInput first_name", "call Submit", "call Close", "call Reset",
				"call ProvincesPopup", "toggle Popup/content/content/provincesPopup(Clone)/Item(Clone)[4]", "call SexPopup", "toggle Popup/content/content/sexPopup(Clone)/2",
				"call PMPopup", "toggle Popup/content/content/pmPopup(Clone)/0",
				"toggle Settings/soundToggle", "call ChangeValueFromToggle snd", "call Submit");
			string[] s = Screens (output);
			// The full user is requested as the page opens, so it is logged in chunk 0.
			Assert.Contains ("API ap_get_full_user", s[0]);
			Assert.Contains (Line ("Settings/tabs/Invite/Text", Fa ("دعوت")), s[1]);
			Assert.Contains ("Settings/tabs/Personal  [button off]", s[1]);
			Assert.Contains (Line ("Settings/sexValue", Fa ("مرد")), s[1]);
			Assert.Contains (Line ("Settings/pmValue", Fa ("دوستان و اعضای کلن")), s[1]);
			Assert.Contains ("Settings/tabs/Security  [button off]", s[2]);
			// After the empty-name Submit a popup about the name is on top, and after Reset the
			// loaded name is back in its input.
			Assert.Contains (Fa ("نامت"), Top (s[6]));
			Assert.Contains ("Settings/nameInput/nameInput  [input] \"منصور\"", s[8]);
			Assert.Contains (Line ("Settings/provinceValue", Fa ("اصفهان")), s[10]);
			// Split pieces minus one count the set_settings requests: exactly one, so the failed
			// Submit sent none.
			Assert.Equal (1, output.Split ("API ap_set_settings").Length - 1);
			// The last Submit sends every setting in prm, with the changed province, sex, pm and
			// sound values, logged in chunk 16.
			Assert.Contains ("API ap_set_settings {api_key=a1b2c3d4e5f6, prm={\"first_name\":\"منصور\",\"province\":\"اصفهان\",\"sex\":2,\"email\":\"mansoor@example.com\",\"pm\":0,\"password\":\"k7x29q\",\"fr\":1,\"snd\":0,\"msc\":1,\"inviter\":\"\"}}", s[16]);
			// The screen after that Submit has the save popup on top.
			Assert.Contains (Fa ("ذخیره"), Top (s[17]));
		}

		[Theory]
		[InlineData ("{\"er\":0,\"txt\":\"\"}", "bad@", "ایمیل", false)]
		[InlineData ("{\"er\":1,\"txt\":\"[2]\"}", "new@example.com", "پیش‌تر", true)]
		[InlineData ("{\"er\":1,\"txt\":\"\"}", "new@example.com", "دوباره", true)]
		public void SettingsEmailIsCheckedThenTheServersErrorShown (string reply, string email, string word, bool sent)
		{
			// An invalid address is caught before sending; a valid one is sent, and the popup then
			// depends on the server's txt, "[2]" or empty.
			string output = Play.Run (R ("ap_set_settings", reply), "call ToPage Settings", "click Settings/tabs/Security",
				"type Settings/emailInput " + email, "call ChangeValueFromInput email", "call Submit");
			Assert.Contains (Fa (word), Top (Play.Screen (output)));
			// sent says whether the address appears in any logged settings request.
			Assert.Equal (sent, output.Contains ("email\":\"" + email));
		}
	}
}
