namespace MoxiEnum {
    /// <summary>
    /// Why an upload failed, as the controllers report it to their screens.
    /// </summary>
    public enum ApiErrorCode {
        ApiFail,
        NoNetwork
    }
}
