/*
 * Internal two-state value telling whether a link is connected.
 */
namespace MoxiSdkW {
    internal enum ConnectionStatus {
        Connected,      // 已連接
        Disconnected,   // 未連接
    }
}
