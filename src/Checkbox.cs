/*
 * A Unity component that stores a checkbox's name and value as two strings.
 */
using UnityEngine;

public class Checkbox : MonoBehaviour
{
    public string chkName;
    public string chkValue;
}
