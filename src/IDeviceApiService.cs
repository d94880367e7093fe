/*
 * Declares device endpoints: list, add and update device records, and read either all versions or
 * the latest one. Each call sends the given access token as the Authorization header.
 */
using System.Collections.Generic;
using KinmasMaster.Models;
using Retrofit.HttpService.Builders;
using Retrofit.Interfaces;
using Retrofit.Methods;
using Retrofit.Parameters;
using UniRx;

public interface IDeviceApiService {
    [Get("device")]
    IObservable<List<device_info>> GetInfo([Header("Authorization")] string accessToken);
    /// <summary>
    /// Add and Update share the device route and differ only by POST versus PUT.
    /// </summary>
    [Post("device")]
    IObservable<device_info> Add([Header("Authorization")] string accessToken, [Body] device_info data);
    [Put("device")]
    IObservable<device_info> Update([Header("Authorization")] string accessToken, [Body] device_info data);

    [Get("device/version/all")]
    IObservable<List<device_version>> GetVersion([Header("Authorization")] string accessToken);
    [Get("device/version")]
    IObservable<device_version> GetLastVersion([Header("Authorization")] string accessToken);
}
