/*
 * Lists the winners passed in by the opening window, splitting them between a main table and an
 * other table. Start reads the winner list, builds one clickable row per winner and then hides the
 * loading overlay that Prize shows before opening this window. Each row opens the winner's profile
 * through the same show-loading-then-LoadWindow pattern.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace PrizeWinners {

	[System.Serializable]
	public class Dom {
		[Header("Main Winners")]
		public Text mainTitle;
		public Transform mainTable;
		public Text[] mainHeaders;
		public GameObject mainRowPref;
		
		[Header("Other Winners")]
		public Text otherTitle;
		public Transform otherTable;
		public Text[] otherHeaders;
		public GameObject otherRowPref;
	}
	
	public class Data {
		public List<PrizeWinner> winners;
	}


	public class PrizeWinners : GameScene {
		
		[SerializeField]
		private Dom dom = new Dom();
		private Data data = new Data();
		
		
		
		
		/* ======== UPDATE OPERATIONS ========== */
		
		private void Start(){
			base.Start();
			GetData();
			Winners();
			
			Helpers.HideLoading();
		}
		
		private void GetData(){
			// When initData is null, both initData and the winner list are filled by
			// deserialization instead, and the window params are not read.
			if(DataManager.initData == null){
				DataManager.initData = Pathfinding.Serialization.JsonFx.JsonReader.Deserialize<InitialData>(string.Empty);
				data.winners = new List<PrizeWinner>(Pathfinding.Serialization.JsonFx.JsonReader.Deserialize<PrizeWinner[]>(string.Empty));
				return;
			}
			
			// Get winners
			Dictionary<string, object> prms = WindowManager.GetWinParams(sceneName);
			data.winners = prms["winners"] as List<PrizeWinner>;
		}
		
		private void Winners(){
			dom.mainTitle.text = Helpers.Lang("prize", "main_winners");
			dom.otherTitle.text = Helpers.Lang("prize", "other_winners");
			
			dom.otherHeaders[0].text = dom.mainHeaders[0].text = Helpers.Lang("generic", "name");
			dom.otherHeaders[1].text = dom.mainHeaders[1].text = Helpers.Lang("generic", "prize");
			
			// Add winners
			foreach(PrizeWinner wn in data.winners){
				// An is_bold of 1 selects the main prefab and table and adds an avatar; any other
				// value goes to the other table.
				bool main = wn.is_bold == 1;
				GameObject row = Instantiate(main ? dom.mainRowPref : dom.otherRowPref, main ? dom.mainTable : dom.otherTable, false);
				
				Text[] txts = row.GetComponentsInChildren<Text>();
				// Indexes follow the order in which GetComponentsInChildren returns the row's Text
				// components: index 1 gets the name and index 0 gets the win.
				txts[1].text = Helpers.Persian(wn.first_name);
				txts[0].text = Helpers.Persian(wn.win);
				
				// Avatar
				if(main){
					Helpers.Avatar(row.transform.Find("TD/Avatar").gameObject, wn.photo);
				}
				
				// Click event
				int id = wn.user_id;
				row.GetComponent<Button>().onClick.AddListener(delegate{ToUserProfile(id);});
			}
		}
		
		private void ToUserProfile(int userId){
			Helpers.ClickSound();
			Helpers.ShowLoading(delegate{
				string name = "Profile";
				Dictionary<string, object> prms = new Dictionary<string, object>()
				{
					{ "uid", userId }
				};
				WindowManager.LoadWindow(name, prms);
			});
		}
		
	}
}
