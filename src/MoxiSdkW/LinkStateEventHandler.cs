/*
 * Internal event handler signature passing a sender and LinkStateEventArgs.
 */
namespace MoxiSdkW {
    internal delegate void LinkStateEventHandler(object sender, LinkStateEventArgs e);
}
