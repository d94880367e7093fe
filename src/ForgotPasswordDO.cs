/// <summary>
/// Serializable request body giving a group name and email for password recovery.
/// </summary>
[System.Serializable]
public class ForgotPasswordDO
{
    public string group_name;
    public string email;
}
