/// <summary>
/// Serializable request body holding only the email for adding a group member.
/// </summary>
[System.Serializable]
public class AddGroupMemberDO
{
    public string email;
}
