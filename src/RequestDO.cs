/// <summary>
/// 客戶端請求Api data object
/// </summary>
[System.Serializable]
public class RequestDO
{
    public string data;
}
