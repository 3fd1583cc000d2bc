/*
 * Each frame, Label shows "..." plus a localized search prompt while SearchInput is empty, and is
 * blank otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

public class Search : MonoBehaviour
{
    [SerializeField]
    private Text Label;
    [SerializeField]
    private Text SearchInput;

    void Start()
    {
        
    }

    void Update()
    {
        if (SearchInput.text == string.Empty)
        {
            Label.text = "..." + Helpers.Lang("clan", "search", true);
        }
        else
        {
            Label.text = string.Empty;
        }
    }
}
