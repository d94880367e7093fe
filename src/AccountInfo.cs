/// <summary>
/// Account details saved after sign-in and read back to prefill the login form and find the site.
/// </summary>
public class AccountInfo
{
    public string email { get; set; }
    public string group_name { get; set; }
    public string site_id { get; set; }
    public string team_id { get; set; }
    public short member_identity { get; set; }
}
