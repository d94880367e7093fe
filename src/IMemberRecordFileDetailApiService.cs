/*
 * Declares record-detail endpoints: list all details, list one record's details by the id in the
 * path, list them by time range, and upload a new detail.
 */
using System.Collections.Generic;
using KinmasMaster.Models;
using Retrofit;
using Retrofit.HttpService.Builders;
using Retrofit.Interfaces;
using Retrofit.Methods;
using Retrofit.Parameters;
using UniRx;

public interface IMemberRecordFileDetailApiService {

    [Get("record/detail")]
    IObservable<List<member_record_file_detail>> Get([Header("Authorization")] string accessToken);
    [Get("record/detail/{record_id}")]
    IObservable<List<member_record_file_detail>> GetById([Header("Authorization")] string accessToken,[Path("record_id")] string record_id);
    [Get("record/detail/time")]
    IObservable<List<member_record_file_detail>> GetByTime([Header("Authorization")] string accessToken, [Query("sTime")] string sTime,[Query("eTime")] string eTime);
    /// <summary>
    /// The call is sent as multipart: the metadata object goes as a form field named metadata, and
    /// the MultipartBody goes as another part, so both must be supplied.
    /// </summary>
    [Multipart]
    [Post("record/detail")]
    IObservable<member_record_file_detail> Add([Header("Authorization")] string accessToken, [Field("metadata")] member_record_file_detail metadata, [Part] MultipartBody body);
}
