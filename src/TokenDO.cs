/// <summary>
/// Serializable token pair with an expires_in value stored as a long.
/// </summary>
[System.Serializable]
public class TokenDO
{
    public string access_token;
    public string refresh_token;
    public long expires_in;
}
