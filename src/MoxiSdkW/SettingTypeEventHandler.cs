/*
 * Internal event handler signature passing a sender and SettingTypeEventArgs.
 */
namespace MoxiSdkW {
    internal delegate void SettingTypeEventHandler(object sender, SettingTypeEventArgs e);

}
