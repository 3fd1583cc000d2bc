using UnityEngine;
using Pathfinding.Serialization.JsonFx;
using System.Collections;
using System.Collections.Generic;

public class AccountData {
    public string apiKey = string.Empty;
}

/// <summary>
/// Stores a generic result
/// </summary>
public class GeneralResult {
	/// <summary>
	/// Error code
	/// </summary>
	public int er;

    public string txt;

    /// <summary>
    /// Keyed by name with integer values; the keys are defined by the server reply.
    /// </summary>
    public Dictionary<string, int> gen;

    /// <summary>
    /// Achievements earned by the request, which can be fed into DataManager.AddAchPop for display.
    /// </summary>
    public Achievement[] achs;
}

public class Achievement {
    public int at; // achievement type
    public int b; // badge
    public int ap; // achievement prize
    public int apt; // achievement prize type
    public int atv; // achievement target value
}

/// <summary>
/// Stores the initial App data
/// </summary>
public class InitialData : GeneralResult {
	/// <summary>
	/// basic user data
	/// </summary>
	public UserData user;

	/// <summary>
	/// number of unread messages
	/// </summary>
	public int unread_messages;

	/// <summary>
	/// todays mission
	/// </summary>
	public MissionData mission;

	/// <summary>
	/// active multi games of user
	/// </summary>
	public int active_mult_games;

	/// <summary>
	/// active single games of user
	/// </summary>
	public int active_single_games;

	/// <summary>
	/// configs
	/// </summary>
	public Config config;

	/// <summary>
	/// today's charity
	/// </summary>
	public string charity;

	/// <summary>
	/// todays charity donation for this user
	/// </summary>
	public int user_charity;

	/// <summary>
	/// today's charity user ranking
	/// </summary>
	public int charity_rank;

    /// <summary>
    /// Admin notifications and motives
    /// </summary>
    public Notification[] notes;

    /// <summary>
    /// sale end time in seconds
    /// </summary>
    public long sale_end;

    /// <summary>
    /// prize camp end time and unix time
    /// </summary>
    public long prize_end;

    /// <summary>
    /// current user score for prize camp
    /// </summary>
    public int prize_score;

    /// <summary>
    /// version of prize campaign
    /// </summary>
    public int prize_version = 1;

    /// <summary>
    /// prize id
    /// </summary>
    public int prize_id;

    /// <summary>
    /// user clan_id
    /// </summary>
    public int clan_id;

    /// <summary>
    /// The fields below have no comments; their meaning comes from the server reply that fills
    /// them.
    /// </summary>
    public int days;
    /// <summary>
    /// Each key maps to an array of name-to-amount maps.
    /// </summary>
    public Dictionary<string, Dictionary<string, int>[]> daily_prizes;
    public SelectedCategories[] cats;

    public GenericPopup admin_announcement;
    public VASData vas;
}

public class VASData {
    public int heart;
    public int coins;
}

/// <summary>
/// admin notification
/// </summary>
public class Notification {
    /// <summary>
    /// notification id
    /// </summary>
    public int id;

    /// <summary>
    /// text
    /// </summary>
    public string text;

    /// <summary>
    /// type of motive or notification or ...
    /// </summary>
    public int type;

    /// <summary>
    /// date of notic / days from game start
    /// </summary>
    public long date;

    /// <summary>
    /// is notification read by the user or not
    /// </summary>
    public int unread;
}

/// <summary>
/// holds game config hard-coded values
/// </summary>
public class Config {
    /// <summary>
    /// count of rounds in a completed game
    /// </summary>
	public int game_rounds_count;

    /// <summary>
    /// number of questions in each round
    /// </summary>
    public int game_round_questions;

    /// <summary>
    /// max wait as each players turn for one round
    /// </summary>
    public int max_round_waitlock;

    /// <summary>
    /// diamond price of changing username
    /// </summary>
    public int username_change_diam;

    /// <summary>
    /// amount of money a user can get by inveting a friend
    /// </summary>
    public int invitation_money;

    /// <summary>
    /// gain for random category
    /// </summary>
    public int random_cat_money;

    /// <summary>
    /// life refill gap in seconds
    /// </summary>
    public int life_refill_gap;

    /// <summary>
    /// lvl bonus for earned money
    /// </summary>
    public Dictionary<string, Dictionary<string, int>> cards;

    public string mobile_invite_link;

    /// <summary>
    /// cache of type long
    /// </summary>
    public int cache_long;

    /// <summary>
    /// diamonds given for charity donation
    /// </summary>
    public int charity_diam;

    /// <summary>
    /// true if it is nowrooz
    /// </summary>
    public bool is_nowrooz;

    /// <summary>
    /// Defaults to true so analytics stays on when the server omits this field.
    /// </summary>
    public bool analytics = true;
    public bool tapsell;
    public int tapsell_max_lives;
    public int tapsell_max_coins;
}

/// <summary>
/// Stores the update result
/// </summary>
public class UpdateResult : GeneralResult {
	public int status;
	public string version;
	public long time;
}

public class GenericPopup {
    public string photo;
    public int link_type;
    /// <summary>
    /// Initialised to empty so a reply without link fields leaves strings that are not null.
    /// </summary>
    public string link_text = string.Empty;
    public string link_url = string.Empty;
}

/// <summary>
/// Stores the login result
/// </summary>
public class LoginResult : GeneralResult {
	public string result;
}

public class RegisterResult : GeneralResult {
	public string result;
}

/// <summary>
/// The collection fields at the end start empty so a reply that omits them leaves empty arrays and
/// dictionaries rather than null.
/// </summary>
public class ClanData : GeneralResult {
    /// <summary>
	/// clan unique id
	/// </summary>
	public int clan_id;

    /// <summary>
	/// clan title 
	/// </summary>
	public string clan_title;

    /// <summary>
	/// clan photo filename
	/// </summary>
	public string clan_photo;

    /// <summary>
	/// clan creator as UserData (compact)
	/// </summary>
	public UserData clan_creator;

    /// <summary>
	/// total amount of clan money
	/// </summary>
	public int clan_money;

    /// <summary>
	/// total amount of clan score
	/// </summary>
	public int clan_score;

    /// <summary>
	/// clan creation date in unix format
	/// </summary>
	public System.DateTime clan_creation;

    /// <summary>
	/// clan member count
	/// </summary>
	public int clan_members;

    /// <summary>
	/// maximum clan member size
	/// </summary>
	public int clan_max_users;

    /// <summary>
	/// clan total wins
	/// </summary>
	public int clan_wins;

    /// <summary>
    /// Determines this clan is in a certain clan war or not
    /// </summary>
    public ClanWarData clan_war;

    /// <summary>
    /// clan rank
    /// </summary>
    public int clan_rank;

    /// <summary>
    /// query user's relationship to this clan
    /// </summary>
    public int user_type;

    /// <summary>
    /// number of chats unseen by query user
    /// </summary>
    public int chat_num;

    /// <summary>
    /// clan war timer to start
    /// </summary>
    public int clan_war_timer;

    /// <summary>
    /// default clan / war fee
    /// </summary>
    public int default_clan_donation;

    /// <summary>
    /// cost of unlocking clan war for the next week
    /// </summary>
    public int clan_war_unlock_price;

    /// <summary>
    /// cost of clan war entrance for each member
    /// </summary>
    public int clan_war_entrance_price;

    /// <summary>
    /// the cost for each member for changing clan members patpat
    /// </summary>
    public int clan_chng_member_cost_pp;

    /// <summary>
    /// cost of changing clan title
    /// </summary>
    public int clan_chng_title_cost;

    /// <summary>
	/// clan description
	/// </summary>
	public string clan_description = string.Empty;

    /// <summary>
	/// clan password
	/// </summary>
	public string clan_pass = string.Empty;

    /// <summary>
	/// array of clan members as UserData
	/// </summary>
	public UserData[] clan_members_list = new UserData[0];

    /// <summary>
    /// clan flags
    /// </summary>
    public Dictionary<string, object> clan_flags = new Dictionary<string, object>();

    /// <summary>
    /// list of available avatars for a clan
    /// </summary>
    public AvatarData[] avatars = new AvatarData[0];

    /// <summary>
    /// ids of members participating in a clan war
    /// </summary>
    public int[] clan_wars_members = new int[0];
}

/// <summary>
/// Clan list page, with the avatars on offer and the money needed to create a clan.
/// </summary>
public class ClansList : GeneralResult {
	public int total_clans;
	public ClanData[] clans;

    public AvatarData[] avatars;
    public int creation_money;
}

/// <summary>
/// Host and guest fields mirror each other; each host_* value has a matching guest_* value for the
/// other clan.
/// </summary>
public class ClanWarData : GeneralResult {
    public int clan_war_id;

    public ClanData clan_host;

    public ClanData clan_guest;

    public int clan_war_status;

    public System.DateTime clan_war_wait_start;

    public int clan_war_winner;

    public int clan_host_score;

    public int clan_guest_score;

    public int clan_host_rounds;

    public int clan_guest_rounds;

    /// <summary>
    /// number of games left for war to finish
    /// </summary>
    public int war_capacity;

    public GameData[] games;

    /// <summary>
    /// is viewer clan member or not
    /// </summary>
    public int is_viewer;

    /// <summary>
    /// clan host social score
    /// </summary>
    public int clan_host_stars;

    /// <summary>
    /// clan guest social score
    /// </summary>
    public int clan_guest_stars;

    public int clan_host_money;

    public int clan_guest_money;

    public int clan_user_money;

}

public class GamesList : GeneralResult {
	/// <summary>
	/// active multi player games of user
	/// </summary>
	public int active_mult_games;
	/// <summary>
	/// list of all games of user
	/// </summary>
	public GameRecord[] games_list;
}

/// <summary>
/// One entry of a game list, seen from the querying user: ur_result is theirs and op_result the
/// opponent's.
/// </summary>
public class GameRecord {
	/// <summary>
	/// unique id of game
	/// </summary>
	public int game_id;

	/// <summary>
	/// opponent username
	/// </summary>
	public string op_username;

	/// <summary>
	/// opponent user id
	/// </summary>
	public int op_id;

	/// <summary>
	/// current game status of this game. this is which party's turn it is now: 1:host 2:guest -1:host won -2:guest won and so on
	/// </summary>
	public int game_status;

	/// <summary>
	/// active round id
	/// </summary>
	public int current_round;

	/// <summary>
	/// end time of round if current round is not -1. else it shows begin time of this game
	/// </summary>
	public long end_time;

	/// <summary>
	/// user score in this game
	/// </summary>
	public int ur_result;

	/// <summary>
	/// opponent's score in this game
	/// </summary>
	public int op_result;

    public int money;
    public int crowns;

    public int is_friendly;

	/// <summary>
	/// game winner
	/// </summary>
	public int winner_id;

    public int game_clan_war_id;
}

public class CategoryData : GeneralResult {
	/// <summary>
	/// unique id of current game
	/// </summary>
	public int gid;

	/// <summary>
	/// starts at 1. increments by each category selection until final round is completed (final rounds id is max rounds count, typically 15).
	/// it is within this category round.
	/// </summary>
	public int round_id;

	/// <summary>
	/// count of randomly generated categories
	/// </summary>
	public List<SelectedCategories> cats;
}

public class SelectedCategories {
	/// <summary>
	/// category id
	/// </summary>
	public int cat_id;
	/// <summary>
	/// category persian title
	/// </summary>
	public string cat_title;
}

/// <summary>
/// Host and guest fields mirror each other, one value for each party of the game.
/// </summary>
public class GameData : GeneralResult {
	/// <summary>
	/// current game id
	/// </summary>
	public int game_id;

	/// <summary>
	/// host as room initiator
	/// </summary>
	public UserData host;

	/// <summary>
	/// visitor
	/// </summary>
	public UserData guest;

	/// <summary>
	/// current game category id for each party. -1 means not currently selected
	/// </summary>
	public int host_best_cat;

    /// <summary>
    /// current game category id for each party. -1 means not currently selected
    /// </summary>
    public int guest_best_cat;
	
    /// <summary>
    /// winner user id
    /// </summary>
    public int winner_id;
	
    /// <summary>
    /// -1 free quick joining 0 friend callng 1 clan war
    /// </summary>
    public int game_type;

    /// <summary>
    /// game status: 0: waiting for guest 1:host turn 2: guest turn 3: finished
    /// </summary>
    public int game_status;

	/// <summary>
	/// array of each rounds with details, can be of any size between 0 and 15, or more if the game has continued more than 15 rounds
	/// </summary>
	public List<RoundData> rounds;

	/// <summary>
	/// crowns won by each party in this game. could be 0 and more than 0
	/// </summary>
	public int host_crowns;
	/// <summary>
	/// Guest counterpart of host_crowns.
	/// </summary>
	public int guest_crowns;

    /// <summary>
    /// how much money this party has won
    /// </summary>
    public int host_money;
    public int guest_money;

    public int host_corrects;
    public int guest_corrects;

	/// <summary>
	/// rounds that each party has won, current game score
	/// </summary>
	public int host_rounds;
	/// <summary>
	/// Guest counterpart of host_rounds.
	/// </summary>
	public int guest_rounds;

	/// <summary>
	/// game experience points won by each party
	/// </summary>
	public int host_xp, guest_xp;

    /// <summary>
    /// count of game chats
    /// </summary>
    public int chat_cnt;

    /// <summary>
    /// Determines this game is a game between friends or random
    /// </summary>
    public int is_friendly;

    /// <summary>
    /// game clan war id
    /// </summary>
    public int game_clan_war_id;

    public int dbl_exp;

    public string game_end = string.Empty;
}

public class RoundData : GeneralResult {
    /// <summary>
    /// round id
    /// </summary>
    public int round_id;

    /// <summary>
    /// game in which this round is
    /// </summary>
    public int game_id;

    /// <summary>
    /// host user id
    /// </summary>
    public int round_host;
    /// <summary>
    /// guest user id
    /// </summary>
    public int round_guest;

    /// <summary>
    /// status of this round. if both parties have called getQuestions then -1 else -2
    /// </summary>
    public int round_status;

    /// <summary>
    /// the type of round, 0: category selection round 1: asking round
    /// </summary>
    public int round_type;

	/// <summary>
	/// array of questions (length: 0 if category selection round, > 0 if asking round) 
	/// </summary>
	public List<QuestionData> round_questions;

	/// <summary>
	/// question category if roundtype is asking, -1 otherwise
	/// </summary>
	public SelectedCategories round_category;

	/// <summary>
	/// category selection options if roundtype is category selection, none otherwise
	/// </summary>
	public List<SelectedCategories> round_category_options;

	/// <summary>
	/// starts at 1 (its the roundid within the game and its not to be confused with roundid (unless they both are 1 meaning its the first round of the game))
	/// </summary>
	public int round_number;

	/// <summary>
	/// round host score
	/// </summary>
	public int round_host_score;

    /// <summary>
    /// round guest score
    /// </summary>
    public int round_guest_score;

    /// <summary>
    /// start time of host's turn
    /// </summary>
    public long round_wait_start;

    /// <summary>
    /// host answers
    /// </summary>
    public List<QuestionAnswer> round_host_answers;
    /// <summary>
    /// guest answers
    /// </summary>
    public List<QuestionAnswer> round_guest_answers;

    /// <summary>
    /// start time of host for answering
    /// </summary>
    public int round_host_start;
    /// <summary>
    /// start time of guest for answering
    /// </summary>
    public int round_guest_start;

    public int world_record;

    /// <summary>
    /// max time for answering questions in seconds
    /// </summary>
    public int qtime;

    /// <summary>
    /// skip price
    /// </summary>
    public int skip_price;

    /// <summary>
    /// Defaults to 1.0 so a reply without this field leaves the value unscaled when it is used as a
    /// multiplier.
    /// </summary>
    public float card_mult = 1.0f;
}

public class QuestionData : GeneralResult {
    /// <summary>
    /// question id
    /// </summary>
    public int question_id;

    /// <summary>
    /// question text in persian
    /// </summary>
    public string question_text;

    /// <summary>
    /// question type: 1 options question type 2: Super 3::
    /// </summary>
    public int question_type;

    /// <summary>
    /// question category
    /// </summary>
    public SelectedCategories question_cat;

    /// <summary>
    /// answer options in persian
    /// </summary>
    public List<string> question_answers;

    /// <summary>
    /// answer id of correct answer
    /// </summary>
    public int question_correct_ans;
	
    /// <summary>
    /// answers frequency between users in percent
    /// </summary>
    public Dictionary<string, int> question_ans_freq;

    /// <summary>
    /// total right answers by users
    /// </summary>
    public int question_right_answers;

    /// <summary>
    /// question hardness in percent. when question is created its 100, when first user answers, its decremented by 5.  gap is 5 only if its above 85 .of course you can see this attribute later in datagames.
	/// </summary>
    public int question_hardness;

    /// <summary>
    /// views count
    /// </summary>
    public int question_views;

    /// <summary>
    /// question status
    /// </summary>
    public int question_status;
}

/// <summary>
/// One answer given to a question of a round, as listed in round_host_answers or
/// round_guest_answers.
/// </summary>
public class QuestionAnswer {
    /// <summary>
    /// question id
    /// </summary>
    public int qid;
    /// <summary>
    /// user answer
    /// </summary>
    public int ans;
    /// <summary>
    /// time from question displayed to question answered
    /// </summary>
    public int time;
    /// <summary>
    /// 1 means true, 0 means false
    /// </summary>
    public int correct;
}

public class ChatsData : GeneralResult {
    /// <summary>
    /// true if already joined
    /// </summary>
    public bool is_admin;
    public ChatData[] chats;
}

/// <summary>
/// One chat line with its sender's name, photo and send time.
/// </summary>
public class ChatData {
    public bool is_admin;
    public int user_id;
    public string first_name;
    public string photo;
    public string chat_msg;
    public System.DateTime chat_date;
}

/// <summary>
/// This includes minimal user data including:
/// 
/// + id: unique id
/// + username: unique username
/// + first_name: persian first name
/// + photo: user photo file name which is available in galtanex/images/avatars (a filename like: 123.jpg)
/// + params: any of the UserParamsData with limited attributes
/// 
/// If a UserData is encompassed with more data attrributes, that would be declared in a comment before UserData.
/// </summary>
public class UserData : GeneralResult {
	/// <summary>
	/// unique user id
	/// </summary>
	public int id;

	/// <summary>
	/// unique username
	/// </summary>
	public string username;

	/// <summary>
	/// persian first name
	/// </summary>
	public string first_name;

	/// <summary>
	/// user photo file name which is available in galtanex/images/avatars (a filename like: 123.jpg)
	/// </summary>
	public string photo;

	/// <summary>
	/// user status params like money, lvl, pxp...
	/// </summary>
	public UserParamsData param;

    public bool is_online;

    public string email;

    public string password;

    public string invitation_code;

    public int invited;

    public string province;

    public int sex;

    /// <summary>
    /// determines the user in war or not
    /// </summary>
    public int war_in;

    /// <summary>
    /// user total donation to clan
    /// </summary>
    public int user_donation;

    /// <summary>
    /// speicfies the user's clan role
    /// </summary>
    public int clan_role = 1;
}

public class UserParamsData : GeneralResult {
    public int user_id;

    /// <summary>
	/// user money
	/// </summary>
    public int money;

    /// <summary>
	/// user diamonds
	/// </summary>
    public int diamonds;

    /// <summary>
	/// user experience of current level
	/// </summary>
    public int experience;

    /// <summary>
	/// user level
	/// </summary>
    public int level;

    /// <summary>
	/// user crowns
	/// </summary>
    public int crowns;

    /// <summary>
	/// user active lives
	/// </summary>
    public int lives;

    /// <summary>
	/// if user owns personal cards then its an array of card ids
	/// </summary>
    public List<int> user_cards;

    /// <summary>
	/// user apcv amount
	/// for ranking single games
	/// </summary>
    public int single_game_record;

    /// <summary>
    /// time in seconds since method was called
    /// </summary>
    public long life_end;

    /// <summary>
    /// maximum possible lives
    /// max lives increase after level 10 (10-> 1*5) (11-> 1*5 + 1*2) (12-> 1*5 + 2*2) (13-> 1*5 + 3*2)
    /// </summary>
    public int lives_max;

    /// <summary>
    /// personal xp
    /// </summary>
    public int pxp;

    /// <summary>
    /// level xp
    /// </summary>
    public int lxp;

    /// <summary>
    /// flags
    /// </summary>
    public Dictionary<string, object> flags = new Dictionary<string, object>();
}

/// <summary>
/// Starts as an empty array so an omitted list is never null.
/// </summary>
public class UsersList : GeneralResult {
	/// <summary>
	/// user list in full view
	/// </summary>
	public UserData[] users = new UserData[0];
}

public class UserQuestions : GeneralResult {
	/// <summary>
	/// questions submitted by user in page range
	/// </summary>
	public QuestionData[] questions = new QuestionData[0];
	/// <summary>
	/// number of questions accepted
	/// </summary>
	public int accepted;
	/// <summary>
	/// total prize
	/// </summary>
	public int prize;
	/// <summary>
	/// prize per each accepted question
	/// </summary>
	public int each_prize;
}

public class ProfileData : GeneralResult {
    /// <summary>
	/// user total rank
	/// </summary>
	public int total_rank;
	/// <summary>
	/// user league ranke
	/// </summary>
	public int league_rank;
	/// <summary>
	/// user total wins
	/// </summary>
	public int all_wins;
	/// <summary>
	/// user badges achievements
	/// </summary>
	public List<ProfileBadge> badges;
	/// <summary>
	/// user friends count
	/// </summary>
	public int friends_count;
	/// <summary>
	/// user clan id
	/// </summary>
	public int clan_id;
	/// <summary>
	/// user clan name
	/// </summary>
	public string clan_name;
	/// <summary>
	/// user clan score
	/// </summary>
	public int clan_score;
	/// <summary>
	/// correct answers
	/// </summary>
	public int corrects;
	/// <summary>
	/// last 5 game ids
	/// </summary>
	public List<int> last_games;
	/// <summary>
	/// last 5 game ids
	/// </summary>
	public List<long> last_game_ids;

    /// <summary>
    /// pm_stat
    /// 1 s user can send pm to p
    /// -1 s user can not send pm to p
    /// 2 s p can send pm to user
    /// -2 s p can not send pm to user
    /// </summary>
    public int pm_stat;

    /// <summary>
    /// user pm preference;
    /// 1: clan only
    /// 2: friends only
    /// 3: clan and friends
    /// </summary>
    public int pm_pref;

    /// <summary>
    /// friendship status between user and profile
    /// -1 f user not a friend
    /// 1 f user is a friend
    /// 2 f is waiting
    /// </summary>
    public int ld_stat;

    /// <summary>
    /// friendship status odd
    /// </summary>
    public int friendship_stat;

    /// <summary>
    /// friendship flag from view of user
    /// 1 user canceled friendship
    /// 2 user wants friendship
    /// 3 odd status
    /// </summary>
    public int friendship_flag = 1;

    /// <summary>
    /// user do not want to play friendly game with p
    /// </summary>
    public int friendly_game_stat;

    /// <summary>
    /// if user not owner, this gives information about block status of user
    /// </summary>
    public int block_status;

    /// <summary>
    /// user info as it is compact data
    /// </summary>
    public UserData user_info;

    /// <summary>
    /// does the profile belong to player or not
    /// </summary>
    public bool own;

    /// <summary>
    /// current Apcv user score in single games
    /// </summary>
    public int single_game_record;

    /// <summary>
    /// single game user rank
    /// </summary>
    public int single_game_rank;
}

public class ProfileBadge {
	/// <summary>
	/// badge association to cat id
	/// </summary>
	public int cat_id;
	/// <summary>
	/// badge association to cat title
	/// </summary>
	public string cat_title;
	/// <summary>
	/// badge type: 0: low wins, welcome badge 1: bronze 2: sliver 3: gold
	/// </summary>
	public int badge_type;
	/// <summary>
	/// badge value, -1 means that particular badge is not obtained yet
	/// </summary>
	public int badge_val;

    /// <summary>
    /// total wins until next step
    /// </summary>
    public int next_step;
}

/// <summary>
/// The keys are the category names listed above.
/// </summary>
public class ListingData: GeneralResult {
    /// <summary>
    /// Each column named defines its category, categories will always appear in this order:
    /// 
    /// all 
    /// high 
    /// rich 
    /// questions
    /// game_record
    /// 
    /// equals with the categories in active window.
    /// </summary>
    public Dictionary<string, ListingRecord[]> result;
}

public class ProvinceListing : GeneralResult {
    public ListingRecord[] result;
}

/// <summary>
/// Short field names are the keys of the server reply and must keep these spellings to deserialize.
/// </summary>
public class ListingRecord {
    public int id;

    public string fn;

    public int exp;

    public int lvl;

    public int crns;

    /// * for game_record table only
    public int rec;
    //s: number of single rounds won
    //c: number of single rounds played
    //score: ratio of this user sacred score to all users sacred score in the game
    //this score is calculated by (c+s)/(C+S). the more close this ratio to 1, the more better.

    public int scr;

    /// * for questions/approved only, number of accepted questions
    public int cnt;
}

public class MissionData {
	public string mission_desc;
	public int mission_money;
	public int mission_diamonds;
    public int mission_scores;
    public int mission_skip_cost;
    /// <summary>
    /// Defaults to -1 when the reply carries no progress value.
    /// </summary>
    public int progress = -1;
}

public class AvatarsList : GeneralResult {
    public AvatarData[] avatars;
}

public class AvatarData {
    public string id;
    public int price;
    public int price_type;
    public string cat_name = string.Empty;
    public int badge_type;
    
    /// <summary>
    /// This field is only available if price type is exp type
    /// so the user can see which amount of experience is needed to unlock this avatar
    /// </summary>
    public int exp;

    /// <summary>
    /// if non-zero, this avatar is only available from timestamp start to timestamp end
    /// </summary>
    public int end;

    /// <summary>
    /// 1 for locked, 0 for enabled
    /// </summary>
    public int locked;
}

public class InvitationScore : GeneralResult {
    public int total_exp;
    public int total_money;
    public int total_count;
}

public class Friend {
    public int id;
    public string first_name;
    public string photo = string.Empty;
    public System.DateTime relation_date;
    public int sex;
}

public class FriendsList : GeneralResult {
    public int friends_count;
    public InvitationScore invitations;
    public Friend[] friends = new Friend[0];
}

public class InboxMain : GeneralResult {
    public Dictionary<string, int> unread_messages;
    public int selected_section;
    public List<Message> messages;
    public int section_count;
}

public class Message : GeneralResult {
    public int id;
    public int from_id;
    public int to_id;
    public System.DateTime sent_time;
    public bool read;
    public bool replied;
    public int type;
    public string title;
    public List<SubMessage> body;
    public string from_username;
    public bool repliable;
    public string from_photo;
}

public class SubMessage {
    public int user;
    public System.DateTime date;
    public string text;
}

public class PrizeCamp : GeneralResult {
    public int id;
    public int pace;
    public long end;
    public string desc;
    public int last_camp;
    public List<PrizeWinner> winners;
    public int version = 1;
}

public class PrizeWinner {
    public int user_id;
    public string first_name;
    public string photo;
    public string win;
    public int is_bold;
    public int sex;
}

/// <summary>
/// Each shop item is a string map; the items come as an array of arrays.
/// </summary>
public class ShopItem : GeneralResult {
    public Dictionary<string, string>[][] shop_items;
}

/// <summary>
/// One tutorial step shown on a target object, with optional callbacks for submit, show and hide.
/// </summary>
public class WizardItem {
    public string id = string.Empty;
    public bool click;
    public string text = string.Empty;
    /// <summary>
    /// Defaults to true unless a step sets it to false.
    /// </summary>
    public bool setFlag = true;
    public string input = string.Empty;
    public GameObject target;
    public int delay;
    public int zIndex;
    public WizardFormCB onSubmit;
    public GenericCB onShow;
    public GenericCB onHide;
}

/// <summary>
/// Holds the shared app data, the stored account info and the queues of pending popups
/// </summary>
internal class DataManager : Singleton<DataManager> {
    public static InitialData initData;
    public static AccountData accData;
    /// <summary>
    /// Both queues are non-generic, so items come back as object and are cast on the way out.
    /// </summary>
    private Queue pops = new Queue();
    private Queue achPops = new Queue();

    /// <summary>
    /// Fixed list of province names; its order is part of the data, so entries should not be
    /// reordered.
    /// </summary>
    public static string[] provinces = new string[] { "تهران", "آذربایجان شرقی", "آذربایجان غربی", "اردبیل", "اصفهان", "البرز", "ایلام", "بوشهر", "چهارمحال و بختیاری", "خراسان جنوبی", "خراسان رضوی", "خراسان شمالی", "خوزستان", "زنجان", "سمنان", "سیستان و بلوچستان", "فارس", "قزوین", "قم", "کردستان", "کرمان", "کرمانشاه", "کهگیلویه و بویراحمد", "گلستان", "گیلان", "لرستان", "مازندران", "مرکزی", "هرمزگان", "همدان", "یزد", "خارج از ایران" };
    /// <summary>
    /// Account info is read from and written to this file through Helpers.GetFile and
    /// Helpers.SaveFile.
    /// </summary>
    private static string accInfoFile = "info.dta";

    protected DataManager() {
    }

    void Awake() {
        DontDestroyOnLoad(transform.gameObject);
    }

    void Start() {
        // Until this runs, accData is null, so SaveAccountInfo and other readers of accData must
        // not run before Start.
        accData = ReadAccountInfo();
    }

    /// <summary>
    /// Returns an empty string when the queue is empty instead of letting Dequeue throw.
    /// </summary>
    public static string GetPop() {
        if (PopsCount() <= 0) {
            return string.Empty;
        }
        // A non-string item gives null through the "as" cast; AddPop only takes strings.
        return Instance.pops.Dequeue() as string;
    }

    public static void AddPop(string type) {
        Instance.pops.Enqueue(type);
    }

    public static int PopsCount() {
        return Instance.pops.Count;
    }

    /// <summary>
    /// Returns null when no achievement is waiting.
    /// </summary>
    public static Achievement GetAchPop() {
        if (AchsCount() <= 0) {
            return null;
        }
        return Instance.achPops.Dequeue() as Achievement;
    }

    /// <summary>
    /// Also queues an "ach" popup so the general queue has a marker for each achievement, in order
    /// with the other popups.
    /// </summary>
    public static void AddAchPop(Achievement ach) {
        Instance.achPops.Enqueue(ach);
        // Each achievement adds one "ach" item, so the two queues stay in step if every "ach"
        // popup dequeues one achievement.
        AddPop("ach");
    }

    public static int AchsCount() {
        return Instance.achPops.Count;
    }

    /// <summary>
    /// Reads the stored account info, or returns an empty one if nothing is stored
    /// </summary>
    private AccountData ReadAccountInfo() {
        AccountData info = new AccountData();
        string json = Helpers.GetFile(accInfoFile, false) as string;
        // An empty file leaves the default AccountData whose apiKey is empty.
        if (json != string.Empty) {
            // Deserialize can return null here if the stored JSON is the literal null.
            info = JsonReader.Deserialize<AccountData>(json);
        }
        return info;
    }

    public static void SaveAccountInfo() {
        // Overwrites the stored file with the current accData as JSON.
        Helpers.SaveFile(accInfoFile, JsonWriter.Serialize(accData));
    }
}
