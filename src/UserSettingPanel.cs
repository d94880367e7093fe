/*
 * Settings popup that labels its controls from R.r_string, shows and stores the fast calibration
 * mode, and offers sync, factory reset, device reinitialize and logout. While the panel is enabled
 * it listens to the device controller's setting-finished and error events. It unsubscribes on
 * disable or Close, so these handlers run only while the panel is active. Fast mode, factory reset
 * and reinitialize are refused with a warning while the device is running. A finished setting
 * change or a device error closes the panel.
 */
using UnityEngine;
using MoxiSdk;
using MoxiSdk.Model;
using KinmasMaster.Models;
using MoxiEnum;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;
using UniRx;
using UniRx.Triggers;
using UnityEngine.EventSystems;

public class UserSettingPanel : MonoBehaviour
{

	public Toggle fastModeToggle;
	public Button syncButton;
	public Button factoryResetButton;
	public Button deviceResetButton;
	public Button logoutButton;
	public GameObject syncCanvasPrefab;
	private ProgressDialog pd;

	void OnEnable()
	{

		syncButton.GetComponentInChildren<TMP_Text>().text = R.r_string.sync;
		fastModeToggle.GetComponentInChildren<TMP_Text>().text = R.r_string.fast_mode;
		factoryResetButton.GetComponentInChildren<TMP_Text>().text = R.r_string.factory_reset;
		deviceResetButton.GetComponentInChildren<TMP_Text>().text = R.r_string.reinitialize;
		logoutButton.GetComponentInChildren<TMP_Text>().text = R.r_string.logout;

		var setting = KinmasPrefs.GetDeviceSetting();

		// Fast mode means the stored calibration type equals CalibrationOnlyInitialPose. Any other
		// stored value shows the toggle as off.
		var fastMode = (setting.calibrationType == (int)DeviceSettingCommand.CalibrationOnlyInitialPose);
		fastModeToggle.isOn = fastMode;
		// Subscribed on every enable. The matching removals in CloseCallback keep handlers from
		// stacking up over repeated enable cycles.
		KinMASDeviceConnectionController.Instance.onChangeDeviceSettingFinish += OnChangeDeviceSettingFinish;
		KinMASDeviceConnectionController.Instance.onDeviceError += OnCommandError;
	}

	void Update()
    {
		// Recomputed every frame, so the fast mode toggle follows the device's running state
		// without needing an event.
		fastModeToggle.interactable = !KinMASDeviceConnectionController.Instance.IsDeviceRunning;
		factoryResetButton.interactable = !KinMASDeviceConnectionController.Instance.IsDeviceRunning;
		deviceResetButton.interactable = !KinMASDeviceConnectionController.Instance.IsDeviceRunning;
		factoryResetButton.interactable = KinMASDeviceConnectionController.Instance.DeviceLinkStatus != DeviceLinkStatus.NoLink;
		deviceResetButton.interactable = KinMASDeviceConnectionController.Instance.DeviceLinkStatus != DeviceLinkStatus.NoLink;
	}

	void OnDisable()
	{
		CloseCallback();
	}

	void CloseCallback()
	{
		KinMASDeviceConnectionController.Instance.onChangeDeviceSettingFinish -= OnChangeDeviceSettingFinish;
		KinMASDeviceConnectionController.Instance.onDeviceError -= OnCommandError;
	}

	/// <summary>
	/// Deactivating the panel already runs OnDisable, which unsubscribes. The second CloseCallback
	/// has no further effect, because removing a delegate that is no longer attached does nothing.
	/// </summary>
	void Close()
	{
		gameObject.SetActive(false);
		CloseCallback();
	}

	/// <summary>
	/// The toggle being on maps to CalibrationOnlyInitialPose and off maps to
	/// CalibrationSensorStatusCheck. The command is stored as an int in calibrationType through
	/// KinmasPrefs.
	/// </summary>
	public void OnClickFastModeToggle()
	{
		if (KinMASDeviceConnectionController.Instance.IsDeviceRunning)
		{
			new AlertDialog.Builer()
			   .SetTitle(R.r_string.warnning)
			   .SetMessage(R.r_string.change_fast_mode_fail)
			   .SetPositiveButton(R.r_string.ok, null)
			   .Show();
			return;
		}

		DeviceSettingCommand command;

		if (fastModeToggle.isOn)
        {
			command = DeviceSettingCommand.CalibrationOnlyInitialPose;
		}
        else
        {
			command = DeviceSettingCommand.CalibrationSensorStatusCheck;
		}

		var setting = KinmasPrefs.GetDeviceSetting();
		setting.calibrationType = (int)command;
		KinmasPrefs.SetDeviceSetting(setting);

		
	}

	public void OnClickSyncButton()
	{
		// Creates a new sync canvas from the prefab and starts it with no completion callback.
		// SyncUI destroys that canvas when the sync ends.
		Instantiate(syncCanvasPrefab).GetComponent<SyncUI>().StartSync(null);
	}

	public void OnClickFactoryResetButton()
	{
		if (KinMASDeviceConnectionController.Instance.IsDeviceRunning)
		{
			new AlertDialog.Builer()
			   .SetTitle(R.r_string.warnning)
			   .SetMessage(R.r_string.change_fast_mode_fail)
			   .SetPositiveButton(R.r_string.ok, null)
			   .Show();
			return;
		}

		// A false return from FactoryReset shows an error dialog with
		// R.r_string.error_supprot_usb_only.
		if( !KinMASDeviceConnectionController.Instance.FactoryReset())
        {
			new AlertDialog.Builer()
				.SetTitle(R.r_string.error)
				.SetMessage(R.r_string.error_supprot_usb_only)
				.SetPositiveButton(R.r_string.ok, null)
				.Show();
		}
    }

	public void OnClickDeviceResetButton()
	{
		if (KinMASDeviceConnectionController.Instance.IsDeviceRunning)
		{
			new AlertDialog.Builer()
			   .SetTitle(R.r_string.warnning)
			   .SetMessage(R.r_string.change_fast_mode_fail)
			   .SetPositiveButton(R.r_string.ok, null)
			   .Show();
			return;
		}

		// Same handling as the factory reset: blocked while the device runs, and a false return
		// shows the same error dialog.
		if (!KinMASDeviceConnectionController.Instance.Reinitialize())
		{
			new AlertDialog.Builer()
				.SetTitle(R.r_string.error)
				.SetMessage(R.r_string.error_supprot_usb_only)
				.SetPositiveButton(R.r_string.ok, null)
				.Show();
		}
	}

	public void OnClickLogoutButton()
	{
		GameManager.Instance.Logout();


	}

	/// <summary>
	/// Hides the panel when the pointer leaves, but only while pd is null.
	/// </summary>
	public void OnPointerExit()
	{
		if (pd == null)
		{
			gameObject.SetActive(false);
		}
	}

	void OnChangeDeviceSettingFinish(DeviceSetting setting)
	{
		Debug.Log($"OnChangeDeviceSettingFinish UserSetting");
		// Waits for the next Update frame, subscribed on the main thread, before dismissing pd and
		// closing, because Unity objects should be changed from the main thread.
		Observable.NextFrame(FrameCountType.Update)
			.SubscribeOnMainThread()
			.Subscribe(_ =>
			{
				Debug.Log($"OnChangeDeviceSettingFinish UserSetting ={pd}=");
				pd?.Dismiss();
				pd = null;
				Close();
			});
	}



	void OnCommandSuccess()
	{
		
		Close();
	}

	/// <summary>
	/// Closes the panel first, then shows the controller's message in an error dialog.
	/// </summary>
	void OnCommandError(string msg)
	{
		
		Close();
		new AlertDialog.Builer()
			.SetTitle(R.r_string.error)
			.SetMessage(msg)
			.SetPositiveButton(R.r_string.ok, null)
			.Show();
	}
}
