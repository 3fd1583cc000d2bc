/*
 * Animation-event hooks that end the question countdown and destroy this object.
 */
using UnityEngine;

public class CountAnim : MonoBehaviour {

	[SerializeField]
	private Question.Question question;
	
	public void CountDone () {

		question.EndCount ();
	}

	public void Suicide () {

		Destroy (this.gameObject);
	}
}
