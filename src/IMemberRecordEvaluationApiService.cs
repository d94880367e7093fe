/*
 * Declares evaluation-record endpoints: list all, list within an sTime and eTime range passed as
 * query strings, and add one record. Each call sends the access token as the Authorization header.
 */
using System.Collections.Generic;
using KinmasMaster.Models;
using Retrofit.HttpService.Builders;
using Retrofit.Interfaces;
using Retrofit.Methods;
using Retrofit.Parameters;
using UniRx;

public interface IMemberRecordEvaluationApiService {
    [Get("record/evaluation")]
    IObservable<List<member_evaluation_record>> Get([Header("Authorization")] string accessToken);
    [Get("record/evaluation/time")]
    IObservable<List<member_evaluation_record>> GetByTime([Header("Authorization")] string accessToken, [Query("sTime")] string sTime,[Query("eTime")] string eTime);
    [Post("record/evaluation")]
    IObservable<member_evaluation_record> Add([Header("Authorization")] string accessToken, [Body] member_evaluation_record data);
}
