using UnityEngine;

namespace Questions {
	public class Data {
		public UserQuestions api;
		public int rowsCount = 5;
		/// <summary>
		/// Background and outline of a filled row.
		/// </summary>
		public Color[] rowColors = new Color[] {
			new Color(0f, .305f, .525f, 1f),
			new Color(0f, .160f, .243f, 1f)
		};
	}
}
