/*
 * Shapes the per-user settings stored through KinmasPrefs: device options, named sets of default
 * angle configs, and the last update time, which LoginUI writes as a UTC string after each sync.
 * UserDeviceSetting serializes three fields under spaced JSON names and starts with fixed
 * defaults.
 */
using System.Collections.Generic;
using MoxiEnum;
using Newtonsoft.Json;
using UnityEngine;

public class UserConfiguration
{
    public UserDeviceSetting deviceSetting{get;set;}
    public DefaultAngleConfig[] defaultAngleConfigs{get;set;}
    public string lastUpdateDatetime{get;set;}
}

public class UserDeviceSetting
{
    /// <summary>
    /// Newtonsoft writes and reads these three fields under the quoted names; sensorDisable keeps
    /// its field name.
    /// </summary>
    [JsonProperty(PropertyName = "Angle Type")]
    public int angleType;
    [JsonProperty(PropertyName = "Calibration Sensor Check")]
    public int calibrationType;
    [JsonProperty(PropertyName = "Waist Reverse Flag")]
    public bool reverseFlag;
    public Dictionary<MoxiDeviceType, byte> sensorDisable;

    public UserDeviceSetting()
    {
        angleType = 1;
        calibrationType = (int)DeviceSettingCommand.CalibrationOnlyInitialPose;
        // Starts with an entry for both Upper and Lower, so a lookup by either key finds a value.
        sensorDisable = new Dictionary<MoxiDeviceType, byte>() { { MoxiDeviceType.Upper, 0x0F }, { MoxiDeviceType.Lower, 0x0F } };
        reverseFlag = false;
    }

    /// <summary>
    /// Compares only angle type, calibration type and reverse flag, not sensorDisable; this is an
    /// overload, so object.Equals and == still compare references.
    /// </summary>
    public bool Equals(UserDeviceSetting setting) {
        if(angleType == setting.angleType &&
           calibrationType == setting.calibrationType &&
           reverseFlag == setting.reverseFlag)
           return true;
        else
            return false;
    }
}


public class DefaultAngleConfig
{
    public string name;
    public AngleConfig[] config;
    public DefaultAngleConfig(string name, AngleConfig[] config)
    {
        this.name = name;
        this.config = config;
    }
}
