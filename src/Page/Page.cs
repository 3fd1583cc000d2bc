/*
 * Renders a text page from a name given in the window parameters, or a fixed name when no initial
 * data is loaded. Its title and blocks come from LangManager. Each block gets an instance of the
 * block prefab with an optional title and its text wrapped to the content width, after which the
 * loading overlay is hidden.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;

using Page;
using LangManager;

namespace Page
{
	public class Data
	{
		public string pageName;
		public PageContent pageCont;
	}

	[Serializable]
	public class Dom
	{
		public Text title;
		public Transform content;

		public GameObject blockPref;
	}

	public class Page : GameScene
	{

		[SerializeField]
		private Dom dom = new Dom();
		private Data data = new Data();

		void Start()
		{
			base.Start ();
			GetData ();
		}

		private void GetData()
		{
			if(DataManager.initData == null)
			{
				data.pageName = "help_clan";
			}
			else
			{
				Dictionary<string, object> prms = WindowManager.GetWinParams(sceneName);
				// The window parameters must contain "page", or the indexer throws.
				data.pageName = prms["page"].ToString();
			}

			data.pageCont = LangManager.LangManager.GetPageContent(data.pageName);

			AfterData();
		}
		private void AfterData()
		{
			dom.title.text = Helpers.Persian(data.pageCont.title);

			int wrapSize = 0;

			foreach(PageBlock block in data.pageCont.blocks)
			{
				GameObject pref = Instantiate(dom.blockPref, dom.content, false);
				if(block.title != string.Empty)
				{
					pref.transform.Find("Title/Text").GetComponent<Text>().text = Helpers.Persian(block.title);
				}
				else
				{
					// A block with an empty title has its title object removed.
					Destroy(pref.transform.Find("Title").gameObject);
				}
				Text txt = pref.transform.Find("Text").GetComponent<Text>();
				// The wrap width is computed once, from the content width and the first block's
				// font size minus 9, and then reused for every block.
				if(wrapSize == 0)
				{
					wrapSize = Helpers.WrapSize((dom.content as RectTransform).rect.width, txt.fontSize) - 9;
				}
				txt.text = Helpers.PersianWrap(block.content, wrapSize);
			}

			Helpers.HideLoading();
		}

	}
}
