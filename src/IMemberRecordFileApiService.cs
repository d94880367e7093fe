/*
 * Declares the member record file calls: full list, time-ranged list, add and delete. Each sends
 * the access token unchanged as the Authorization header and returns a UniRx observable.
 */
using System.Collections.Generic;
using KinmasMaster.Models;
using Retrofit.HttpService.Builders;
using Retrofit.Interfaces;
using Retrofit.Methods;
using Retrofit.Parameters;
using UniRx;

public interface IMemberRecordFileApiService {
    [Get("record/file")]
    IObservable<List<member_record_file>> Get([Header("Authorization")] string accessToken);
    /// <summary>
    /// sTime and eTime go out as plain query strings, so callers must format them.
    /// </summary>
    [Get("record/time")]
    IObservable<List<member_record_file>> GetByTime([Header("Authorization")] string accessToken, [Query("sTime")] string sTime,[Query("eTime")] string eTime);
    /// <summary>
    /// Add replies with a single member_record_file rather than a list.
    /// </summary>
    [Post("record/file")]
    IObservable<member_record_file> Add([Header("Authorization")] string accessToken, [Body] member_record_file data);
    /// <summary>
    /// rfid fills the path segment. An empty value would leave the route as record/file/.
    /// </summary>
    [Delete("record/file/{rfid}")]
    IObservable<member_record_file> Delete([Header("Authorization")] string accessToken,[Path("rfid")] string rfid);
}
