using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Games
{
    /// <summary>
    /// Scene references for the games list, set in the inspector.
    /// </summary>
    [Serializable]
    public class Dom
    {
        public Text friendlyGame;
        public Text inviteFriends;
        public Text invitePrize;

        [Header("Open games")]
        public Text openGamesTitle;
        public Text urTurnText;
        public Text opTurnText;
        public Text[] openGamesHeaders = new Text[4];
        public GameObject prfOpenGamesRow;
        public GameObject openGamesCont;
        public Texture friendlyGameSprite;
        public Texture clanGameSprite;

        [Header("Previous games")]
        public Text prevGamesTitle;
        public Text[] prevGamesHeaders = new Text[4];
        public GameObject prevGamePref;
        public Transform prevGames;

        /// <summary>
        /// Countdowns of the open games still running, filled at runtime.
        /// </summary>
        [HideInInspector]
        public List<Timer> timers = new List<Timer>();
    }

    /// <summary>
    /// A row's time-left text and the server time its game ends.
    /// </summary>
    public class Timer
    {
        public Text text;
        public long end;
    }
}
