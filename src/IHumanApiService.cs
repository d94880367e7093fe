/*
 * Declares human-behavior endpoints: reference lists of behavior types and levels, plus reading
 * and adding behavior records. Every call passes the access token as the Authorization header, and
 * results arrive as UniRx observables.
 */
using System.Collections.Generic;
using KinmasMaster.Models;
using Retrofit.HttpService.Builders;
using Retrofit.Interfaces;
using Retrofit.Methods;
using Retrofit.Parameters;
using UniRx;

public interface IHumanApiService {

    [Get("human/behaviors/type")]
    IObservable<List<human_behaviors_type>> GetHumanBehaviorsType([Header("Authorization")] string accessToken);
    [Get("human/behaviors/level")]
    IObservable<List<human_behaviors_level>> GetHumanBehaviorsLevel([Header("Authorization")] string accessToken);

    [Get("human/behaviors/record")]
    IObservable<List<human_behaviors_record>> GetHumanBehaviorsRecord([Header("Authorization")] string accessToken);
    /// <summary>
    /// This is the range version of the record list. sTime and eTime are plain strings sent as
    /// query parameters, so callers choose their format.
    /// </summary>
    [Get("human/behaviors/record/time")]
    IObservable<List<human_behaviors_record>> GetHumanBehaviorsRecordByTime([Header("Authorization")] string accessToken, [Query("sTime")] string sTime, [Query("eTime")]string eTime);
    [Post("human/behaviors/record")]
    IObservable<human_behaviors_record> Add([Header("Authorization")] string accessToken, [Body] human_behaviors_record data);
}
