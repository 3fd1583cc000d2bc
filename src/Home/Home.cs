using System;
using UnityEngine;
using UnityEngine.UI;

namespace Home
{
    /// <summary>
    /// Dom is the UI of page.
    /// </summary>
    [Serializable]
    public class Dom
    {
        //User Infos
        [Header("User Info")]
        public GameObject avatar;
        /// <summary>
        /// These texts are filled from the user's data when the home page is built.
        /// </summary>
        public Text crowns;
        public Text lives;
        public Text lifeTime;
        public Text coins;
        public Text diamonds;
        public Text level;
        public RectTransform levelBar;
        // Play Buttons
        [Header("Play Buttons")]
        public Text multiplayer;
        /// <summary>
        /// Labels on the play buttons, set from translated strings.
        /// </summary>
        public Text singlePlayer;
        public Text gamesList;
        // Charity
        public GameObject charityPop;
        /// <summary>
        /// Parts of the charity pop-up, only shown once its data is ready.
        /// </summary>
        public Text charityPopDesc;
        public Text charityDonationLabel;
        public Text charityDonationNum;
        public Text charityRankLabel;
        public Text charityRankNum;
        public Text charityVideoButton;
        public Text charityDiamondButton;
        //others buttons
        [Header("Other Buttons")]
        public Text shop;
        public Text rank;
        public Text prize;
        public Text prizeCount;
        public GameObject prizeIcon;
        /// <summary>
        /// A second prize icon shown next to the normal one.
        /// </summary>
        public GameObject noroozPrizeIcon;
        public Text clans;
        public Text myClan;
        public Text clansList;
        //Charity Texts
        [Header("Charity")]
        public Text[] charity = new Text[4];
    }

    /// <summary>
    /// Data is Property that will be filled for scene and action in scene.
    /// </summary>
    public class Data
    {
        // User data 
        public UserData user;
        // Inifinity life in form of remained time from now
        public long infLife = 0;
        // MOdel is from Init Data or this file will get it from server 
        public bool fromInit = false;
        // Clan menu should be opened
        public bool clanMenu = false;
        // Charity Pop is ready to show or not 
        public bool charityPopReady = false;
        // It should get data from server
        public bool init = true;
        //show prize camp icon
        public bool prizeCamp = true;
        //Wizard step
        public int wizardStep = 3;
    }
}
