namespace MoxiSdkW {
    // 連接狀態更新
    internal delegate void MoxiConnectionUpdateEventHandler(object sender, MoxiConnectionUpdateEventArgs e);
}
