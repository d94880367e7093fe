/*
 * Declares two class lookups for a site: class info and class exercises. Each takes the site id in
 * the path, the team id as the tid query, and the access token as Authorization.
 */
using System.Collections.Generic;
using KinmasMaster.Models;
using Retrofit.HttpService.Builders;
using Retrofit.Interfaces;
using Retrofit.Methods;
using Retrofit.Parameters;
using UniRx;

public interface ISiteClassApiService {

    [Get("site/{sid}/class")]
    IObservable<List<site_class_info>> GetClass([Header("Authorization")] string accessToken, [Path("sid")] string sid,[Query("tid")] string tid);


    [Get("site/{sid}/class/exercise")]
    IObservable<List<site_class_info_exercise>> GetClassExercise([Header("Authorization")] string accessToken, [Path("sid")] string sid,[Query("tid")] string tid);





}
