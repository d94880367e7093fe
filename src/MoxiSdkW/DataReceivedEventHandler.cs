namespace MoxiSdkW {
    // 數據到來
    internal delegate void DataReceivedEventHandler(object sender, DataReceivedEventArgs e);
}
