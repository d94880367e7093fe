using MoxiEnum;

namespace MoxiCallback {
    /// <summary>
    /// 接続完了時のコールバック関数です。
    /// </summary>
    /// <param name="code">接続結果コード</param>
    /// <param name="positions">接続されているデバイスリスト</param>
    public delegate void OnDeviceConnected(MoxiConnectionCode code, MoxiPosition[] positions);

    /// <summary>
    /// 切断時のコールバック関数です。
    /// </summary>
    public delegate void OnDeviceDisconnected();
}
