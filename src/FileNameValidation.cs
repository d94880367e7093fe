/*
 * Restricts a child input field to word characters, whitespace and hyphens by rewriting the field
 * after every change.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Text.RegularExpressions;

public class FileNameValidation : MonoBehaviour
{
    /// <summary>
    /// Holds the last accepted value. An edit that fails the pattern is reverted to it, and
    /// clearing the field resets it to empty.
    /// </summary>
    string fileName = "";
    InputField fileNameInput;
    // Start is called before the first frame update
    void Start()
    {
        fileNameInput = GetComponentInChildren<InputField>();
        fileNameInput.onValueChanged.AddListener(OnValueChange);
    }

    public void OnValueChange(string str)
    {
        if (CharacterValidation(str))
        {
            fileName = str;
        }
        else if (str == "")
        {
            fileName = "";
        }
        fileNameInput.text = fileName;
    }

    bool CharacterValidation(string str)
    {
        return Regex.IsMatch(str, @"^[\w\s-]+$");
    }
}
