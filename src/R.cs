/*
 * Loads the UI string table once: Chinese system languages get String/Chinese and every other
 * language gets String/English. The JSON is then deserialized into the static r_string, which the
 * rest of the code reads.
 */
using System;
using UnityEngine;
using Newtonsoft.Json;

public class R
{
    public static ResourceString r_string;

    public static void Init()
    {
        SystemLanguage systemLanguage = Application.systemLanguage;
        Debug.Log("System Language : " + systemLanguage.ToString());
        TextAsset textAsset;
        if (systemLanguage != SystemLanguage.Chinese && systemLanguage != SystemLanguage.ChineseTraditional && systemLanguage != SystemLanguage.ChineseSimplified)
        {
            textAsset = Resources.Load<TextAsset>("String/English");
        }
        else
        {
            textAsset = Resources.Load<TextAsset>("String/Chinese");
        }
        r_string = JsonConvert.DeserializeObject<ResourceString>(textAsset.text);
    }
}
