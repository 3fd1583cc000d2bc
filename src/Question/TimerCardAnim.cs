using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Frost over the timer while the timer card holds it; counts the frozen seconds down, then hides.
/// </summary>
public class TimerCardAnim : MonoBehaviour {

	public void Play (int seconds) {
		gameObject.SetActive(true);
		StartCoroutine(Freeze(seconds));
	}

	public void Stop () {
		StopAllCoroutines();
		gameObject.SetActive(false);
	}

	IEnumerator Freeze (int seconds) {
		CanvasGroup group = GetComponent<CanvasGroup>();
		Text count = GetComponentInChildren<Text>();
		for (float left = seconds; left > 0; left -= Time.deltaTime) {
			count.text = Mathf.CeilToInt(left).ToString();
			group.alpha = Mathf.Min(1, left);
			yield return null;
		}
		gameObject.SetActive(false);
	}
}
