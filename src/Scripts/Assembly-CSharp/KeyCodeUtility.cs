/*
 * Turns a Unity KeyCode into a short label: digit keys lose the Alpha prefix, keypad keys get "Num
 * ", a few keys get symbols or abbreviations, and all others keep their enum name.
 */
using UnityEngine;

public class KeyCodeUtility
{
    public string GetStringFromKeyCode(KeyCode keyCode)
    {
        string name = keyCode.ToString();
        if (keyCode >= KeyCode.Alpha0 && keyCode <= KeyCode.Alpha9)
        {
            return name.Substring("Alpha".Length);
        }
        // Checked before the switch, so KeypadPlus gives "Num Plus", not "+".
        if (name.StartsWith("Keypad"))
        {
            return "Num " + name.Substring("Keypad".Length);
        }

        switch (keyCode)
        {
            case KeyCode.Plus: return "+";
            case KeyCode.Minus: return "-";
            case KeyCode.Equals: return "=";
            case KeyCode.Escape: return "Esc";
            case KeyCode.Mouse0: return "LMB";
            case KeyCode.Mouse1: return "RMB";
            case KeyCode.Mouse2: return "MMB";
            default: return name;
        }
    }
}
