/// <summary>
/// Serializable sign-in data: a token object, site and team ids, identity, and version.
/// </summary>
[System.Serializable]
public class SighInDO
{
    public TokenDO token;
    public string site_id;
    public string team_id;
    public short member_identity;
    public string version;
}
