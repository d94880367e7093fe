/*
 * Declares member endpoints: the caller's own member info, the members of a site or team found by
 * the id in the path, and a temporary-password request.
 */
using System.Collections.Generic;
using KinmasMaster.Models;
using Retrofit.HttpService.Builders;
using Retrofit.Interfaces;
using Retrofit.Methods;
using Retrofit.Parameters;
using UniRx;

public interface IMemberApiService {


    [Get("member")]
    IObservable<member_info> Get([Header("Authorization")] string accessToken);
    [Get("member/site/{sid}")]
    IObservable<List<member_info>> GetMySiteMemberInfo([Header("Authorization")] string accessToken,[Path("sid")] string sid);
    [Get("member/team/{tid}")]

    IObservable<List<member_info>> GetMyTeamMemberInfo([Header("Authorization")] string accessToken,[Path("tid")] string tid);

    /// <summary>
    /// This is the only call here without an Authorization header, and its result is an untyped
    /// object.
    /// </summary>
    [Post("member/temporary-password")]
    IObservable<object> ForgotPassword([Body] ForgotPasswordDO forgotPassword);


}
