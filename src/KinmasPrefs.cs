/*
 * Persists the login session and per-user settings in Unity PlayerPrefs, and every string passes
 * through CyptoUtil encryption on the way in and decryption on the way out. The typed setters and
 * getters convert objects to JSON and go through the private SetString/GetString pair. The
 * per-user configuration is stored under a key equal to the stored account's lower-cased email, so
 * account info has to be saved before any configuration call. Device setting and default angle
 * config are read-modify-write operations on that one configuration record.
 */
using System;
using UnityEngine;
using KinmasMaster.Models;
using Newtonsoft.Json;

public class KinmasPrefs
{
    private static readonly string KEY_TOKEN = "token";

    private static readonly string KEY_MEMBER_ID = "member_id";

    private static readonly string KEY_ACCOUNT_INFO = "account_info";

    private static readonly string KEY_AUTO_LOGIN = "auto_login";

    private static void SetString(string key, string value)
    {
        // Saving straight away writes the value to disk instead of leaving it until the
        // application quits.
        PlayerPrefs.SetString(key, CyptoUtil.AESEncrypt(value));
        PlayerPrefs.Save();
    }

    private static string GetString(string key)
    {
        string encrypted = PlayerPrefs.GetString(key);
        // PlayerPrefs returns the empty string for a missing key. That value is passed back
        // without decrypting, so callers test for "" to mean the value is not stored.
        if (encrypted != "")
        {
            return CyptoUtil.AESDecrypt(encrypted);
        }
        else
        {
            return "";
        }
    }

    public static void SetToken(TokenDO token)
    {
        SetString(KEY_TOKEN, JsonConvert.SerializeObject(token));
    }

    public static TokenDO GetToken()
    {
        return JsonConvert.DeserializeObject<TokenDO>(GetString(KEY_TOKEN));
    }

    public static void SetMemberID(string member_id)
    {
        SetString(KEY_MEMBER_ID, member_id);
    }

    public static string GetMemberID()
    {
        return GetString(KEY_MEMBER_ID);
    }

    public static void SetAccountInfo(AccountInfo accountInfo)
    {
        SetString(KEY_ACCOUNT_INFO, JsonConvert.SerializeObject(accountInfo));
    }

    public static AccountInfo GetAccountInfo()
    {
        string json = GetString(KEY_ACCOUNT_INFO);
        // With no stored account info this returns null, and Clear relies on that.
        if (json != "")
        {
            return JsonConvert.DeserializeObject<AccountInfo>(json);
        }
        return null;
    }

    public static void SetAutoLogin(bool autoLogin)
    {
        SetString(KEY_AUTO_LOGIN, autoLogin.ToString());
    }

    public static bool GetAutoLogin()
    {
        // The flag is stored as the bool's string form, so only a stored value equal to
        // true.ToString() means enabled. A missing key reads as false.
        return GetString(KEY_AUTO_LOGIN) == true.ToString();
    }

    public static void SetDeviceSetting(UserDeviceSetting setting)
    {
        // The whole configuration is fetched (a default is created if none exists), one field is
        // replaced and the record is written back. Other fields such as defaultAngleConfigs keep
        // their values.
        UserConfiguration config = GetUserConfiguration();
        config.deviceSetting = setting;
        SetUserConfiguration(config);
    }

    public static UserDeviceSetting GetDeviceSetting()
    {
        return GetUserConfiguration().deviceSetting;
    }

    public static void SetUserConfiguration(UserConfiguration config)
    {
        SetString(GetAccountInfo().email.ToLower(), JsonConvert.SerializeObject(config));
    }

    public static UserConfiguration GetUserConfiguration()
    {
        string json = GetString(GetAccountInfo().email.ToLower());
        UserConfiguration result;
        if (json != "")
        {
            // Stored JSON that cannot be deserialized into the current shape is replaced by a
            // fresh default configuration.
            try
            {
                result = JsonConvert.DeserializeObject<UserConfiguration>(json);
            }
            catch
            {
                //Clear version of userconfig if json is deprecated
                UserConfiguration userConfiguration = new UserConfiguration
                {
                    deviceSetting = new UserDeviceSetting(),
                    lastUpdateDatetime = ""
                };

                SetUserConfiguration(userConfiguration);
                result = userConfiguration;
            }
        }
        else
        {
            // The first read for a user saves a default, so later reads find a stored record.
            // defaultAngleConfigs is left unset here.
            UserConfiguration userConfiguration = new UserConfiguration
            {
                deviceSetting = new UserDeviceSetting(),
                lastUpdateDatetime = ""
            };

            SetUserConfiguration(userConfiguration);
            return userConfiguration;
        }
        return result;
    }

    public static void SetDefaultAngleConfig(DefaultAngleConfig[] config)
    {
        // Same read-modify-write as SetDeviceSetting, which keeps the device setting intact.
        UserConfiguration uc = GetUserConfiguration();
        uc.defaultAngleConfigs = config;
        SetUserConfiguration(uc);
    }

    public static DefaultAngleConfig[] GetDefaultAngleConfig()
    {
        return GetUserConfiguration().defaultAngleConfigs;
    }

    public static void Clear()
    {
        // Must run before the account info key is deleted, because the configuration key comes
        // from that email. With no account info stored there is no configuration to delete.
        AccountInfo accountInfo = GetAccountInfo();
        if (accountInfo != null)
        {
            PlayerPrefs.DeleteKey(accountInfo.email.ToLower());
        }
        PlayerPrefs.DeleteKey(KEY_TOKEN);
        PlayerPrefs.DeleteKey(KEY_ACCOUNT_INFO);
        PlayerPrefs.DeleteKey(KEY_AUTO_LOGIN);
        PlayerPrefs.DeleteKey(KEY_MEMBER_ID);
    }
}
