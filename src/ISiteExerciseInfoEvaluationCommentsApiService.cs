/*
 * Declares one lookup of a site's exercise evaluation comments, filtered by the team id as the tid
 * query and authorized by the access token.
 */
using System.Collections.Generic;
using KinmasMaster.Models;
using Retrofit.HttpService.Builders;
using Retrofit.Interfaces;
using Retrofit.Methods;
using Retrofit.Parameters;
using UniRx;

public interface ISiteExerciseInfoEvaluationCommentsApiService {

    [Get("site/{sid}/exercise/eval-comments")]
    IObservable<List<site_exercise_info_evaluation_comments>> Get([Header("Authorization")] string accessToken,
        [Path("sid")] string sid,[Query("tid")]string tid);
}
