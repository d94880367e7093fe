/// <summary>
/// 客戶端請求Api data object, base request data object => RequestDO
/// </summary>
[System.Serializable]
public class AccountDO
{
    public string group_name;
    public string email;
    public string password;
}
