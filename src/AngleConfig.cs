/*
 * Identifies an angle by its group name and angle name, with value equality so two configs built
 * from the same names match in hash-based lookups and comparisons.
 */
using System.Collections.Generic;

public class AngleConfig
{
    public string groupName;
    public string angleName;

    public AngleConfig(string groupName, string angleName)
    {
        this.groupName = groupName;
        this.angleName = angleName;
    }

    /// <summary>
    /// Equal only to another AngleConfig whose two names both match by ordinal string comparison;
    /// null or any other type is unequal.
    /// </summary>
    public override bool Equals(object obj)
    {
        return obj is AngleConfig config &&
               groupName == config.groupName &&
               angleName == config.angleName;
    }

    /// <summary>
    /// Mixes both names into one hash so configs equal under Equals hash alike; a null name adds
    /// the default comparer's hash instead of throwing.
    /// </summary>
    public override int GetHashCode()
    {
        int hashCode = 1570662810;
        hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(groupName);
        hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(angleName);
        return hashCode;
    }
}
