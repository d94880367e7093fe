/*
 * Declares team endpoints, each keyed by the team id in the path and authorized by the access
 * token sent as the Authorization header. They cover team info and members, member version and
 * password calls, and team-wide reads of record files, record details, evaluation records,
 * human-behavior records and report records. Each record kind comes as a plain list call and a
 * time-range call.
 */
using System.Collections.Generic;
using KinmasMaster.Models;
using Retrofit.HttpService.Builders;
using Retrofit.Interfaces;
using Retrofit.Methods;
using Retrofit.Parameters;
using UniRx;

public interface ITeamApiService {

    [Get("team/{tid}")]
    IObservable<team_info> GetInfo([Header("Authorization")] string accessToken,[Path("tid")] string tid);
    [Get("team/{tid}/member")]
    IObservable<List<team_member_info>> GetTeamMember([Header("Authorization")] string accessToken, [Path("tid")] string tid);

    [Patch("team/{tid}/member/version")]
    IObservable<object> UpdateMemberVersion([Header("Authorization")] string accessToken, [Path("tid")] string tid,
        [Body] PatchMemberVersionDO memberVersion);

    /// <summary>
    /// Unlike the member-level ForgotPassword, this call needs both a token and a team id.
    /// </summary>
    [Post("team/{tid}/member/temporary-password")]
    IObservable<object> ForgotPassword([Header("Authorization")] string accessToken, [Path("tid")] string tid,
        [Body] ForgotPasswordDO forgotPassword);

    /// <summary>
    /// ChangePassword shares UpdateMemberVersion's PATCH route and return type; only the body type
    /// differs.
    /// </summary>
    [Patch("team/{tid}/member/version")]
    IObservable<object> ChangePassword([Header("Authorization")] string accessToken, [Path("tid")] string tid, [Body] ChangePasswordDO changePassword);


    [Get("team/{tid}/record")]
    IObservable<List<member_record_file>> GetTeamRecord([Header("Authorization")] string accessToken, [Path("tid")] string tid);

    /// <summary>
    /// Team range queries use startTime and endTime as their query keys, unlike the sTime and eTime
    /// keys of the member-level services. Both bounds are plain strings that the caller formats.
    /// </summary>
    [Get("team/{tid}/record/time")]
    IObservable<List<member_record_file>> GetTeamRecordByTime([Header("Authorization")] string accessToken,
        [Path("tid")] string tid, [Query("startTime")] string startTime, [Query("endTime")] string endTime);

    /// <summary>
    /// Returns details for the whole team, as the same model type used by the member-level record
    /// detail service.
    /// </summary>
    [Get("team/{tid}/record/detail")]
    IObservable<List<member_record_file_detail>> GetTeamRecordDetail([Header("Authorization")] string accessToken,
        [Path("tid")] string tid);

    [Get("team/{tid}/record/detail/time")]
    IObservable<List<member_record_file_detail>> GetTeamRecordDetailByTime([Header("Authorization")] string accessToken,
        [Path("tid")] string tid, [Query("startTime")] string startTime, [Query("endTime")] string endTime);



    [Get("team/{tid}/record/evaluation")]
    IObservable<List<member_evaluation_record>> GetTeamEvaluationRecord([Header("Authorization")] string accessToken,
        [Path("tid")] string tid);

    [Get("team/{tid}/record/evaluation/time")]
    IObservable<List<member_evaluation_record>> GetTeamEvaluationRecordByTime([Header("Authorization")] string accessToken,
        [Path("tid")] string tid, [Query("startTime")] string startTime, [Query("endTime")] string endTime);



    [Get("team/{tid}/record/human/behaviors")]
    IObservable<List<human_behaviors_record>> GetHumanBehaviorsRecord([Header("Authorization")] string accessToken,
        [Path("tid")] string tid);

    [Get("team/{tid}/record/human/behaviors/time")]
    IObservable<List<human_behaviors_record>> GetHumanBehaviorsRecordByTime([Header("Authorization")] string accessToken,
        [Path("tid")] string tid, [Query("startTime")] string startTime, [Query("endTime")] string endTime);


        /// <summary>
        /// Report reads follow the same pair of list and range calls as the other record kinds.
        /// </summary>
        [Get("team/{tid}/record/report")]
    IObservable<List<report_record>> GetReportRecord([Header("Authorization")] string accessToken,
        [Path("tid")] string tid);

    [Get("team/{tid}/record/report/time")]
    IObservable<List<report_record>> GetReportRecordByTime([Header("Authorization")] string accessToken,
        [Path("tid")] string tid, [Query("startTime")] string startTime, [Query("endTime")] string endTime);




}
