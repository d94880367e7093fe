/// <summary>
/// Serializable request body pairing the current password with its replacement password.
/// </summary>
[System.Serializable]
public class ChangePasswordDO
{
    public string old_password;
    public string new_password;
}
