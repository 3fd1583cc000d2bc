using System;
using UnityEngine;
using UnityEngine.UI;
using Pathfinding.Serialization.JsonFx;
using System.Collections;
using System.Collections.Generic;

namespace Games
{
    /// <summary>
    /// Games page to see current games of player and play new game.
    /// </summary>
    public class Games : GameScene
    {
        /// <summary>
        /// Static callbacks are shared by every instance of this scene.
        /// </summary>
        private static GenericCB closeCallback = null;
        private static GenericCB openCallback = null;
        // All elements in the scene
        [SerializeField]
        private Dom dom = new Dom();
        // Variables which require to load scene
        private Data data = new Data();
        // Active games list records for saving in data
        private List<GameRecord> activeGames = new List<GameRecord>();
        // Archive games list records for saving in data
        private List<GameRecord> archGames = new List<GameRecord>();

        /// <summary>
        /// Initializes of Games scene.
        /// </summary>
        private void Start()
        {
            // Call for set Genral things in GameScene
            base.Start();
            // Get data for set properties
            GetData();
        }

        /// <summary>
        /// Gets the data.
        /// </summary>
        private void GetData()
        {
            // With no initial data there is no server session, so the screen is filled by
            // deserializing an empty string instead of calling the API.
            if (DataManager.initData == null)
            {
                // Make sure initial data is set
                DataManager.initData = JsonReader.Deserialize<InitialData>(String.Empty);
                // The empty-data path still goes through AfterData so the lists, buttons and
                // loading overlay are handled the same way as after a server reply.
                data.result = JsonReader.Deserialize<GamesList>(String.Empty);
                AfterData();
            }
            else
            {
                // Server call gamesList call
                APIManager.CallAPI<GamesList>("ap_get_games_list", new Dictionary<string, object>(), (GeneralResult res, APIRetType ret) =>
                {
                    // Only a Success reply fills the lists; any other return type leaves the screen
                    // empty, hides the loading overlay and shows the server's message.
                    if (ret == APIRetType.Success)
                    {
                        data.result = res as GamesList;
                        AfterData();
                    }
                    else
                    {
                        Helpers.HideLoading();
                        if (res.txt != string.Empty) Helpers.ShowMessage(res.txt);
                    }
                });
            }
        }

        /// <summary>
        /// Processing data after data import 
        /// </summary>
        private void AfterData()
        {
            // separate games by their status
            foreach (GameRecord game in data.result.games_list)
            {
                // Status 2 marks a finished match; any other value, including unknown ones, is
                // treated as running and lands in the open list.
                if (game.game_status == 2) archGames.Add(game);
                else activeGames.Add(game);
            }
            // Sets Active games
            SetOpenGames();
            // Sets Previous games
            SetPrevGames();
            // Sets bottom buttons in the screen
            BottomButtons();
            // Updates countdown texts
            StartCoroutine(Countdowns());
            // Loading is hidden only after every row and the countdown coroutine exist, so the
            // player never sees a half-built list.
            Helpers.HideLoading();
        }

        /// <summary>
        /// Sets the bottom buttons.
        /// </summary>
        private void BottomButtons()
        {
            // Sets translated text 
            dom.friendlyGame.text = Helpers.Lang("games", "friendly_game");
            dom.inviteFriends.text = Helpers.Lang("friends", "invite_friends");
            // The invite reward comes from the initial config, so this needs DataManager.initData
            // to be set before AfterData runs.
            dom.invitePrize.text = "+" + Helpers.NumberFormat(DataManager.initData.config.invitation_money);
        }

        /// <summary>
        /// Sets the open games.
        /// </summary>
        private void SetOpenGames()
        {
            // Sets translated text 
            dom.openGamesTitle.text = Helpers.Lang("games", "open_games");
            dom.urTurnText.text = Helpers.Lang("games", "your_turn");
            dom.opTurnText.text = Helpers.Lang("result", "opponent_turn");
            dom.openGamesHeaders[0].text = Helpers.Lang("games", "opponent_name");
            dom.openGamesHeaders[1].text = Helpers.Lang("games", "result");
            dom.openGamesHeaders[2].text = Helpers.Lang("games", "game_type");
            dom.openGamesHeaders[3].text = Helpers.Lang("games", "time_left");
            //Sets row colors 
            int urTurn = 0;
            // These counters feed the two badges under the turn labels; empty filler rows never
            // add to them.
            int opTurn = 0;
            // Entries 0 and 1 paint filler rows, entries 2 and 3 paint rows where the opponent is
            // to move; rows where the player is to move keep the prefab colours.
            Color[] colors = new Color[]
            {
                new Color (.294f, .309f, .321f, 1), //empty row bg color
                new Color (.133f, .145f, .149f, 1), //empty row outline color
                new Color (    0, .305f, .525f, 1), //opponent turn bg color
                new Color (    0, .160f, .243f, 1)  //opponent turn outline color
            };
            // Gets current time
            long curTime = Helpers.CurTime();
            // loops for all games
            // for loop that returns at least 5 lines in open games
            for (var i = 0; i < Mathf.Max(activeGames.Count, 5); i++)
            {
                // Sets game that check for not null games
                GameRecord game = i < activeGames.Count ? activeGames[i] : null;
                // Instantiates row objects
                GameObject obj = GameObject.Instantiate(dom.prfOpenGamesRow, dom.openGamesCont.transform, false);
                // When not exists game:
                if (game == null)
                {
                    // Sets backgound color to empty state
                    obj.GetComponent<Image>().color = colors[0];
                    // Sets outline color to empty state
                    obj.GetComponent<Outline>().effectColor = colors[1];
                    // Sets text to '---' text
                    Text txt = obj.transform.GetChild(2).GetComponent<Text>();
                    // Filler rows keep the layout at five lines; with two real games, three of
                    // these are added.
                    txt.text = "---";
                    // The dash takes the font size of the time column so the placeholder lines up
                    // with real rows.
                    txt.fontSize = obj.transform.GetChild(0).GetComponent<Text>().fontSize;
                    continue;
                }
                // Checks for timeout or opponent exists
                if (game.game_status == 0 || game.op_id > 0)
                {
                    // A timer is kept only for the player's turn or a named opponent; a random
                    // match still waiting on the other side gets no countdown.
                    Timer timer = new Timer
                    {
                        // Text of time out
                        text = obj.transform.GetChild(0).GetComponent<Text>(),
                        // Timeout till end
                        end = game.end_time
                    };
                    // Sets time out
                    timer.text.text = Helpers.CountdownText((int)(timer.end - curTime));
                    // Keeps out text to update it 
                    dom.timers.Add(timer);
                }
                // Sets ua result as null
                obj.transform.GetChild(1).GetComponent<Text>().text = String.Empty;
                // Sets riendly or clan game icon
                RawImage icon = obj.transform.GetChild(1).GetChild(0).GetComponent<RawImage>();
                // The icon is switched on for every real row, but its texture is set only for
                // friendly or clan-war matches, otherwise the prefab's own texture remains.
                icon.gameObject.SetActive(true);
                if (game.is_friendly == 1)
                {
                    icon.texture = dom.friendlyGameSprite;
                    icon.SetNativeSize();
                }
                else if (game.game_clan_war_id > 0)
                {
                    icon.texture = dom.clanGameSprite;
                    icon.SetNativeSize();
                }
                // Sets results 
                Transform txtTf = obj.transform.GetChild(2);
                // Right holds the opponent's score and Left the player's, matching the order used
                // in the finished list.
                txtTf.Find("Right").GetComponent<Text>().text = game.op_result.ToString();
                txtTf.Find("Left").GetComponent<Text>().text = game.ur_result.ToString();
                // Sets opnent usernams
                obj.transform.GetChild(3).GetComponent<Text>().text = game.op_id <= 0 ?
                    Helpers.Lang("result", "random_op") : Helpers.Persian(game.op_username);
                // Checks results for next 
                if (game.game_status == 0) urTurn++;
                else if (game.game_status == 1)
                {
                    // Changes opponent background color 
                    obj.GetComponent<Image>().color = colors[2];
                    // Changes opponent outline color
                    obj.GetComponent<Outline>().effectColor = colors[3];
                    // Status 1 means the opponent is to move, status 0 that the player is to move.
                    opTurn++;
                }
                // Sets open games click event
                obj.AddComponent<Button>().onClick.AddListener(() =>
                {
                    // Goes to game in which player should play or see it
                    ToGame(game.game_id);
                });
            }
            // Sets number played games
            dom.urTurnText.gameObject.transform.parent.Find("Num/Text").GetComponent<Text>().text = urTurn.ToString();
            dom.opTurnText.gameObject.transform.parent.Find("Num/Text").GetComponent<Text>().text = opTurn.ToString();
        }

        /// <summary>
        /// Goes to game from games screen.
        /// </summary>
        private void ToGame(int gameId)
        {
            // Each navigation plays the click sound first, then loads the next window behind the
            // loading overlay.
            Helpers.ClickSound();
            Helpers.ShowLoading(() =>
            {
                // The Result window gets the game id to know which match to open.
                WindowManager.LoadWindow("Result", new Dictionary<string, object>
                {
                    {"game_id", gameId}
                });
            });
        }

        /// <summary>
        /// Countdown timer.
        /// </summary>
        IEnumerator Countdowns()
        {
            // While there is any row with end timer 
            while (dom.timers.Count > 0)
            {
                // Gets curent time
                long now = Helpers.CurTime();
                // Timers that reach zero are dropped, so when every countdown ends the loop stops
                // and the coroutine finishes.
                List<Timer> temp = new List<Timer>();
                // Loop for every end timer
                foreach (Timer t in dom.timers)
                {
                    // Gets text for view
                    int left = (int)(t.end - now);
                    // A timer is still drawn on the tick where it reaches or passes zero, so its
                    // text shows the final value before it is removed.
                    t.text.text = Helpers.CountdownText(left);
                    // Checks if timer is not over add it to next timer
                    if (left > 0) temp.Add(t);
                }
                // Sets next tick timer elements
                dom.timers = temp;
                // One tick per second; the remaining time is always worked out again from the
                // clock, so a late tick never adds drift.
                yield return new WaitForSeconds(1f);
            }
        }

        /// <summary>
        /// Sets the previous games.
        /// </summary>
        private void SetPrevGames()
        {
            // Sets translagted text
            dom.prevGamesTitle.text = Helpers.Lang("games", "previous_games");
            // Filler rows further down stay empty to keep at least three lines visible.
            dom.prevGamesHeaders[0].text = Helpers.Lang("games", "opponent_name");
            dom.prevGamesHeaders[1].text = Helpers.Lang("games", "final_result");
            dom.prevGamesHeaders[2].text = Helpers.Lang("generic", "prize");
            dom.prevGamesHeaders[3].text = Helpers.Lang("generic", "crown");
            // Sets row color
            Color[] colors = new Color[]
            {
                new Color (   0, .345f, .019f, 1), //player won background color
                new Color (   0, .650f, .035f, 1), //player won outline color
                new Color (.552f,     0,     0, 1), //player lost background color
                new Color (.815f,     0,     0, 1)  //player lost outline color
            };
            // Sets friendly oo string
            String frText = Helpers.Lang("games", "friendly_game");
            // loops for all games
            // for loop that returns at least 3 lines in previous games
            for (var i = 0; i < Mathf.Max(archGames.Count, 3); i++)
            {
                // Sets game that check for not null games
                GameRecord game = i < archGames.Count ? archGames[i] : null;
                // Instantiates row objects
                GameObject row = GameObject.Instantiate(dom.prevGamePref, dom.prevGames, false);
                // When exists game:
                if (game != null)
                {
                    // Sets opponent name
                    row.transform.GetChild(4).GetComponent<Text>().text = Helpers.Persian(game.op_username);
                    // Sets result
                    Transform resTf = row.transform.GetChild(3);
                    // The dash separates the two scores shown by the Right and Left children.
                    resTf.GetComponent<Text>().text = "-";
                    GameObject rTf = resTf.Find("Right").gameObject;
                    rTf.SetActive(true);
                    rTf.GetComponent<Text>().text = game.op_result.ToString();
                    GameObject lTf = resTf.Find("Left").gameObject;
                    lTf.SetActive(true);
                    lTf.GetComponent<Text>().text = game.ur_result.ToString();
                    // Sets prize
                    if (game.is_friendly == 1)
                    {
                        // Friendly matches pay nothing, so the label child is shown and the crown
                        // and prize children are hidden.
                        row.transform.GetChild(0).gameObject.SetActive(true);
                        row.transform.GetChild(0).GetComponentInChildren<Text>().text = frText;
                        row.transform.GetChild(1).gameObject.SetActive(false);
                        row.transform.GetChild(2).gameObject.SetActive(false);
                    }
                    else
                    {
                        Transform prizeTf = row.transform.GetChild(2);
                        // The parent text is cleared so only the number child and the icon show
                        // the prize.
                        prizeTf.GetComponent<Text>().text = String.Empty;
                        Text txt = prizeTf.GetChild(1).GetComponent<Text>();
                        txt.text = Helpers.NumberFormat(game.money);
                        txt.gameObject.SetActive(true);
                        row.transform.GetChild(1).GetComponent<Text>().text = Helpers.NumberFormat(game.crowns);
                        // Diamond icon activator
                        prizeTf.GetChild(0).gameObject.SetActive(true);
                    }
                    // Checks for who is winner
                    if (game.winner_id > 0)
                    {
                        // Any winner other than the opponent counts as a win for the player; with
                        // winner_id 0 or below the row keeps its neutral colours, as in a draw.
                        bool win = game.winner_id != game.op_id;
                        // Changes background color
                        row.GetComponent<Image>().color = colors[win ? 0 : 2];
                        // Changes outline color
                        row.GetComponent<Outline>().effectColor = colors[win ? 1 : 3];
                    }
                    // Sets click event 
                    row.AddComponent<Button>().onClick.AddListener(() =>
                    {
                        // Goes to game in which player played or see it
                        ToGame(game.game_id);
                    });
                }
            }
        }

        /// <summary>
        /// Goes to friends page.
        /// </summary>
        public void ToFriendsPage()
        {
            Helpers.ClickSound();
            Helpers.ShowLoading(() =>
            {
                // The Friends window opens on the current player's own list, so initial data has
                // to be loaded.
                WindowManager.LoadWindow("Friends", new Dictionary<string, object>
                {
                    {"user_id", DataManager.initData.user.id}
                });
            });
        }

        /// <summary>
        /// Goes to invite friends page in settings.
        /// </summary>
        public void ToInvitePage()
        {
            Helpers.ClickSound();
            Helpers.ShowLoading(() =>
            {
                // The Settings window opens directly on its invite tab.
                WindowManager.LoadWindow("Settings", new Dictionary<string, object>
                {
                    {"tab", "invite"}
                });
            });
        }
    }
}
