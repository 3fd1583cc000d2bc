/*
 * Animates a holiday prize graphic: a fish rect that keeps stretching between two widths, and
 * bubbles spawned at random intervals. FishSwim runs one 0.8-second stretch, then starts itself
 * again in the opposite direction. BubbleUp creates a bubble with a random sprite every 0.1–1
 * seconds and hands it to MoveBubble, which moves it to the top of the container over 1–2 seconds
 * and destroys it.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class NoroozPrize : MonoBehaviour {

	// Dom
	[SerializeField] private RectTransform fish;
	[SerializeField] private Sprite[] bubbleSprites;
	[SerializeField] private RectTransform bubbleCont;
	[SerializeField] private GameObject bubblePref;

	// Initial fish width
	private float[] fishWidth = new float[] {64f, 55f};

	// Initial bubble pos
	private Vector2 bubblePosMax = Vector2.zero;

	// Use this for initialization.
	private void Start() {
		this.StartCoroutine(this.FishSwim(false));
		this.StartCoroutine(this.BubbleUp());
	}

	// Makes fish swim.
	private IEnumerator FishSwim(bool rev) {
		float src = fishWidth[!rev ? 0 : 1];
		float trg = fishWidth[rev ? 0 : 1];
		float stp = 0f;
		float time = .8f;
		while (stp < 1f) {
			// At 60 fps, deltaTime 0.0167 / 0.8 adds about 0.021 per frame, so one stretch takes
			// about 48 frames.
			stp += Time.deltaTime / time;
			fish.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, Mathf.Lerp(src, trg, stp));
			yield return new WaitForEndOfFrame();
		}
		// The final width is set exactly, since stp can pass 1 on the last frame.
		fish.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, trg);
		this.StartCoroutine(this.FishSwim(!rev));
	}

	// Makes bubbles up.
	private IEnumerator BubbleUp() {
		while(true) {
			this.StartCoroutine( this.MoveBubble(this.NewBubble()) );
			yield return new WaitForSeconds( Random.Range(.1f, 1f) );
		}
	}
	// Moves a bubble.
	private IEnumerator MoveBubble(RectTransform bubble) {
		// The target bounds are computed from the container's rect and kept once its height is
		// positive; until then they are recomputed for each bubble.
		if (bubblePosMax.y <= 0) {
			bubblePosMax = new Vector2(-1f * bubbleCont.rect.width, bubbleCont.rect.height);
		}
		// The x target lies between 0 and minus the container width, and y is the container
		// height.
		Vector2 trg = new Vector2(Random.Range(0f, bubblePosMax.x), bubblePosMax.y);
		float stp = 0f;
		float time = Random.Range(1f, 2f);
		while (stp < 1f) {
			stp += Time.deltaTime / time;
			bubble.anchoredPosition = Vector2.Lerp(Vector2.zero,  trg, stp);
			yield return new WaitForEndOfFrame();
		}
		Destroy(bubble.gameObject);
	}
	// Returns new bubble.
	private RectTransform NewBubble() {
		GameObject go = Instantiate(bubblePref, bubbleCont, false);
		int ind = Random.Range(0, this.bubbleSprites.Length);
		Image img = go.GetComponent<Image>();
		img.sprite = this.bubbleSprites[ind];
		img.SetNativeSize();
		img.color = Color.white;
		return go.transform as RectTransform;
	}
}
