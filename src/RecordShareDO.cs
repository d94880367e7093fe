/// <summary>
/// Serializable request body holding the email address a record is shared with.
/// </summary>
[System.Serializable]
public class RecordShareDO
{
    public string email;
}
