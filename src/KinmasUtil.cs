/*
 * Static helpers for GUIDs, formatted times, record names and a Windows network check through
 * wininet.
 */
using System.Runtime.InteropServices;
using System;

public class KinmasUtil
{
    [DllImport("wininet")]
    private extern static bool InternetGetConnectedState(ref uint lpdwFlags, uint dwReserved);

    public static string CreateGUID()
    {
        return Guid.NewGuid().ToString();
    }

    public static string GetCurrentTimeZoneDatetime(string utc)
    {
        // A string without an offset parses with an unspecified kind, which ToLocalTime treats as
        // UTC before converting.
        DateTime datetime = DateTime.Parse(utc);
        datetime = datetime.ToLocalTime();
        return datetime.ToString("yyyy-MM-dd HH:mm:ss");
    }

    public static string GetNowDatetime()
    {
        return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
    }

    public static string GetNowDatetimeUTC()
    {
        return DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");
    }

    public static long GetNowTotalSeconds()
    {
        // Seconds since the 1970 UTC epoch; Convert.ToInt64 rounds the fraction to the nearest
        // whole second.
        return Convert.ToInt64((DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0)).TotalSeconds);
    }

    public static float GetTimeOffset()
    {
        // Offset in hours, e.g. 5.5 for a +05:30 zone.
        return DoubleToFloat(DateTimeOffset.Now.Offset.TotalHours);
    }

    private static float DoubleToFloat(double d)
    {
        return float.Parse(d.ToString());
    }

    public static string NormalizeRecordName(string name)
    {
        // Drops the last nine characters, e.g. a 12-character name keeps 3. Names shorter than
        // nine characters throw ArgumentOutOfRangeException.
        return name.Substring(0, name.Length - 9);
    }

    public static bool CheckNetwork()
    {
        uint flags = 0;
        return InternetGetConnectedState(ref flags, 0);
    }
}
