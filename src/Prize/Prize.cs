/*
 * Shows the current prize campaign. Start runs GetData, which reuses a cached campaign when it is
 * still valid and otherwise asks the server, then clears the cached images and re-caches the
 * campaign. Both paths end in ProcessData, which splits the score into whole chances and a
 * remainder and then starts the countdown, the button labels, the bulleted description and the
 * image loading. Images are read from local files with a server fallback, and the loading overlay
 * is hidden once both have resolved. The button handlers open other windows through WindowManager,
 * passing parameter dictionaries.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

namespace Prize {
	[Serializable]
	public class Dom {
		[Header("Top Info")]
		public RectTransform chanceBar;
		public Text chanceText;
		public Text timer;
		
		[Header("Content")]
		public Image background;
		public RawImage foreground;
		public Text desc;
		
		[Header("Bottom Buttons")]
		public Text winners;
		public Text ranking;
		public Text rules;
	}
	
	/// <summary>
	/// Runtime state. ProcessData replaces score with the remainder left after whole chances are
	/// taken out, and cacheName names the file that holds the serialized campaign.
	/// </summary>
	public class Data {
		public PrizeCamp camp;
		public int score;
		public int chance;
		
		public string cacheName = "prize_camp.dta";
	}
	
	
	public class Prize : GameScene {
		
		private static GenericCB lr;
		private static GenericCB ls;
		
		[SerializeField]
		private Dom dom = new Dom();
		private Data data = new Data();
		
		
		
		/* ======== UPDATE OPERATIONS ========== */
		
		private void Start(){
			base.Start();
			GetData();
		}
		
		private void GetData(){
			// Get score/pace from initData
			data.score = DataManager.initData.prize_score;
			
			// Get camp info from local cache
			string localCamp = Helpers.GetFile(data.cacheName) as string;
			// The cached campaign is reused only when its id and version match initData and its
			// end time is still ahead; otherwise control falls through to the server request.
			if(localCamp != string.Empty){
				data.camp = Pathfinding.Serialization.JsonFx.JsonReader.Deserialize<PrizeCamp>(localCamp);
				if(data.camp.id == DataManager.initData.prize_id && data.camp.version == DataManager.initData.prize_version && data.camp.end > Helpers.CurTime()){
					ProcessData();
					return;
				}
			}
			
			// Get current prize info from server
			APIManager.CallAPI<PrizeCamp>("ap_get_prize_info", new Dictionary<string, object>(), delegate(GeneralResult res, APIRetType ret){
				if(ret == APIRetType.Success){
					data.camp = res as PrizeCamp;
					
					// Cleanup images
					Helpers.DeleteFile("prize_bg.png");
					Helpers.DeleteFile("prize_fg.png");
					
					// Cache prize info
					Helpers.SaveFile(data.cacheName, Pathfinding.Serialization.JsonFx.JsonWriter.Serialize(data.camp));
					
					ProcessData();
				}
			});
		}
		
		private void ProcessData(){
			// Splits the score into whole chances and a remainder: with score 250 and pace 100,
			// chance becomes 2 and score becomes 50.
			data.chance = (int)Mathf.Floor(data.score / data.camp.pace);
			data.score -= data.camp.pace * data.chance;
			
			StartCoroutine(TopInfo());
			Buttons();
			Desc();
			StartCoroutine(LoadImages());
		}
		private IEnumerator TopInfo(){
			// The bar fills by the leftover fraction of one pace, so 50 / 100 gives 0.5 in the
			// example above.
			dom.chanceBar.anchorMax = new Vector2((float)data.score / data.camp.pace, 1);
			dom.chanceText.text = "x" + data.chance;
			
			int rem = (int)(data.camp.end - Helpers.CurTime());
			// Refreshes the countdown once a second and stops once the campaign end time has
			// passed.
			while(rem >= 0){
				dom.timer.text = Helpers.CountdownText(rem);
				
				yield return new WaitForSeconds(1);
				rem = (int)(data.camp.end - Helpers.CurTime());
			}
		}
		private void Buttons(){
			dom.winners.text = Helpers.Lang("prize", "winners");
			dom.ranking.text = Helpers.Lang("prize", "ranking");
			dom.rules.text = Helpers.Lang("prize", "rules");
		}
		private void Desc(){
			// Wrap description
			Rect container = ((RectTransform)dom.desc.transform.parent).rect;
			int width = Helpers.WrapSize(container.width, dom.desc.fontSize) - 2;
			
			// Make each line into points
			string[] lines = data.camp.desc.Split(new string[]{"\n"}, StringSplitOptions.RemoveEmptyEntries);
			
			int i = 1;
			// Empty lines were already dropped, so each remaining line gets a coloured bullet and
			// is wrapped on its own. A newline is added only between lines, never after the last
			// one, and all of this is appended to whatever text the field already holds.
			foreach(string line in lines){
				dom.desc.text += Helpers.PersianWrap("<color=#ffd100>■</color> " + line, width);
				if(i < lines.Length){
					dom.desc.text += "\n";
				}
				i++;
			}
		}
		private IEnumerator LoadImages(){
			/* ==================== Background Image ==================== */
			
			// Load image from server
			string bg = APIManager.prizeImageAddress + data.camp.id + "bg.png";
			Texture2D txtBg = null;
			bool bgLoaded = false;
			
			
			// Load image from local
			Helpers.LoadImage("file://" + Helpers.GetFilePath("prize_bg.png"), delegate(object[] localImg){
				// A non-empty result means the cached file loaded; otherwise the image is fetched
				// from the server and saved under the same name for the next visit.
				if(localImg.Length > 0){
					bgLoaded = true;
					txtBg = localImg[0] as Texture2D;
				}
				else{
					Helpers.LoadImage(bg, delegate(object[] remoteImg){
						// The flag is set even when the remote load returns nothing, so the wait
						// below still ends and that image stays hidden.
						bgLoaded = true;
						
						if(remoteImg.Length > 0){
							txtBg = remoteImg[0] as Texture2D;
							
							// Save image
							Helpers.SaveFile("prize_bg.png", txtBg.EncodeToPNG());
						}
					});
				}
			});
			
			
			
			/* ==================== Foreground Image ==================== */
			
			// Load image from server
			string fg = APIManager.prizeImageAddress + data.camp.id + "fg.png";
			Texture2D txtFg = null;
			bool fgLoaded = false;
			
			
			// Load image from local
			Helpers.LoadImage("file://" + Helpers.GetFilePath("prize_fg.png"), delegate(object[] localImg){
				if(localImg.Length > 0){
					fgLoaded = true;
					txtFg = localImg[0] as Texture2D;
				}
				else{
					Helpers.LoadImage(fg, delegate(object[] remoteImg){
						fgLoaded = true;
						
						if(remoteImg.Length > 0){
							txtFg = remoteImg[0] as Texture2D;
							
							// Save image
							Helpers.SaveFile("prize_fg.png", txtFg.EncodeToPNG());
						}
					});
				}
			});
			
			

			/* Wait for Images to be loaded */
			while(!bgLoaded || !fgLoaded){
				// Polls every frame until both the background and foreground callbacks have
				// reported, whichever source each came from.
				yield return new WaitForEndOfFrame();
			}
			
			// Set loaded images
			if(txtBg != null){
				dom.background.sprite = Sprite.Create(
					txtBg,
					new Rect(0, 0, txtBg.width, txtBg.height),
					new Vector2(0.5f, 0.5f)
				);
				dom.background.gameObject.SetActive(true);
			}
			if(txtFg != null){
				dom.foreground.texture = txtFg;
				dom.foreground.SetNativeSize();
				dom.foreground.gameObject.SetActive(true);
			}
			// The loading overlay is hidden only after both image loads have resolved.
			Helpers.HideLoading();
		}
		
		
		
		// Winners Button
		public void Winners(){
			Helpers.ClickSound();
			
			// Check last camp for winners
			bool noWinner = data.camp.last_camp == 0;
			bool noLoad = data.camp.winners.Count <= 0;
			
			// A last_camp of 0 shows the first-campaign message; otherwise an empty winners list
			// shows the no-winners message, both as error type.
			if(noWinner || noLoad){
				Helpers.ShowMessage(Helpers.Lang("prize", noWinner ? "msg_first_camp" : "msg_no_winners", false), "error");
				return;
			}
			
			
			Helpers.ShowLoading(delegate{
				string name = "PrizeWinners";
				// PrizeWinners reads this entry back as a List<PrizeWinner>, so this key and that
				// type must stay in step with it.
				Dictionary<string, object> prms = new Dictionary<string, object>()
				{
					{ "winners", data.camp.winners }
				};
				WindowManager.LoadWindow(name, prms);
			});
		}
		
		// Rules Button
		public void Rules(){
			Helpers.ClickSound();
			Helpers.ShowLoading(delegate{
				string name = "Page";
				Dictionary<string, object> prms = new Dictionary<string, object>()
				{
					{ "page", "prize" }
				};
				WindowManager.LoadWindow(name, prms);
			});
		}
		
		// Ranking Button
		public void Ranking(){
			Helpers.ClickSound();
			Helpers.ShowLoading(delegate{
				string name = "Listing";
				Dictionary<string, object> prms = new Dictionary<string, object>()
				{
					{ "tab", 4 }
				};
				WindowManager.LoadWindow(name, prms);
			});
		}
		
		// Tooltip on press hold of any of the objects with a tip
		public void Tooltip(string key){
			RectTransform target = null;
			string text = string.Empty;
			
			switch(key){
				case "chance":
					target = (RectTransform)dom.chanceText.transform.parent;
					text = Helpers.Lang("tooltip", "prize_chance", false);
				break;
			}
			
			// Keys other than chance leave target null and show nothing; the target's instance id
			// serves as the tooltip id.
			if(target != null){
				Helpers.Tooltip(target.GetInstanceID().ToString(), target, text, 0);
			}
		}
		
		
		
		
	}
}
