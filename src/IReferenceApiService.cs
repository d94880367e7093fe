/*
 * Declares read-only reference lookups: the angle configuration for a site, with the team id as
 * the tid query, and the initial poses. Both send the access token as Authorization.
 */
using System.Collections.Generic;
using KinmasMaster.Models;
using Retrofit.HttpService.Builders;
using Retrofit.Interfaces;
using Retrofit.Methods;
using Retrofit.Parameters;
using UniRx;

public interface IReferenceApiService {
    [Get("reference/angle-configuration/{sid}")]
    IObservable<List<angle_configuration>> GetAngleConfiguration([Header("Authorization")] string accessToken,[Path("sid")] string sid,[Query("tid")]string tid);
    [Get("reference/init-pose")]
    IObservable<List<initial_pose>> GetInitPose([Header("Authorization")] string accessToken);
}
