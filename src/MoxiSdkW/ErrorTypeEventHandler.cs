/*
 * Internal event handler signature passing a sender and ErrorTypeEventArgs.
 */
namespace MoxiSdkW {
    internal delegate void ErrorTypeEventHandler(object sender, ErrorTypeEventArgs e);
}
