/*
 * Drives the login screen: it reads the form fields, asks LoginController to sign in or request a
 * password reset, and shows progress and alert dialogs for the results. After sign-in with a
 * current app version it hides the login panel and starts the sync canvas; with an outdated
 * version it offers to download and start the updater or to carry on and sync anyway. When sync
 * finishes it stamps the last update time and loads the home scene. The Enter key closes an open
 * alert or, when nothing else is showing, submits the form.
 */
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using MoxiEnum;
using SFB;
using static R;
using KinmasMaster.Models;
using System;
using TMPro;

public class LoginUI : MonoBehaviour
{
    public InputField ifGroupName;
    public InputField ifEmail;
    public InputField ifPassword;
    public TMP_Text versionText;
    public Button loginButton;
    public GameObject loginPanel;
    public GameObject syncCanvasPrefab;

    /// <summary>
    /// Fetched from the same GameObject in Start, so a LoginController must sit beside this
    /// component.
    /// </summary>
    LoginController mainController;
    /// <summary>
    /// The alert shown now, if any; button handlers set it back to null so Update knows no alert is
    /// open.
    /// </summary>
    AlertDialog dialog;
    /// <summary>
    /// Progress dialog of the latest login or password-reset request; Update only submits on Enter
    /// while this is null.
    /// </summary>
    ProgressDialog pd;

    public GameObject downloadProgressBarPanel;
    public TMP_Text downloadProgressBarTitle;
    public Slider downloadProgressBar;
    public TMP_Text downloadProgressBarCancelButtonText;

    void Start()
    {
        mainController = GetComponent<LoginController>();
        InitText();
        versionText.text = "Ver " + Application.version;

        // Prefills group and email from the last saved account, leaving the password empty.
        if (KinmasPrefs.GetAccountInfo() != null)
        {
            ifGroupName.text = KinmasPrefs.GetAccountInfo().group_name;
            ifEmail.text = KinmasPrefs.GetAccountInfo().email;
        }
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Return))
        {
            // An open alert takes the Enter key first, so pressing Enter on an error dismisses it
            // instead of sending another login.
            if (dialog != null)
            {
                dialog.Dismiss();
                dialog = null;
            }
            else if (pd == null && loginPanel.activeSelf && !downloadProgressBarPanel.activeSelf)
            {
                OnClickLoginButton();
            }
        }
    }

    public void InitText()
    {
        ifGroupName.placeholder.GetComponent<Text>().text = r_string.group_name;
        ifEmail.placeholder.GetComponent<Text>().text = r_string.email;
        ifPassword.placeholder.GetComponent<Text>().text = r_string.password;
        loginButton.GetComponentInChildren<Text>().text = r_string.login;
    }

    public void OnClickQuitButton()
    {
        GameManager.Instance.QuitGame();
    }

    public void OnClickLoginButton()
    {
        // Without network an alert is shown and no request or progress dialog is started.
        if (!KinmasUtil.CheckNetwork())
        {
            dialog = new AlertDialog.Builer()
                .SetTitle(r_string.error)
                .SetMessage(r_string.error_no_network)
                .SetPositiveButton(r_string.ok, delegate { dialog = null; })
                .Show();
        }
        else
        {
            pd = new ProgressDialog.Builder().Show();

            // Auto-login is always passed as false from this form; the success argument is whether
            // the app version is current.
            mainController.Login(ifGroupName.text, ifEmail.text, ifPassword.text, false,
            isLatestVersion =>
            {
                pd.Dismiss();
                if (isLatestVersion)
                {
                    loginPanel.SetActive(false);
                    Instantiate(syncCanvasPrefab).GetComponent<SyncUI>().StartSync(OnSyncComplete);
                }
                else
                {
                    // Outdated version: OK downloads and starts the updater, Cancel goes on to
                    // sync with the current build.
                    dialog = new AlertDialog.Builer()
                        .SetTitle(r_string.message).SetMessage(r_string.msg_new_version)
                        .SetLinkMessage(r_string.release_note, "https://www.vendor.example/wp-content/uploads/2021/05/KinMAS_Maestro_ReleaseNote.pdf")
                        .SetPositiveButton(r_string.ok, delegate
                        {
                            // The KINMAS_UPDATE_URL environment variable, when set, overrides the
                            // built-in installer address.
                            string url = Environment.GetEnvironmentVariable("KINMAS_UPDATE_URL") ?? "https://downloads.vendor.example/kinmas-maestro/Vendor/Unity/KinMAS-Maestro_Windows_AutoUpdate.exe";
                            ShowDownloadProgressBar();
                            mainController.Download(url, OnDownloadProgressUpdate, isSuccess =>
                            {
                                CloseDownloadProgressBar();
                                if(isSuccess)
                                {
                                    // The controller has already started the installer process
                                    // before reporting success, so the app quits to let it run.
                                    Application.Quit();
                                }
                                else
                                {
                                    // This alert is not kept in dialog, so Update's Enter handling
                                    // does not dismiss it.
                                    new AlertDialog.Builer()
                                        .SetTitle(r_string.error).SetMessage(r_string.error_download_fail)
                                        .SetPositiveButton(r_string.ok, null)
                                        .Show();
                                }
                            });
                        })
                        .SetNegativeButton(r_string.cancel, delegate
                        {
                            pd.Dismiss();
                            loginPanel.SetActive(false);
                            Instantiate(syncCanvasPrefab).GetComponent<SyncUI>().StartSync(OnSyncComplete);
                        }
                        )
                        .Show();
                }
            },
            error =>
            {
                pd.Dismiss();
                ShowError(error);
            });
        }
    }
    public void OnClickForgotPasswordButton()
    {
        pd = new ProgressDialog.Builder().Show();

        mainController.ForgotPassword(ifGroupName.text, ifEmail.text,
        () =>
        {
            pd.Dismiss();
            dialog = new AlertDialog.Builer()
                .SetTitle(r_string.message).SetMessage(r_string.complete)
                .SetPositiveButton(r_string.ok, delegate { dialog = null; })
                .Show();
        },
        error =>
        {
            pd.Dismiss();
            ShowError(error);
        });
    }

    /// <summary>
    /// The sign-in and forgot-password errors: a body of 1 tells of the group, any other of the
    /// account.
    /// </summary>
    void ShowError(HttpResponseException error)
    {
        string message = "";
        // Only 403 and 404 get specific texts, chosen by the response body with its quotes
        // stripped, so a JSON string body of 1 counts as 1; every other code, including the 500
        // used for non-HTTP errors, shows the server error text.
        switch (error.ResponseCode)
        {
            case 403:
                if (error.Message.Replace("\"", "") == "1")
                    message = r_string.error_login_403_group;
                else
                    message = r_string.error_login_403_account;
                break;
            case 404:
                if (error.Message.Replace("\"", "") == "1")
                    message = r_string.error_login_404_group;
                else
                    message = r_string.error_login_404_account;
                break;
            default:
                message = r_string.error_server_error;
                break;
        }
        dialog = new AlertDialog.Builer()
            .SetTitle(r_string.error).SetMessage(message)
            .SetPositiveButton(r_string.ok, delegate { dialog = null; })
            .Show();
    }

    void OnSyncComplete()
    {
        // The last update time is saved before switching to the home scene.
        UserConfiguration userConfiguration = KinmasPrefs.GetUserConfiguration();
        userConfiguration.lastUpdateDatetime = KinmasUtil.GetNowDatetimeUTC();
        KinmasPrefs.SetUserConfiguration(userConfiguration);
        GameManager.Instance.LoadHomeScene();
    }

    void ShowDownloadProgressBar()
    {
        downloadProgressBarPanel.SetActive(true);
        downloadProgressBarTitle.text = r_string.downloading;
        downloadProgressBarCancelButtonText.text = r_string.cancel;
        // Reset to 0 so a new download does not start from the previous fill.
        downloadProgressBar.value = 0;
    }

    void CloseDownloadProgressBar()
    {
        downloadProgressBarPanel.SetActive(false);
    }

    void OnDownloadProgressUpdate(float p){
        downloadProgressBar.value = p;
    }
    /// <summary>
    /// Hides the bar first, then cancels the transfer through the controller.
    /// </summary>
    public void OnClickDownloadProgressBarCancelButton(){
        CloseDownloadProgressBar();
        mainController.StopDownload();
    }

}
