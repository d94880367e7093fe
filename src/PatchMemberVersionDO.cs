/// <summary>
/// Serializable request body pairing a member id with its app version string.
/// </summary>
[System.Serializable]
public class PatchMemberVersionDO
{
    public string member_id;
    public string app_version;
}
