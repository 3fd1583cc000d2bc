using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

namespace Popup {

	public class Popup : MonoBehaviour {
		
		[SerializeField] private Dom dom = new Dom();
		[HideInInspector] public Data data = new Data();
		[HideInInspector] public Params prms = new Params();
		
		/// <summary>
		/// Escape and Update only close the popup when a cancel button or the close icon is shown,
		/// so popups with neither stay open until a button callback closes them.
		/// </summary>
		private bool closable { get { return prms.cancelLabel != string.Empty || prms.closeIcon; } }
		
		
		/* ======== UPDATE OPERATIONS ========== */
		
		private void Start(){
			// The counter goes up as soon as the popup starts, before any params are read, so
			// every opened popup is counted once.
			WindowManager.openPops++;
			
			// Assign popup params
			ParseParams();
			
			// Play error sound when popup pops (Show error type only)
			PlaySound();
			
			// Adjust popup and elements
			PrepareDom();
			
			
			// Adjust popup box height to its content
			StartCoroutine(PopupHeight());
		}
		
		private void ParseParams(){
			// Params are taken from the shared WindowManager slot, replacing the instance
			// defaults, so they must be set there before this popup starts.
			prms = WindowManager.popParams;
			
			// Prepare type text
			if(prms.contentText != string.Empty){
				// Text content wins over an object: when both are given, the object is dropped and
				// never instantiated.
				prms.contentObject = null;
				data.isText = true;
			}
			
			
			// Show icon instead of title if type is given
			if(prms.type != string.Empty){
				prms.title = string.Empty;
			}
			
			
			// Set confirm and cancel labels
			if(prms.extraButtons.Count > 0){
				// Extra buttons replace the confirm and cancel pair entirely, whatever labels were
				// passed.
				prms.confirmLabel = string.Empty;
				prms.cancelLabel = string.Empty;
			}
			else{
				if(prms.confirmLabel == "default"){
					if(prms.type == "error"){
						// Hide confirm button in error message dialog
						prms.confirmLabel = string.Empty;
					}
					else{
						prms.confirmLabel = Helpers.Lang("generic", "confirm", true);
					}
				}
				if(prms.cancelLabel == "default"){
					if(prms.type == "success"){
						// Hide cancel button in success message dialog
						prms.cancelLabel = string.Empty;
					}
					else if(prms.type == "error" || prms.confirmLabel == string.Empty){
						// When there is no confirm button, the cancel button is labelled
						// "confirm", so the only button still reads as an acknowledgement.
						prms.cancelLabel = Helpers.Lang("generic", "confirm", true);
					}
					else{
						prms.cancelLabel = Helpers.Lang("generic", "cancel", true);
					}
				}
			}
			
			
			// Set popup height if 0, and adjust maxHeight accordingly
			if(prms.height > 0){
				// A fixed height turns the max height off; PopupHeight then uses the fixed value.
				prms.maxHeight = 0;
			}
			else if(prms.maxHeight == 0){
				// Zero means use the default cap of 70% of the canvas height, e.g. 1280 * .7 =
				// 896.
				prms.maxHeight = dom.canvasRect.rect.height * .7f;
			}
			else if(prms.maxHeight <= 0){
				// Any negative max height means the cap is the full canvas height.
				prms.maxHeight = dom.canvasRect.rect.height;
			}
		}
		private void PrepareDom(){
			// Set depth
			if(prms.zIndex > 0){
				dom.canvas.sortingOrder = prms.zIndex;
			}
			
			// Change container color
			if(prms.color != "white"){
				dom.popup.GetComponent<Image>().color = data.bgColors[prms.color][0];
				dom.popup.GetComponent<Outline>().effectColor = data.bgColors[prms.color][1];
			}
			
			// Hide title if none (Title container will be shown on change showing an icon depending on type)
			if(prms.title == string.Empty){
				// Removing the title's parent also removes its container, so the title text is
				// never written when it is empty.
				Destroy(dom.title.transform.parent.gameObject);
				
				// Show an icon in the title part if type is given
				if(prms.type != string.Empty){
					// Error popups show the icon object as laid out in the prefab; only other
					// types get recoloured and given the check or confirm texture.
					if(prms.type != "error"){
						Transform colorHolder = dom.icon.transform.Find("BG/Image");
						colorHolder.GetComponent<Image>().color = data.titleColors[prms.type][0];
						colorHolder.GetComponent<Outline>().effectColor = data.titleColors[prms.type][1];
						
						RawImage icon = dom.icon.transform.Find("Icon").GetComponent<RawImage>();
						icon.texture = prms.type == "success" ? dom.checkIcon : dom.confirmIcon;
						icon.SetNativeSize();
					}
					
					dom.icon.SetActive(true);
				}
			}
			else{
				dom.title.text = prms.title;
			}
			
			
			
			// Set popup width according to params
			RectTransform content = (RectTransform)(dom.content.transform);
			if(prms.width > 0){
				dom.popup.sizeDelta = new Vector2(prms.width, dom.popup.sizeDelta.y);
			}
			
			// Set content paddings
			if(prms.topPad > 0){
				content.offsetMax = new Vector2(content.offsetMax.x, prms.topPad * -1);
				
				// Change close button position if the padding is less than 50
				if(prms.topPad <= 50){
					RectTransform close = (RectTransform)(dom.closeIcon.transform);
					close.anchoredPosition = new Vector2(close.anchoredPosition.x, close.anchoredPosition.y + 30);
				}
			}
			if(prms.botPad > 0){
				content.offsetMin = new Vector2(content.offsetMin.x, prms.botPad);
			}
			
			// The bitwise OR is positive when at least one padding is positive and none is
			// negative.
			if((prms.contTopPad | prms.contBotPad | prms.contLeftPad | prms.contRightPad) > 0){
				VerticalLayoutGroup contLayout = dom.content.content.GetComponent<VerticalLayoutGroup>();
				if(prms.contTopPad > 0){
					contLayout.padding.top = prms.contTopPad;
				}
				if(prms.contBotPad > 0){
					contLayout.padding.bottom = prms.contBotPad;
				}
				if(prms.contLeftPad > 0){
					contLayout.padding.left = prms.contLeftPad;
				}
				if(prms.contRightPad > 0){
					contLayout.padding.right = prms.contRightPad;
				}
			}
			
			
			int width;
			
			// Set popup content
			if(data.isText){
				// Get the width of the text area
				Rect container = dom.content.content.rect;
				// 40 is taken off the container width before it is turned into a wrap width for
				// this font size.
				width = Helpers.WrapSize(container.width - 40, dom.contentText.fontSize);
				
				dom.contentText.text = Helpers.PersianWrap(prms.contentText, width);
				if(prms.color == "blue"){
					dom.contentText.color = new Color(1, 1, 1, 1);
				}
			}
			else if(prms.contentObject != null){
				Destroy(dom.contentText.gameObject);
				
				// Instantiate object
				prms.contentObject = Instantiate(prms.contentObject, dom.content.content, false);
				if(!prms.contentObject.activeSelf){
					prms.contentObject.SetActive(true);
				}
				
				// Setup scrolling and event for Toggles
				if(prms.contentObject.GetComponent<ToggleGroup>()){
					Toggle[] tgs = prms.contentObject.GetComponentsInChildren<Toggle>();
					foreach(Toggle tog in tgs){
						// The same listener fires when a toggle is switched off, so the isOn check
						// confirms only on selection.
						tog.onValueChanged.AddListener(delegate(bool a){
							if(tog.isOn){
								Helpers.ClickSound();
								Confirm();
							}
						});
						data.scrollToToggle = true;
					}
				}
			}
			
			
			if(prms.prePop != null){
				GameObject pre = Instantiate(prms.prePop, dom.popup.transform, false);
				pre.SetActive(true);
				pre.transform.SetAsFirstSibling();
			}
			if(prms.postPop != null){
				GameObject post = Instantiate(prms.postPop, dom.popup.transform, false);
				post.SetActive(true);
				post.transform.SetAsLastSibling();
			}
			
			
			// This starts at 2 for confirm and cancel; each hidden button takes one off, so 0
			// means no buttons remain.
			int buttons = 2;
			// Setup Extra Buttons
			if(prms.extraButtons.Count > 0){
				buttons += prms.extraButtons.Count;
				dom.extraButtons.gameObject.SetActive(true);
				foreach(ExtraButton eb in prms.extraButtons){
					// The id is copied into a local so each listener keeps its own button's id.
					string id = eb.id;
					
					GameObject btn = Instantiate(dom.extraButtonPref, dom.extraButtons, false);
					btn.GetComponentInChildren<Text>().text = eb.text;
					btn.GetComponent<Button>().onClick.AddListener(delegate{ExtraButton(id);});
					if(eb.icon != string.Empty){
						Transform icon = btn.transform.Find(eb.icon + " Icon");
						if(icon != null){
							icon.gameObject.SetActive(true);
						}
					}
				}
			}
			else{
				Destroy(dom.extraButtons.gameObject);
			}
			
			// Hide confirmButton and cancelButton if no label is given
			if(prms.confirmLabel == string.Empty){
				Destroy(dom.confirmButton.transform.parent.gameObject);
				buttons--;
			}
			else{
				dom.confirmButton.text = prms.confirmLabel;
			}
			if(prms.cancelLabel == string.Empty){
				Destroy(dom.cancelButton.transform.parent.gameObject);
				buttons--;
			}
			else{
				dom.cancelButton.text = prms.cancelLabel;
			}
			
			// Hide closeIcon if closable param is false
			if(!prms.closeIcon){
				Destroy(dom.closeIcon);
			}
			
			
			// Hide buttonholder if there are no buttons
			if(buttons <= 0){
				Destroy(dom.buttonHolder);
			}
			
			// If naked popup and no bottom padding is given,
			// Decrease its size and content area size by padding of the button holder
			if(buttons <= 0 && prms.botPad <= 0 && prms.contentObject != null){
				// With no buttons and no bottom padding, 33 units of space kept for the button
				// holder are removed from the content and the box.
				content.offsetMin = new Vector2(content.offsetMin.x, 33);
				dom.popup.sizeDelta = new Vector2(dom.popup.sizeDelta.x, dom.popup.sizeDelta.y - 33);
			}
		}
		private void PlaySound(){
			if(!data.closing && prms.type == "error"){
				Helpers.PlaySound(dom.sound);
			}
		}
		
		
		IEnumerator PopupHeight(){
			Rect content = dom.content.content.rect;
			// A zero height means layout hasn't run yet, so measuring waits one frame.
			if(content.height <= 0){
				yield return new WaitForEndOfFrame();
			}
			
			// Wrap texts in contentObject
			if(!data.isText && prms.wrapTexts.Count > 0){
				foreach(string node in prms.wrapTexts){
					Transform txtPos = prms.contentObject.transform.Find(node);
					if(txtPos == null){
						continue;
					}
					
					Text txt = txtPos.GetComponent<Text>();
					if(txt == null){
						continue;
					}
					
					Rect txtRect = ((RectTransform)txt.transform).rect;
					int width = Helpers.WrapSize(txtRect.width, txt.fontSize);
					txt.text = Helpers.PersianWrap(txt.text, width);
				}
				// Wrapping changes text heights, so measuring waits another frame for the layout
				// to rebuild.
				yield return new WaitForEndOfFrame();
			}
			
			
			// Calculate popup size
			RectTransform rect = (RectTransform)dom.content.transform;
			// Box height is the content height plus the top and bottom offsets of the scroll area.
			float height = dom.content.content.rect.height + Mathf.Abs(rect.offsetMin.y) + Mathf.Abs(rect.offsetMax.y);
			
			// Set fixed height for popup if prms.height > 0
			if(prms.height > 0){
				height = prms.height;
			}
			else if(prms.maxHeight > 0 && height > prms.maxHeight) {
				height = prms.maxHeight;
			}
			dom.popup.sizeDelta = new Vector2(dom.popup.sizeDelta.x, height);
			
			// Set height for contentText for css height manipulation
			if(prms.height > 0 && data.isText){
				dom.contentText.GetComponent<LayoutElement>().preferredHeight = rect.rect.height;
			}
			
			
			// Invoke after initialization
			if(prms.onInit != null){
				prms.onInit(prms.contentObject);
			}
			
			
			// Scroll to toggle
			ScrollToToggle();
			
			// Disable scrolling if content's height is less than max height
			content = dom.content.content.rect;
			// Scrolling is turned off when the content fits inside the visible area.
			if(content.height <= rect.rect.height){
				dom.content.vertical = false;
			}
			
			
			dom.anim.enabled = true;
		}
		
		private void ScrollToToggle(){
			if(!prms.scrollToToggle || !data.scrollToToggle){
				return;
			}
			
			RectTransform container = (RectTransform)dom.content.content.transform;
			foreach(Toggle tog in prms.contentObject.GetComponentsInChildren<Toggle>()){
				if(tog.isOn){
					RectTransform togRect = tog.GetComponent<RectTransform>();
					float contHeight = Mathf.Abs(container.rect.height);
					
					// Scroll target: the toggle's bottom edge if its midpoint is in the lower
					// half, otherwise its top edge, then flipped because 1 is the top.
					float pos = Mathf.Abs((togRect.offsetMin.y + togRect.offsetMax.y) / 2);
					pos = Mathf.Abs(pos > contHeight / 2 ? togRect.offsetMin.y : togRect.offsetMax.y);
					dom.content.verticalNormalizedPosition = 1 - (pos / contHeight);
					break;
				}
			}
		}
		
		
		
		/* ======== POPUP OPERATIONS ========== */
		
		public void Close(bool confirm = false){
			// onClose runs only on a plain close, not after a confirm or extra button.
			if(!confirm && prms.onClose != null){
				prms.onClose();
			}
			
			data.closing = true;
			dom.anim.SetBool("Unload", true);
		}
		
		public void Confirm(){
			// Invoke Confirmation callback
			if(prms.onConfirm != null && !prms.onConfirm(prms.contentObject)){
				return;
			}
			
			Close(true);
		}
		private void ExtraButton(string id){
			Helpers.ClickSound();
			if(prms.onExtra != null && !prms.onExtra(id)){
				return;
			}
			
			Close(true);
		}
		
		public void ClickSound(){
			Helpers.ClickSound();
		}
		
		
		
		
		/* ======== LISTENERS ========== */
		
		void Update(){
			// Close the popin (If closable and not already closing) if ESC key is pressed
			if(closable && !data.closing && Input.GetKeyUp(KeyCode.Escape)){
				Close();
			}
		}
		
		
	}
}
