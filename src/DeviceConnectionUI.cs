/*
 * Runs a device connection screen where the player picks USB or Wi-Fi, and each path asks the
 * sibling DeviceConnectionController to connect and then reacts to its success and error
 * callbacks. USB callbacks wait for the next Update frame on the main thread before touching the
 * UI. A version check then either shows the success view or hands off to the update screen. Wi-Fi
 * shows the returned connection string and a wait dialog until a callback dismisses it, and a
 * failure offers a retry or a manual panel that shows the address as text or as a QR image. Most
 * exits end in Close, which destroys this screen's GameObject.
 */
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using MoxiEnum;
public class DeviceConnectionUI : MonoBehaviour {
    /// <summary>
    /// Fetched from the same GameObject in Start, so every button handler assumes Start has already
    /// run.
    /// </summary>
    private DeviceConnectionController mainController;
    public Text selectModeTitleText;
    public Text usbButtonText;
    public Text wifiButtonText;
    #region usb connection
    public Text usbConnectionTitleText;
    public Text usbConnectionStatusText;
    public Text usbConnectionCancelButtonText;
    public Text usbConnectionUpgradeButtonText;
    public Text usbConnectionOkButtonText;
    public Text wifiConnectionTitleText;
    #endregion
    public GameObject connectionSelectPanel;
    public GameObject usbConnectionPanel;
    public Image deviceImage;
    public GameObject successImage;
    public GameObject cancelButton;
    public GameObject okButton;
    public GameObject deviceUpdateMenu;
    public GameObject upgradeButton;
    public GameObject wifiConnectionPanel;
    public Text ipText;
    public RawImage ipQrImg;
    public Button qrButton;
    public Button textButton;
    /// <summary>
    /// The Wi-Fi wait dialog. It is set in ConnectDeviceWifi, and both Wi-Fi callbacks dismiss it
    /// and set it to null, so a second callback's ?.Dismiss does nothing.
    /// </summary>
    private ProgressDialog pd;
    private void Start() {
        mainController = GetComponent<DeviceConnectionController>();
        InitUIText();
    }
    /// <summary>
    /// Destroys the whole screen. Callers that must stop the link call Cancel, Disconnect or
    /// CloseWifiConnection on the controller before this.
    /// </summary>
    private void Close() {
        Destroy(gameObject);
    }
    /// <summary>
    /// Fills the static labels from the R string table once in Start. The USB status starts as
    /// "connecting" and ShowSuccessView overwrites it later.
    /// </summary>
    private void InitUIText() {
        selectModeTitleText.text = R.r_string.select_connection_mode;
        usbButtonText.text = R.r_string.usb;
        wifiButtonText.text = R.r_string.wifi;
        usbConnectionTitleText.text = R.r_string.device_connection;
        usbConnectionStatusText.text = R.r_string.connecting;
        usbConnectionCancelButtonText.text = R.r_string.cancel;
        usbConnectionUpgradeButtonText.text = R.r_string.upgrade;
        usbConnectionOkButtonText.text = R.r_string.ok;
        wifiConnectionTitleText.text = R.r_string.wifi_connection;
    }
    private void CloseConnectionSelectPanel() {
        connectionSelectPanel.SetActive(false);
    }
    /// <summary>
    /// Closing from the selection panel cancels any attempt the controller has pending before the
    /// screen is destroyed.
    /// </summary>
    public void OnClickCloseButtonConnectionSelect() {
        mainController.Cancel();
        Close();
    }
    public void OnClickUsbButton() {
        CloseConnectionSelectPanel();
        ShowUsbConnectionPanel();
    }
    public void OnClickWifiButton() {
        CloseConnectionSelectPanel();
        ShowWiFiConnectionPanel();
    }
    /// <summary>
    /// The panel is shown before the connection starts, so the connecting status is visible while
    /// the controller works.
    /// </summary>
    private void ShowUsbConnectionPanel() {
        usbConnectionPanel.SetActive(true);
        ConnectDeviceUsb();
    }
    /// <summary>
    /// Hands a success callback and an error callback to StartConnectDeviceUsb. Each one defers to
    /// the next Update frame through UniRx, so UI and dialog work runs on Unity's main thread
    /// whatever thread the controller calls back on.
    /// </summary>
    private void ConnectDeviceUsb() {
        mainController.StartConnectDeviceUsb(() => {
            Observable.NextFrame(FrameCountType.Update)
                    .SubscribeOnMainThread()
                    .Subscribe(_ => {
                // After a link is made the device version is checked. An outdated device gets only
                // a warning whose OK opens the update screen, and in that case the success view is
                // never shown.
                KinMASDeviceConnectionController.Instance.CheckDeviceVersion((bool isOutdated) => {
                    Debug.Log("CheckDeviceVersion : " + isOutdated);
                    if(isOutdated) {
                        new AlertDialog.Builer()
                            .SetTitle(R.r_string.warnning)
                            .SetMessage(R.r_string.msg_device_update)
                            .SetPositiveButton(R.r_string.ok, () => {
                                OnClickUpgradeButton();
                            })
                            .Show();

                    } else {
                        // The device picture shows which halves the controller reports as linked
                        // at this moment.
                        ChangeKinMasStatus(mainController.GetDeviceLinkStatue());
                        ShowSuccessView();
                    }
                });
            });
        }, (MoxiConnectionCode errorCode, string errorMsg) => {
            Observable.NextFrame(FrameCountType.Update)
                    .SubscribeOnMainThread()
                    .Subscribe(_ => {
                // Codes not listed here fall to default and do nothing, which leaves the USB panel
                // on its connecting status.
                switch(errorCode) {
                    case MoxiConnectionCode.Error_DeviceBroken:
                        // Error_DeviceBroken leads to repair, not a plain retry. The update screen is
                        // created before this screen is destroyed, so it outlives this object.
                        new AlertDialog.Builer()
                            .SetTitle(R.r_string.error)
                            .SetMessage(R.r_string.error_device_broken)
                            .SetPositiveButton(R.r_string.repair, () => {
                                var go = Instantiate(deviceUpdateMenu);
                                var deviceUpdateUI = go.GetComponent<DeviceUpdateUI>();
                                deviceUpdateUI.RepairDevice();
                                Close();
                            })
                            .Show();
                        break;
                    case MoxiConnectionCode.Error_NoDevice:
                        // Each error path except the version and broken-device codes disconnects first.
                        // The link is then released before the screen closes.
                        mainController.Disconnect();

                        new AlertDialog.Builer()
                            .SetTitle(R.r_string.error)
                            .SetMessage(R.r_string.error_no_device)
                            .SetPositiveButton(R.r_string.ok, () => {
                                Close();
                            })
                            .Show();
                        break;
                    // Sensor-check failures, crashes and generic device errors show the
                    // controller's own errorMsg instead of a fixed string.
                    case MoxiConnectionCode.Error_DeviceSensorCheckFail:
                        mainController.Disconnect();
                        new AlertDialog.Builer()
                            .SetTitle(R.r_string.error)
                            .SetMessage(errorMsg)
                            .SetPositiveButton(R.r_string.ok, () => {
                                Close();
                            })
                            .Show();
                        break;
                    case MoxiConnectionCode.Error_DeviceCrash:
                        mainController.Disconnect();
                        new AlertDialog.Builer()
                            .SetTitle(R.r_string.error)
                            .SetMessage(errorMsg)
                            .SetPositiveButton(R.r_string.ok, () => {
                                Close();
                            })
                            .Show();
                        break;
                    // As with an outdated version on success, the link is kept and OK leads
                    // straight to the update screen.
                    case MoxiConnectionCode.Error_DeviceVersionNotSupport:
                        new AlertDialog.Builer()
                           .SetTitle(R.r_string.warnning)
                           .SetMessage(R.r_string.msg_device_update)
                           .SetPositiveButton(R.r_string.ok, () => {
                               OnClickUpgradeButton();
                           })
                           .Show();

                        break;
                    // A user cancel disconnects and closes with no dialog at all.
                    case MoxiConnectionCode.Error_UserCancel:
                        mainController.Disconnect();
                        Close();
                        break;
                    case MoxiConnectionCode.Error_DeviceError:
                        mainController.Disconnect();
                        new AlertDialog.Builer()
                            .SetTitle(R.r_string.error)
                            .SetMessage(errorMsg)
                            .SetPositiveButton(R.r_string.ok, () => {
                                Close();
                            })
                            .Show();
                        break;
                    default:
                        break;
                }
            });
        });
    }
    /// <summary>
    /// Swapping Cancel for OK means the screen now closes through OnClickOkButton, which does not
    /// call Cancel, so the established link stays up.
    /// </summary>
    private void ShowSuccessView() {
        successImage?.SetActive(true);
        okButton.SetActive(true);
        usbConnectionStatusText.text = R.r_string.connect_successful;
        cancelButton.SetActive(false);
    }
    public void OnClickCancelButton() {
        mainController.Cancel();
        Close();
    }
    public void OnClickOkButton() {       
        Close();  
    }
    /// <summary>
    /// The update screen is created and started before this screen is destroyed, so it runs on its
    /// own. No disconnect happens here, and in update mode it counts the connected devices.
    /// </summary>
    public void OnClickUpgradeButton() {
        var obj = Instantiate(deviceUpdateMenu);
        obj.GetComponent<DeviceUpdateUI>().UpdateDevice();
        Close();
    }
    /// <summary>
    /// Maps the link status to a sprite under Resources/Image. A status outside these four cases
    /// leaves the current sprite unchanged.
    /// </summary>
    private void ChangeKinMasStatus(DeviceLinkStatus status) {
        switch (status) {
            case DeviceLinkStatus.NoLink:
                deviceImage.sprite = Resources.Load<Sprite>("Image/kinmas-80-notlink");
                break;
            case DeviceLinkStatus.Upper:
                deviceImage.sprite = Resources.Load<Sprite>("Image/kinmas-80-upper");
                break;
            case DeviceLinkStatus.Lower:
                deviceImage.sprite = Resources.Load<Sprite>("Image/kinmas-80-lower");
                break;
            case DeviceLinkStatus.All:
                deviceImage.sprite = Resources.Load<Sprite>("Image/kinmas-80-link");
                break;
        }
    }
    /// <summary>
    /// Unlike the USB path, the Wi-Fi panel is not activated here. It appears only through the
    /// manual-connect choice in OnConnectFail.
    /// </summary>
    private void ShowWiFiConnectionPanel() {
        ConnectDeviceWifi();
    }
    private void CloseWiFiConnectionPanel() {
        wifiConnectionPanel.SetActive(false);
        mainController.Cancel();
    }
    /// <summary>
    /// The string returned by StartConnectDeviceWifi is logged and placed in ipText for manual
    /// connection. The wait dialog then stays up until OnConnectSuccess or OnConnectFail dismisses
    /// it.
    /// </summary>
    private void ConnectDeviceWifi() {
        string ipString = mainController.StartConnectDeviceWifi(OnConnectSuccess, OnConnectFail);
        Debug.Log(ipString);
        ipText.text = ipString;
        pd = new ProgressDialog.Builder().SetMessage(R.r_string.msg_wait_connection).Show();
    }
    private void OnConnectSuccess() {
        pd?.Dismiss();
        pd = null;
        wifiConnectionPanel.SetActive(false);
        Close();
    }
    private void OnConnectFail(MoxiConnectionCode code, string errorMsg) {
        Debug.Log(code + " : " + errorMsg);
        pd?.Dismiss();
        pd = null;
        // On a user cancel only the wait dialog is removed. No retry prompt appears and the
        // closing of the screen is left to the caller.
        if (code == MoxiConnectionCode.Error_UserCancel) {
            return;
        }
        // Retry closes the controller's Wi-Fi connection before starting over, which also opens a
        // fresh wait dialog. Manual connect reveals the panel that holds ipText and the QR image.
        new AlertDialog.Builer()
          .SetTitle(R.r_string.error)
          .SetMessage(errorMsg)
          .SetPositiveButton(R.r_string.retry, () => {
              mainController.CloseWifiConnection();
              ConnectDeviceWifi();
          })
           .SetNegativeButton(R.r_string.manual_connect, () => {
               wifiConnectionPanel.SetActive(true);
           })
          .Show();
    }
    /// <summary>
    /// Closes the Wi-Fi connection, then hides the panel and cancels through
    /// CloseWiFiConnectionPanel, and only then destroys the screen.
    /// </summary>
    public void OnClickCloseButtonWiFiConnection() {
        mainController.CloseWifiConnection();
        CloseWiFiConnectionPanel();
        Close();        
    }
    /// <summary>
    /// The QR and text views are toggled as a pair, so only one form of the address is visible.
    /// Select marks the pressed tab button as the selected UI element.
    /// </summary>
    public void OnClickQrButton() {
        qrButton.Select();
        ipQrImg.gameObject.SetActive(true);
        ipText.gameObject.SetActive(false);
    }
    public void OnClickTextButton() {
        textButton.Select();
        ipQrImg.gameObject.SetActive(false);
        ipText.gameObject.SetActive(true);
    }
}
