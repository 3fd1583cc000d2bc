using System.Collections.Generic;
using UnityEngine;

namespace Inbox {
	public class Data {

		// Main inbox message object.
		public InboxMain main;

		// Messages.
		public Dictionary<int, Message> msgs;

		// Message row game objects.
		public Dictionary<int, GameObject> rows;

		/* Table. */

		// Active tab.
		public int actTab;

		// Wrap words size.
		public int wrapSize;
	}
}
