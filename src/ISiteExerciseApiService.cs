/*
 * Declares site-exercise endpoints: list a site's exercises filtered by team, add and update
 * exercise info, and delete one exercise by id. The access token goes as Authorization on each
 * call.
 */
using System.Collections.Generic;
using KinmasMaster.Models;
using Retrofit.HttpService.Builders;
using Retrofit.Interfaces;
using Retrofit.Methods;
using Retrofit.Parameters;
using UniRx;

public interface ISiteExerciseApiService {
    [Get("site/{sid}/exercise")]
    IObservable<List<site_exercise_info>> Get([Header("Authorization")] string accessToken, [Path("sid")] string sid,
        [Query("tid")] string tid);

    [Post("site/exercise/info")]
    IObservable<object> Add([Header("Authorization")] string accessToken, [Body] site_exercise_info data);

    [Put("site/exercise/info")]
    IObservable<object> Update([Header("Authorization")] string accessToken, [Body] site_exercise_info data);

    /// <summary>
    /// Only Delete returns a site_exercise_info; Add and Update return an untyped object.
    /// </summary>
    [Delete("site/exercise/{site_exercise_id}")]
    IObservable<site_exercise_info> Delete([Header("Authorization")] string accessToken, [Path("site_exercise_id")]string site_exercise_id);
}
