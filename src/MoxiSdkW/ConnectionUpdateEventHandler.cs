namespace MoxiSdkW {
    // 連接狀態更新
    internal delegate void ConnectionUpdateEventHandler(object sender, ConnectionUpdateEventArgs e);
}
