using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// An on/off switch of the settings, over the Toggle on the same object; a click flips the Toggle
/// before its listeners read IsOn.
/// </summary>
public class ToggleHandler : MonoBehaviour {

	public void SetValue(bool on) {
		GetComponent<Toggle>().isOn = on;
	}

	public bool IsOn() {
		return GetComponent<Toggle>().isOn;
	}
}
