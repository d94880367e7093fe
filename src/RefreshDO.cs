/// <summary>
/// Serializable request body sending a member id with its refresh token.
/// </summary>
[System.Serializable]
public class RefreshDO
{
    public string member_id;
    public string refresh_token;
}
