/*
 * State for the clan screen: the loaded clan, the viewer's role flags, a grey material and
 * war-status colors.
 */
using UnityEngine;

namespace Clan {
    public class Data {
        public ClanData clan;
        public bool myClan;
        public bool amAdmin;
        public bool amCreator;
        public Material greyMat;
        public bool passPopReady;
        public bool warStCol;
        public Color warStBg;
        public Color warStBr;
        public Color warStLn;
    }
}
