/*
 * Declares evaluation-standard lookups for a site's exercises, covering the standards themselves
 * and their levels. Both take the site id in the path, the team id as the tid query, and the
 * access token.
 */
using System.Collections.Generic;
using KinmasMaster.Models;
using Retrofit.HttpService.Builders;
using Retrofit.Interfaces;
using Retrofit.Methods;
using Retrofit.Parameters;
using UniRx;

public interface ISiteExerciseEvaluationStandardApiService {
    [Get("site/{sid}/exercise/eval-standard")]
    IObservable<List<site_exercise_info_evaluation_standard>> GetEvaluationStandard([Header("Authorization")] string accessToken,[Path("sid")] string sid,[Query("tid")] string tid);
    [Get("site/{sid}/exercise/eval-standard-l")]
    IObservable<List<site_exercise_info_evaluation_standard_level>> GetEvaluationStandardLevel([Header("Authorization")] string accessToken,[Path("sid")] string sid,[Query("tid")] string tid);
}
