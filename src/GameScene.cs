using UnityEngine;

/// <summary>
/// Base of every window's script; a window is the scene of the same name.
/// </summary>
public class GameScene : MonoBehaviour {
	/// <summary>
	/// The window's name, the key of its params in WindowManager.
	/// </summary>
	[HideInInspector]
	public string sceneName;

	protected void Start() {
		sceneName = gameObject.scene.name;
		Helpers.GALogScreen(sceneName);
	}

	protected void OnDestroy() {
		// A back handler of this window must not outlive it.
		if (WindowManager.backButtonCB != null && WindowManager.backButtonCB.Target == (object)this) {
			WindowManager.backButtonCB = null;
		}
	}
}
