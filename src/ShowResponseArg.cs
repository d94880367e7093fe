/*
 * Shows a name and value in optional Text and InputField references, cutting values longer than
 * 1024 characters to their first 1024.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShowResponseArg : MonoBehaviour
{
    public Text argName;
    public InputField argValue;

    public void ShowArg(string name, string value)
    {
        if (argName)
        {
            argName.text = name;
        }
        if (argValue)
        {
            if (value.Length > 1024)
            {
                argValue.text = value.Substring(0, 1024);
            }
            else
            {
                argValue.text = value;
            }            
        }
        
    }

    /// <summary>
    /// Unity also calls Reset when the component is added or reset in the Inspector.
    /// </summary>
    public void Reset()
    {
        if (argName)
        {
            argName.text = "";
        }
        if (argValue)
        {
            argValue.text = "";
        }
    }
}
