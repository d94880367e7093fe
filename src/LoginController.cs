/*
 * Runs the network side of the login screen: signing in, requesting a password reset and
 * downloading an update installer. Sign-in stores the token and account info in KinmasPrefs, then
 * gets the member record from the local database or, when absent, from the server before calling
 * back; the callback's flag tells whether the app version is current, not whether login worked.
 * Every failure reaches the caller as an HttpResponseException, with non-HTTP errors wrapped as
 * status 500. Download keeps its subscription in a field so StopDownload can cancel it.
 */
using System.IO;
using UnityEngine;
using UniRx;
using System;
using UniRx.Triggers;
using UnityEngine.SceneManagement;
using SFB;
using KinmasMaster.Models;
using Newtonsoft.Json;
using System.Diagnostics;
using Debug = UnityEngine.Debug;

public class LoginController : MonoBehaviour
{
    /// <summary>
    /// Subscription of the latest Download; a second Download replaces it, so StopDownload only
    /// cancels the newest one.
    /// </summary>
    IDisposable downloadEvent;

    public void Login(string groupName, string email, string password, bool autoLogin, Action<bool> onSuccess, Action<HttpResponseException> onError)
    {
        AccountDO account = new AccountDO
        {
            group_name = groupName,
            email = email,
            password = password
        };

        ApiManager.Instance.GetApiService<IAuthApiService>()
            .SignIn(account)
            .SubscribeOn(Scheduler.MainThread)
            .ObserveOn(Scheduler.MainThread)
            .Subscribe(
            result =>
            {
                // The token must be stored before the member lookup below, which reads the access
                // token back from KinmasPrefs.
                KinmasPrefs.SetAutoLogin(autoLogin);
                KinmasPrefs.SetToken(result.token);
                KinmasPrefs.SetAccountInfo(new AccountInfo { email = email, group_name = groupName, site_id = result.site_id, team_id = result.team_id, member_identity = result.member_identity });
                // Computed once here and handed to onSuccess on both paths, whether the member
                // comes from the database or the server.
                bool isLatestVersion = CheckVersion(result.version);

                // A member already cached locally by email skips the network call; otherwise the
                // server copy is inserted so the next login finds it.
                member_info memberInfo = DBHelper.Instance.memberInfoDao.GetByEmail(email);
                if (memberInfo == null)
                {
                    ApiManager.Instance.GetApiService<IMemberApiService>()
                    .Get(KinmasPrefs.GetToken().access_token)
                    .SubscribeOn(Scheduler.MainThread)
                    .ObserveOn(Scheduler.MainThread)
                    .Subscribe(
                    mInfo =>
                    {
                        DBHelper.Instance.memberInfoDao.Insert(mInfo);
                        KinmasPrefs.SetMemberID(mInfo.member_id);
                        onSuccess.Invoke(isLatestVersion);
                    },
                    error =>
                    {
                        // HTTP failures keep their status code; any other error is wrapped as 500,
                        // which LoginUI.ShowError turns into its generic server message.
                        if (error is HttpResponseException)
                        {
                            HttpResponseException ex = error as HttpResponseException;
                            Debug.Log("API : GetMemberInfo , Http Code : " + ex.ResponseCode.ToString());
                            onError.Invoke(ex);
                        }
                        else
                        {
                            onError.Invoke(new HttpResponseException(500, error));
                            Debug.Log("Retrofit Error:" + error);
                        }
                    });
                }
                else
                {
                    KinmasPrefs.SetMemberID(memberInfo.member_id);
                    onSuccess.Invoke(isLatestVersion);
                }
            },
            error =>
            {
                // Sign-in errors follow the same rule: an HttpResponseException passes through
                // unchanged, anything else becomes a 500.
                if (error is HttpResponseException)
                {
                    HttpResponseException ex = error as HttpResponseException;
                    Debug.Log("API : Login , Http Code : " + ex.ResponseCode.ToString() + ", Error Message : " + ex.Message);
                    onError.Invoke(ex);
                }
                else
                {
                    onError.Invoke(new HttpResponseException(500, error));
                    Debug.Log("Retrofit Error:" + error);
                }
            });
    }

    public void ForgotPassword(string groupName, string email, Action onSuccess, Action<HttpResponseException> onError)
    {
        ForgotPasswordDO forgotPassword = new ForgotPasswordDO()
        {
            group_name = groupName,
            email = email
        };

        ApiManager.Instance.GetApiService<IMemberApiService>()
            .ForgotPassword(forgotPassword)
            .SubscribeOn(Scheduler.MainThread)
            .ObserveOn(Scheduler.MainThread)
            .Subscribe(
            response =>
            {
                onSuccess.Invoke();
            },
            error =>
            {
                if (error is HttpResponseException)
                {
                    HttpResponseException ex = error as HttpResponseException;
                    Debug.Log("API : ForgotPassword , Http Code : " + ex.ResponseCode.ToString());
                    onError.Invoke(ex);
                }
                else
                {
                    onError.Invoke(new HttpResponseException(500, error));
                    Debug.Log("Retrofit Error:" + error);
                }
            });
    }

    /// <summary>
    /// True when the running app version is equal to or newer than the server's; 1.4.0 against
    /// 1.3.2 compares positive and passes, 1.3.0 against 1.3.2 compares negative and fails.
    /// </summary>
    bool CheckVersion(string latestVersion)
    {
        int result = new Version(GameManager.AppVersion).CompareTo(new Version(latestVersion));
        return result >= 0;
    }

    public void Download(string url, Action<float> onProgressPublish, Action<bool> onSyncComplete)
    {
        ScheduledNotifier<float> notifier = new ScheduledNotifier<float>();
        // Progress values are forwarded on the main thread so the callback may update UI elements.
        notifier.SubscribeOnMainThread().Subscribe(x => { onProgressPublish.Invoke(x); });

        downloadEvent = ObservableWWW.GetAndGetBytes(url, null, notifier)
           .CatchIgnore((Exception ex) =>
           {
               Debug.Log("Error : " + ex);
               onSyncComplete.Invoke(false);
           })
           .Subscribe(result =>
           {
               // The whole body is written to the setup file, which is flushed and closed before
               // being started as a process so it is fully on disk; only then is true reported.
               FileStream setupFile = FileUtil.Factory.CreateSetupFile();
               setupFile.Write(result, 0, result.Length);
               setupFile.Flush();
               setupFile.Close();
               Process.Start(setupFile.Name);
               onSyncComplete.Invoke(true);
           });
    }

    /// <summary>
    /// Does nothing when no download has been started.
    /// </summary>
    public void StopDownload()
    {
        if (downloadEvent != null)
            downloadEvent.Dispose();
    }
}
