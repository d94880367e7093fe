/*
 * Declares exercise-detail endpoints: list a site's details filtered by team, and add or update
 * one detail through multipart uploads.
 */
using System.Collections.Generic;
using KinmasMaster.Models;
using Retrofit;
using Retrofit.HttpService.Builders;
using Retrofit.Interfaces;
using Retrofit.Methods;
using Retrofit.Parameters;
using UniRx;

public interface ISiteExerciseDetailApiService {
    [Get("site/{sid}/exercise/detail")]
    IObservable<List<site_exercise_info_detail>> Get([Header("Authorization")] string accessToken, [Path("sid")] string sid,
        [Query("tid")] string tid);

        /// <summary>
        /// Add and Update both send the metadata object as a form field named metadata, plus a
        /// MultipartBody part. Add yields a site_exercise_info_detail, while Update yields an
        /// untyped object.
        /// </summary>
        [Multipart]
        [Post("site/exercise/detail")] 
        IObservable<site_exercise_info_detail> Add([Header("Authorization")] string accessToken, [Field("metadata")] site_exercise_info_detail metadata, [Part] MultipartBody body);


        [Multipart]
        [Put("site/exercise/detail")]
        IObservable<object> Update([Header("Authorization")] string accessToken, [Field("metadata")] site_exercise_info_detail metadata, [Part] MultipartBody body);

}
