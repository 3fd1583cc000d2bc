/*
 * Inspector references for the clan screen, grouped by Header attributes into clan info, the
 * current game, and buttons. It only holds references and has no behaviour.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Clan {
    [Serializable]
    public class Dom {
        /// <summary>
        /// Most stats are a label Text paired with a value Text; members holds one Text per entry,
        /// and the war status has its own image, outline, line, buttons and countdown.
        /// </summary>
        [Header("Info")]
        public GameObject avatar;
        public GameObject avatarEdit;
        public Text clanName;
        public Text clanCreator;
        public Image warStatus;
        public Outline warStatusBr;
        public RawImage warLine;
        public GameObject warReady;
        public Text warReadyText;
        public GameObject warGreenButton;
        public Text warGreenButtonText;
        public GameObject warRedButton;
        public Text warRedButtonText;
        public Text warText;
        public Text countdown;
        public GameObject searchIcon;
        public Text clanDesc;
        public Text clanRankLabel;
        public Text clanRank;
        public Text clanStarsLabel;
        public Text clanStars;
        public Text clanWinsLabel;
        public Text clanWins;
        public Text clanCoinsLabel;
        public Text clanCoins;
        public Text clanMembersLabel;
        public Text clanMemberNum;
        public Text[] members;
        /// <summary>
        /// Host and guest mirror each other: an avatar RectTransform, a name, a score Image with
        /// its Outline, and the score text.
        /// </summary>
        [Header("Game")]
        public GameObject game;
        public GameObject noGame;
        public Text noGameText;
        public GameObject rounds;
        public Text roundsText;
        public GameObject vs;
        public GameObject live;
        public Text gameTitle;
        public GameObject gameDone;
        public Text gameDoneText;
        public GameObject host;
        public RectTransform hostAvatar;
        public Text hostName;
        public Image hostScore;
        public Outline hostScoreBr;
        public Text hostScoreText;
        public GameObject guest;
        public RectTransform guestAvatar;
        public Text guestName;
        public Image guestScore;
        public Outline guestScoreBr;
        public Text guestScoreText;
        /// <summary>
        /// Besides the buttons this group holds a grey sprite and material, and the password
        /// popup's input label and description.
        /// </summary>
        [Header("Buttons")]
        public Sprite greyButton;
        public Material greyMaterial;
        public Image chat;
        public Text chatNum;
        public GameObject exit;
        public Text exitText;
        public Image donate;
        public GameObject settings;
        public GameObject join;
        public GameObject clans;
        public Text clansText;
        public Text joinText;
        public GameObject passPop;
        public Text passInputLabel;
        public Text passPopDesc;
    }
}
