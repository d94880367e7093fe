/*
 * Builds Retrofit API services for an endpoint taken from an environment variable or a default,
 * and keeps the auth token current. Callers pass an action to CheckTokenExpireTime, which runs it
 * at once or only after a refresh call has stored a new token.
 */
using System.IO;
using UniRx;
using UnityEngine;
using Retrofit;
using Retrofit.HttpImpl;
using System;

public class ApiManager
{
    /// <summary>
    /// The environment variable wins when it is set, and the literal is used only when it is
    /// absent.
    /// </summary>
    private static readonly string BASE_URL = Environment.GetEnvironmentVariable("KINMAS_API_URL") ?? "https://www.service-host.example/api/";

    private static ApiManager _instance;
    public static ApiManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new ApiManager();
            }
            return _instance;
        }
    }

    private static RetrofitAdapter _adapter;
    /// <summary>
    /// Each read destroys the GameObject of the adapter built before and builds a new one, so every
    /// GetApiService call returns a service bound to a fresh adapter.
    /// </summary>
    private RetrofitAdapter Adapter
    {
        get
        {
            if (_adapter != null)
            {
                GameObject.Destroy(_adapter.gameObject);
            }
            _adapter = new RetrofitAdapter.Builder()
                .SetEndpoint(BASE_URL)
                .SetClient(new UnityWebRequestImpl())
                .SetConverter(new IxrobexApiConverter())
                .Build();
            return _adapter;
        }
    }

    public T GetApiService<T>()
    {
        return Adapter.Create<T>();
    }

    public static MultipartBody CreateMultipartBody(string filePath)
    {
        FileInfo fileInfo = new FileInfo(filePath);
        return new MultipartBody(fileInfo);
    }

    /// <summary>
    /// With expires_in at 1000, a time of 939 seconds runs the callback directly, while from 940 on
    /// the 60-second margin forces a refresh first.
    /// </summary>
    public static void CheckTokenExpireTime(Action onCheckComplete)
    {
        var nowSec = KinmasUtil.GetNowTotalSeconds();
        if (nowSec < KinmasPrefs.GetToken().expires_in - 60)
        {
            onCheckComplete.Invoke();
        }
        else
        {
            RefreshToken(onCheckComplete);
        }
    }

    /// <summary>
    /// On failure onSuccess is never invoked: the error is logged and an alert offers only an OK
    /// button, which logs the user out.
    /// </summary>
    private static void RefreshToken(Action onSuccess)
    {
        Debug.Log("Token is expired!, do refresh token");
        RefreshDO body = new RefreshDO();
        body.member_id = KinmasPrefs.GetMemberID();
        body.refresh_token = KinmasPrefs.GetToken().refresh_token;
        Instance.GetApiService<IAuthApiService>().Refresh(body).Subscribe(token => {
            KinmasPrefs.SetToken(token);
            onSuccess.Invoke();
        }, error => {
            if (error is HttpResponseException)
            {
                HttpResponseException httpError = error as HttpResponseException;
                Debug.Log("API : Refresh Token , Http Code : " + httpError.ResponseCode.ToString());
            }
            else
            {
                Debug.Log("Retrofit Error:" + error.ToString());
            }

            new AlertDialog.Builer()
                .SetTitle(R.r_string.error)
                .SetMessage(R.r_string.error_account_expired)
                .SetPositiveButton(R.r_string.ok, () => 
                {
                    GameManager.Instance.Logout();
                })
                .Show();
        });
    }
}
