/*
 * Declares report-record endpoints: list all, list within a time range given as sTime and eTime
 * query strings, and add a record. Each call is authorized by the access token passed in.
 */
using System.Collections.Generic;
using KinmasMaster.Models;
using Retrofit.HttpService.Builders;
using Retrofit.Interfaces;
using Retrofit.Methods;
using Retrofit.Parameters;
using UniRx;

public interface IReportApiService {
    [Get("report/record")]
    IObservable<List<report_record>> Get([Header("Authorization")] string accessToken);

    [Get("report/record/time")]
    IObservable<List<report_record>> GetByTime([Header("Authorization")] string accessToken, [Query("sTime")] string sTime,
        [Query("eTime")] string eTime);


    [Post("report/record")]
    IObservable<report_record> Add([Header("Authorization")] string accessToken, [Body] report_record data);
}
