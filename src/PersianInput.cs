/*
 * Mirrors the input's text into outputText each frame through Helpers.PersianWrap, recomputing the
 * wrap width from rect and font size until it is positive.
 */
using UnityEngine;
using UnityEngine.UI;

public class PersianInput : MonoBehaviour
{
    [SerializeField]
    private Text inputText;
    [SerializeField]
    private Text outputText;
    private int wrapSize = 0;

    void Update()
    {
        if (wrapSize <= 0)
            wrapSize = Helpers.WrapSize((outputText.transform as RectTransform).rect.width, outputText.fontSize) - 2;
        outputText.text = inputText.text == string.Empty ? string.Empty : Helpers.PersianWrap(inputText.text, wrapSize);
    }
}
