/*
 * Declares site endpoints keyed by the site id in the path: the site info, its member list, and
 * two PATCH calls on the member version route. Each call sends the access token as Authorization.
 */
using System.Collections.Generic;
using KinmasMaster.Models;
using Retrofit.HttpService.Builders;
using Retrofit.Interfaces;
using Retrofit.Methods;
using Retrofit.Parameters;
using UniRx;

public interface ISiteApiService {
    [Get("site/{sid}")]
    IObservable<site_info> GetInfo([Header("Authorization")] string accessToken,[Path("sid")] string sid);

    [Get("site/{sid}/member")]
    IObservable<List<site_member_info>> GetSiteMember([Header("Authorization")] string accessToken, [Path("sid")]string sid);

    /// <summary>
    /// Both PATCH calls target the same route and return an untyped object; only their body types
    /// differ.
    /// </summary>
    [Patch("site/{sid}/member/version")]
    IObservable<object> UpdateMemberVersion([Header("Authorization")] string accessToken, [Path("sid")]string sid,
        [Body] PatchMemberVersionDO memberVersion);

    [Patch("site/{sid}/member/version")]
    IObservable<object> ChangePassword([Header("Authorization")] string accessToken, [Path("sid")] string sid, [Body] ChangePasswordDO changePassword);
}
