/*
 * On/off switch: StateSwitcher moves SwitchObj to one of two fixed local positions and recolours
 * it and its Outline from CurrentState. Start fixes those positions, makes the grandparent panel's
 * Button inert, applies the initial state and wires clicks to OnClick, which flips the state.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class Switches : MonoBehaviour
{
    [SerializeField]
    private GameObject SwitchObj;
    public bool CurrentState;

    private Vector3 FalsePos, TruePos;

    void Start()
    {
        FalsePos = new Vector3(23, -4, 0);
        TruePos = new Vector3(78, -4, 0);
        // SwitchObj's grandparent must carry a Button.
        Button panel = SwitchObj.transform.parent.parent.GetComponent<Button>();
        panel.transition = Selectable.Transition.None;
        panel.interactable = false;
        // Runs after the positions are set, since it reads them.
        StateSwitcher();
        Button btn = SwitchObj.GetComponent<Button>();
        btn.onClick.AddListener(() => { OnClick(); });
    }

    public void OnClick()
    {
        CurrentState = !CurrentState;
        StateSwitcher();
    }

    private void StateSwitcher()
    {
        Image img = SwitchObj.GetComponent<Image>();
        if (!CurrentState)
        {
            SwitchObj.transform.localPosition = FalsePos;
            img.color = new Color(0.8196f, 0.8509f, 0.8745f);
            Outline otl = SwitchObj.GetComponent<Outline>();
            otl.effectColor = new Color(0.3254f, 0.33f, 0.3411f);
        }
        else
        {
            SwitchObj.transform.localPosition = TruePos;
            img.color = new Color(0f, 1f, 0.1176f);
            Outline otl = SwitchObj.GetComponent<Outline>();
            otl.effectColor = new Color(0f, 0.396f, 0.047f);
        }
    }
}
