/*
 * Runs one step-by-step data sync between the local database and the server in four phases that
 * always run in this order: delete, modify, new (upload), then download. A single counter,
 * progress, walks across all four phases. Sync() maps the counter to a phase, and each phase
 * method turns it into an index into that phase's enum and handles that one step. An upload step
 * sends the first pending local row and, on success, calls Sync() again without moving the
 * counter, so the same step picks up the next pending row; when nothing is pending, or a request
 * fails, it calls Next(). Next() advances the counter, reports the completed fraction and
 * re-enters Sync(). Skip lists chosen by the signed-in member identity turn some steps into
 * immediate Next() calls, and onSyncComplete runs once the counter passes the last download step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using KinmasMaster.Models;
using UnityEngine.UI;
using TMPro;
using UniRx;
using System.Net;
using MoxiEnum;

/// <summary>
/// A MonoBehaviour, so it lives on a scene object. Callers start a run through the public Sync
/// overload and hear back only through the two callbacks. No step reports a failure to them: failed
/// requests are logged and the chain simply moves on.
/// </summary>
public class SyncController : MonoBehaviour
{
    /// <summary>
    /// Step count of the delete phase, filled at the start of a run from the number of names in
    /// SyncDeleteItem. The four phase counts, summed in order, give the boundaries Sync() uses to
    /// pick a phase, and each phase method subtracts the earlier counts to get its local index.
    /// </summary>
    private int MAX_PROGRESS_DELETE;
    private int MAX_PROGRESS_MODIFY;
    private int MAX_PROGRESS_NEW;
    private int MAX_PROGRESS_DOWNLOAD;
    /// <summary>
    /// Total number of steps across all four phases. Next() divides the advanced counter by this
    /// value, so the published fraction runs from just above 0 up to exactly 1 on the last step.
    /// </summary>
    private int MAX_PROGRESS;
    /// <summary>
    /// Global step index shared by every phase. Only Next() advances it. Upload callbacks that call
    /// Sync() leave it unchanged so the same step runs again for the next pending row. Nothing in
    /// the entry method resets it, so a run starts wherever the previous run on this instance
    /// stopped.
    /// </summary>
    private int progress = 0;

    /// <summary>
    /// Cut-off for incremental downloads. The record, human-behaviour and report download steps
    /// call their full-list endpoints when this is empty, and their time-range endpoints (from this
    /// value to the current UTC time) otherwise.
    /// </summary>
    private string lastUpdateTime;

    /// <summary>
    /// Modify steps skipped when the signed-in identity is SiteManager. Only the team member
    /// version upload is held back here. The delete phase has no list in either branch of
    /// CheckSkipList, so its steps are never skipped.
    /// </summary>
    List<SyncModifyItem> siteManagerModifySkipList = new List<SyncModifyItem>
    {
        SyncModifyItem.TeamMemberInfo
    };
    /// <summary>
    /// New-row uploads skipped for a site manager: record files, their details, evaluation records
    /// and human behaviour records. Report records are not listed, so that step reaches its own
    /// identity check, which ends it with Next() for a site manager.
    /// </summary>
    List<SyncNewItem> siteManagerNewSkipList = new List<SyncNewItem>
    {
        SyncNewItem.RecordFile,
        SyncNewItem.RecordFileDetail,
        SyncNewItem.RecordEvaluation,
        SyncNewItem.HumanBehaviorsRecord
    };
    /// <summary>
    /// Download steps removed from a site manager's run: the team, record, evaluation,
    /// human-behaviour and report downloads. What remains for that identity is member, site,
    /// exercise, class, reference and device data.
    /// </summary>
    List<SyncDownloadItem> siteManagerDownloadSkipList = new List<SyncDownloadItem>
    {
        SyncDownloadItem.MyTeamMemberInfo,
        SyncDownloadItem.TeamInfo,
        SyncDownloadItem.TeamMemberInfo,
        SyncDownloadItem.RecordFile,
        SyncDownloadItem.RecordFileDetail,
        SyncDownloadItem.RecordEvaluation,
        SyncDownloadItem.HumanBehaviorsType,
        SyncDownloadItem.HumanBehaviorsLevel,
        SyncDownloadItem.HumanBehaviorsRecord,
        SyncDownloadItem.ReportRecord
    };

    /// <summary>
    /// Despite the name, this list applies to every identity other than SiteManager, Normal members
    /// included. For those identities, changed site exercises, their details and site member
    /// versions are not uploaded by this controller.
    /// </summary>
    List<SyncModifyItem> teamManagerModifySkipList = new List<SyncModifyItem>
    {
        SyncModifyItem.SiteExerciseInfo,
        SyncModifyItem.SiteExerciseInfoDetail,
        SyncModifyItem.SiteMemberInfo
    };
    /// <summary>
    /// New site exercises and their details are held back the same way for non-site-manager
    /// identities. Those identities have no download list, so CheckSkipList returns false for every
    /// download step, and the record download steps then branch on identity themselves.
    /// </summary>
    List<SyncNewItem> teamManagerNewSkipList = new List<SyncNewItem>
    {
        SyncNewItem.SiteExerciseInfo,
        SyncNewItem.SiteExerciseInfoDetail
    };

    /// <summary>
    /// Returns true when step p of phaseEnum should not run for the signed-in identity. p is
    /// the index within that phase, not the global progress value.
    /// </summary>
    private bool CheckSkipList(Type phaseEnum, int p)
    {
        // The identity is read from the stored account info on every call, not cached for the run.
        // Any value other than SiteManager falls to the team lists in the else branch.
        if (KinmasPrefs.GetAccountInfo().member_identity == (int)MemberIdentity.SiteManager)
        {
            if (phaseEnum == typeof(SyncModifyItem))
            {
                return siteManagerModifySkipList.Contains((SyncModifyItem)p);
            }
            if (phaseEnum == typeof(SyncNewItem))
            {
                return siteManagerNewSkipList.Contains((SyncNewItem)p);
            }
            if (phaseEnum == typeof(SyncDownloadItem))
            {
                return siteManagerDownloadSkipList.Contains((SyncDownloadItem)p);
            }
        }
        else
        {
            if (phaseEnum == typeof(SyncModifyItem))
            {
                return teamManagerModifySkipList.Contains((SyncModifyItem)p);
            }
            if (phaseEnum == typeof(SyncNewItem))
            {
                return teamManagerNewSkipList.Contains((SyncNewItem)p);
            }
        }

        // Reached for SyncDeleteItem with any identity, and for SyncDownloadItem with any
        // non-site-manager identity, because neither branch has a list for those cases. It is also
        // the result for any unrecognised phase type.
        return false;
    }

    /// <summary>
    /// Receives the completed fraction after every Next(), including skipped steps, empty lists and
    /// failed requests. The first Sync() call must happen after this is assigned, which the public
    /// entry method guarantees by setting it first.
    /// </summary>
    private Action<float> onProgressPublish;
    /// <summary>
    /// Invoked from Sync() once progress reaches MAX_PROGRESS. It is called directly, without a
    /// null check, so callers must pass a delegate.
    /// </summary>
    private Action onSyncComplete;

    /// <summary>
    /// Entry point for one run: it stores the callbacks, recomputes the phase sizes from the enums
    /// and starts the step chain. It returns as soon as the first request has been issued, or only
    /// after the whole chain has finished if no step needs the network. Everything after that first
    /// request continues inside request callbacks.
    /// </summary>
    public void Sync(Action<float> onProgressPublish, Action onSyncComplete)
    {
        this.onProgressPublish = onProgressPublish;
        this.onSyncComplete = onSyncComplete;

        // Counts come from Enum.GetNames, so each phase enum is treated as members numbered 0 to
        // count-1 in step order. The phase methods cast their local index straight to the enum. A
        // gap or a duplicate value in an enum would produce an index that matches no case.
        MAX_PROGRESS_DELETE = Enum.GetNames(typeof(SyncDeleteItem)).Length;
        MAX_PROGRESS_MODIFY = Enum.GetNames(typeof(SyncModifyItem)).Length;
        MAX_PROGRESS_NEW = Enum.GetNames(typeof(SyncNewItem)).Length;
        MAX_PROGRESS_DOWNLOAD = Enum.GetNames(typeof(SyncDownloadItem)).Length;
        // Worked example with assumed sizes: 1 delete, 5 modify, 8 new and 22 download names give
        // 36. Progress then runs through 0 to 35 before Sync() calls onSyncComplete.
        MAX_PROGRESS =
            MAX_PROGRESS_DELETE
            + MAX_PROGRESS_MODIFY
            + MAX_PROGRESS_NEW
            + MAX_PROGRESS_DOWNLOAD;

        lastUpdateTime = KinmasPrefs.GetUserConfiguration().lastUpdateDatetime;
        // Emptying the field right after reading it means that, in this run, every record,
        // human-behaviour and report download takes its full-list branch. The only other
        // assignment, in the MyTeamMemberInfo step, also sets it to empty.
        lastUpdateTime = "";
        Debug.Log("LastUpdateTime : " + lastUpdateTime);

        // Starts at the current progress value; on a newly created component that is step 0 of the
        // delete phase.
        Sync();
    }

    /// <summary>
    /// 資料同步 for 會員訓練影片、錄製檔案、檢測表資料、設備資訊、行為檢測執行紀錄、佈點檢測執行紀錄
    /// </summary>
    private void Sync()
    {
        // Phase boundaries are cumulative sums of the phase sizes. Example with 1 delete and 5
        // modify steps: progress 0 goes to SyncDelete, progress 1 to 5 go to SyncModify, and
        // progress 6 onward is checked against the new and download ranges.
        if (progress < MAX_PROGRESS_DELETE)
        {
            SyncDelete();
            return;
        }
        else if (progress < MAX_PROGRESS_DELETE + MAX_PROGRESS_MODIFY)
        {
            SyncModify();
            return;
        }
        else if (progress < MAX_PROGRESS_DELETE + MAX_PROGRESS_MODIFY + MAX_PROGRESS_NEW)
        {
            SyncNew();
            return;
        }
        else if (progress < MAX_PROGRESS_DELETE + MAX_PROGRESS_MODIFY + MAX_PROGRESS_NEW + MAX_PROGRESS_DOWNLOAD)
        {
            SyncDownload();
        }
        else
        {
            // Reached only after Next() has pushed progress past the last download step.
            // onSyncComplete runs inside the call stack of whichever callback made that final
            // Next(), before that callback returns.
            onSyncComplete();
        }
    }

    /// <summary>
    /// 資料同步，刪除
    /// </summary>
    private void SyncDelete()
    {
        // The delete phase starts at global step 0, so the local index equals progress.
        int p = progress - 0;
        // There is no delete skip list for any identity, so this check always returns false and
        // the delete step always runs.
        if (CheckSkipList(typeof(SyncDeleteItem), p))
        {
            Next();
            return;
        }

        // Only the RecordFile value has a case. Any other delete index would leave the switch
        // without calling Next() or Sync(), and the chain would stop before onSyncComplete.
        switch (p)
        {
            case (int)SyncDeleteItem.RecordFile:
                // 檔案
                member_record_file record_file = DBHelper.Instance.memberRecordFileDao.GetDeleteList(KinmasPrefs.GetMemberID()).FirstOrDefault();
                // Only the first row flagged for deletion is handled per pass. After it is removed
                // locally, Sync() re-enters this same step and picks up the next one, so rows are
                // deleted one request at a time. When the list comes back empty, the else branch
                // calls Next().
                if (record_file != null)
                {
                    ApiManager.Instance.GetApiService<IMemberRecordFileApiService>().Delete(KinmasPrefs.GetToken().access_token, record_file.record_file_id)
                        .SubscribeOnMainThread()
                        .Subscribe(result =>
                        {
                            // Local details are removed before their parent file row, and only
                            // after the server accepted the delete. On a failed request neither is
                            // touched locally and the step ends through Next(), so the remaining
                            // flagged rows wait for a later run.
                            DBHelper.Instance.memberRecordFileDetailDao.GetByRecordId(record_file.member_id, record_file.record_file_id).ForEach((rfd =>
                            {
                                DBHelper.Instance.memberRecordFileDetailDao.Delete(rfd);
                            }));
                            DBHelper.Instance.memberRecordFileDao.Delete(record_file);
                            Debug.Log("SyncDelete Success : " + progress);
                            // Sync() rather than Next(): progress stays on this step so the delete
                            // list is queried again. The row just deleted must no longer come back
                            // from GetDeleteList, or the same request would be sent again.
                            Sync();
                        }, error =>
                        {
                            Debug.Log("SyncDelete Error Progress: " + progress + " , Message : " + error.StackTrace);
                            Next();
                        });
                }
                else
                {
                    // An empty delete list counts as a finished step.
                    Debug.Log("SyncDelete Success : " + progress);
                    Next();
                }
                break;
        }
    }

    /// <summary>
    /// 資料同步，修改
    /// </summary>
    private void SyncModify()
    {
        // Modify indices start right after the delete steps. For example, with one delete step,
        // progress 1 is modify index 0.
        int p = progress - MAX_PROGRESS_DELETE;
        if (CheckSkipList(typeof(SyncModifyItem), p))
        {
            Next();
            return;
        }

        // As in the delete phase, every SyncModifyItem value needs a case here. An index without
        // one leaves the switch without Next() or Sync(), and the run stops there.
        switch (p)
        {
            // 會員
            case (int)SyncModifyItem.SiteMemberInfo:
                // Only the member id and app version of the first changed row are sent. On success
                // the row is reset to ActionEnum.Origin and saved, but the callback calls Next()
                // rather than Sync(). So at most one site member row is sent per run, and any
                // others stay flagged for later runs.
                List<site_member_info> siteMemberInfoList = DBHelper.Instance.siteMemberInfoDao.GetModifyList(KinmasPrefs.GetMemberID());
                if (siteMemberInfoList != null && siteMemberInfoList.Count > 0)
                {
                    site_member_info info = siteMemberInfoList[0];
                    ApiManager.Instance.GetApiService<ISiteApiService>().UpdateMemberVersion(KinmasPrefs.GetToken().access_token, KinmasPrefs.GetAccountInfo().site_id, new PatchMemberVersionDO()
                    {
                        member_id = info.member_id,
                        app_version = info.app_version
                    })
                        .SubscribeOnMainThread()
                        .Subscribe(_ =>
                        {
                            info.action_flag = (int)ActionEnum.Origin;
                            DBHelper.Instance.siteMemberInfoDao.Update(info);
                            Debug.Log("SyncModify Success : " + progress);
                            Next();
                        }, error =>
                        {
                            Debug.Log("SyncModify Error Progress: " + progress + " , Message : " + error.StackTrace);
                            Next();
                        });
                }
                else
                {
                    Debug.Log("SyncModify Success : " + progress);
                    Next();
                }
                break;
            case (int)SyncModifyItem.SiteExerciseInfo:
                // 訓練影片
                List<site_exercise_info> siteExerciseInfoList = DBHelper.Instance.siteExerciseInfoDao.GetModifyList(KinmasPrefs.GetAccountInfo().site_id);
                // Loop pattern shared by the remaining modify steps: send the first changed row,
                // then on success mark it Origin, save it and call Sync() with progress unchanged,
                // which fetches the next changed row. The saved row must drop out of
                // GetModifyList, otherwise it is sent again and the step never advances. An error
                // moves straight to the next step and leaves the rest for a later run.
                if (siteExerciseInfoList != null && siteExerciseInfoList.Count > 0)
                {
                    site_exercise_info data = siteExerciseInfoList[0];
                    ApiManager.Instance.GetApiService<ISiteExerciseApiService>().Update(KinmasPrefs.GetToken().access_token, data)
                        .Subscribe(_ =>
                        {
                            data.action_flag = (int)ActionEnum.Origin;
                            DBHelper.Instance.siteExerciseInfoDao.Update(data);
                            Debug.Log("SyncModify Success : " + progress);
                            Sync();
                        }, error =>
                        {
                            Debug.Log("SyncModify Error Progress: " + progress + " , Message : " + error.StackTrace);
                            Next();
                        });
                }
                else
                {
                    Debug.Log("SyncModify Success : " + progress);
                    Next();
                }
                break;
            case (int)SyncModifyItem.SiteExerciseInfoDetail:
                // 訓練影片小節
                List<site_exercise_info_detail> siteExerciseInfoDetailList = DBHelper.Instance.siteExerciseInfoDetailDao.GetModifyList(KinmasPrefs.GetAccountInfo().site_id);
                // Exercise detail rows are looked up by the account's site id, the same scope as
                // the exercise rows above.
                if (siteExerciseInfoDetailList != null && siteExerciseInfoDetailList.Count > 0)
                {
                    site_exercise_info_detail data = siteExerciseInfoDetailList[0];
                    // The detail update sends the row together with a multipart body built from
                    // the file path that FileUtil derives for that row. The local row is marked
                    // Origin only after the server accepts both.
                    ApiManager.Instance.GetApiService<ISiteExerciseDetailApiService>().Update(KinmasPrefs.GetToken().access_token, data, ApiManager.CreateMultipartBody(FileUtil.GetFilePath(data)))
                        .Subscribe(_ =>
                        {
                            data.action_flag = (int)ActionEnum.Origin;
                            DBHelper.Instance.siteExerciseInfoDetailDao.Update(data);
                            Debug.Log("SyncModify Success : " + progress);
                            Sync();
                        }, error =>
                        {
                            Debug.Log("SyncModify Error Progress: " + progress + " , Message : " + error.StackTrace);
                            Next();
                        });

                }
                else
                {
                    Debug.Log("SyncModify Success : " + progress);
                    Next();
                }
                break;
            case (int)SyncModifyItem.TeamMemberInfo:
                List<team_member_info> teamMemberInfoList = DBHelper.Instance.teamMemberInfoDao.GetModifyList(KinmasPrefs.GetMemberID());
                if (teamMemberInfoList != null && teamMemberInfoList.Count > 0)
                {
                    team_member_info info = teamMemberInfoList[0];
                    // Team member version changes go through the same site endpoint as site member
                    // changes, keyed by the account's site id. Unlike that step, this one loops
                    // with Sync() until no changed team member row is left.
                    ApiManager.Instance.GetApiService<ISiteApiService>().UpdateMemberVersion(KinmasPrefs.GetToken().access_token, KinmasPrefs.GetAccountInfo().site_id, new PatchMemberVersionDO()
                    {
                        member_id = info.member_id,
                        app_version = info.app_version
                    })
                        .SubscribeOnMainThread()
                        .Subscribe(_ =>
                        {
                            info.action_flag = (int)ActionEnum.Origin;
                            DBHelper.Instance.teamMemberInfoDao.Update(info);
                            Debug.Log("SyncModify Success : " + progress);
                            Sync();
                        }, error =>
                        {
                            Debug.Log("SyncModify Error Progress: " + progress + " , Message : " + error.StackTrace);
                            Next();
                        });
                }
                else
                {
                    Debug.Log("SyncModify Success : " + progress);
                    Next();
                }
                break;
            case (int)SyncModifyItem.DeviceInfo:
                // 設備
                List<device_info> deviceInfoList = DBHelper.Instance.deviceInfoDao.GetModifyList(KinmasPrefs.GetMemberID());
                // Device rows are selected by member id only. No skip list names this step, so it
                // runs for every identity, and it loops with Sync() like the other modify steps.
                if (deviceInfoList != null && deviceInfoList.Count > 0)
                {
                    device_info info = deviceInfoList[0];
                    ApiManager.Instance.GetApiService<IDeviceApiService>().Update(KinmasPrefs.GetToken().access_token, info)
                        .SubscribeOnMainThread()
                        .Subscribe(_ =>
                        {
                            info.action_flag = (int)ActionEnum.Origin;
                            DBHelper.Instance.deviceInfoDao.Update(info);
                            Debug.Log("SyncModify Success : " + progress);
                            Sync();
                        }, error =>
                        {
                            Debug.Log("SyncModify Error Progress: " + progress + " , Message : " + error.StackTrace);
                            Next();
                        });
                }
                else
                {
                    Debug.Log("SyncModify Success : " + progress);
                    Next();
                }
                break;
        }
    }

    /// <summary>
    /// 資料同步，新增
    /// </summary>
    private void SyncNew()
    {
        // New-row indices start after the delete and modify steps combined. For example, with 1
        // delete and 5 modify steps, progress 6 is new index 0.
        int p = progress - MAX_PROGRESS_DELETE - MAX_PROGRESS_MODIFY;
        if (CheckSkipList(typeof(SyncNewItem), p))
        {
            Next();
            return;
        }
        // Same rule as the other upload phases: each SyncNewItem value needs a case, or the chain
        // stops at that index.
        switch (p)
        {
            case (int)SyncNewItem.SiteExerciseInfo:
                // New site exercises are queried by the account's site id. The step uploads the
                // first pending row, marks it Origin and loops through Sync() until GetAddList
                // returns nothing, at which point the else branch advances.
                List<site_exercise_info> siteExerciseInfoList = DBHelper.Instance.siteExerciseInfoDao.GetAddList(KinmasPrefs.GetAccountInfo().site_id);
                if (siteExerciseInfoList != null && siteExerciseInfoList.Count > 0)
                {
                    site_exercise_info data = siteExerciseInfoList[0];
                    ApiManager.Instance.GetApiService<ISiteExerciseApiService>().Add(KinmasPrefs.GetToken().access_token, data)
                        .Subscribe(_ =>
                        {
                            data.action_flag = (int)ActionEnum.Origin;
                            DBHelper.Instance.siteExerciseInfoDao.Update(data);
                            Debug.Log("SyncNew Success : " + progress);
                            Sync();
                        }, error =>
                        {
                            Debug.Log("SyncNew Error Progress: " + progress + " , Message : " + error.StackTrace);
                            Next();
                        });
                }
                else
                {
                    Debug.Log("SyncNew Success : " + progress);
                    Next();
                }
                break;
            case (int)SyncNewItem.SiteExerciseInfoDetail:
                // 訓練影片小節
                List<site_exercise_info_detail> siteExerciseInfoDetailList = DBHelper.Instance.siteExerciseInfoDetailDao.GetAddList(KinmasPrefs.GetAccountInfo().site_id);
                if (siteExerciseInfoDetailList != null && siteExerciseInfoDetailList.Count > 0)
                {
                    site_exercise_info_detail data = siteExerciseInfoDetailList[0];
                    ApiManager.Instance.GetApiService<ISiteExerciseDetailApiService>().Add(KinmasPrefs.GetToken().access_token, data, ApiManager.CreateMultipartBody(FileUtil.GetFilePath(data)))
                        .Subscribe(result =>
                        {
                            // Here it is the object returned by the server, not the local row,
                            // that is marked Origin and saved. Whatever the server put in its
                            // response is what reaches Update.
                            result.action_flag = (int)ActionEnum.Origin;
                            DBHelper.Instance.siteExerciseInfoDetailDao.Update(result);
                            Debug.Log("SyncNew Success : " + progress);
                            Sync();
                        }, error =>
                        {
                            Debug.Log("SyncNew Error Progress: " + progress + " , Message : " + error.StackTrace);
                            Next();
                        });
                }
                else
                {
                    Debug.Log("SyncNew Success : " + progress);
                    Next();
                }
                break;
            case (int)SyncNewItem.RecordFile:
                // 檔案
                List<member_record_file> recordFileList;
                // Which rows count as pending depends on identity: a team manager uploads the
                // pending files of the whole team, and a normal member only their own. Any other
                // identity moves on at once. A site manager never reaches this point, because
                // RecordFile is on that identity's new-row skip list.
                if (KinmasPrefs.GetAccountInfo().member_identity == (int)MemberIdentity.TeamManager)
                {
                    recordFileList = DBHelper.Instance.memberRecordFileDao.GetAddListByTeam(KinmasPrefs.GetAccountInfo().team_id);
                }
                else if (KinmasPrefs.GetAccountInfo().member_identity == (int)MemberIdentity.Normal)
                {
                    recordFileList = DBHelper.Instance.memberRecordFileDao.GetAddList(KinmasPrefs.GetMemberID());
                }
                else
                {
                    // Next() is called before break, so the step still advances. Without it the
                    // chain would stop here.
                    Next();
                    break;
                }

                if (recordFileList != null && recordFileList.Count > 0)
                {
                    member_record_file data = recordFileList[0];
                    ApiManager.Instance.GetApiService<IMemberRecordFileApiService>().Add(KinmasPrefs.GetToken().access_token, data)
                        .Subscribe(_ =>
                        {
                            data.action_flag = (int)ActionEnum.Origin;
                            DBHelper.Instance.memberRecordFileDao.Update(data);
                            Debug.Log("SyncNew Success : " + progress);
                            Sync();
                        }, error =>
                        {
                            // On failure the record name is logged as well, so the log shows which
                            // file was refused; the row keeps its pending flag.
                            Debug.Log(data.record_name);
                            Debug.Log("SyncNew Error Progress: " + progress + " , Message : " + error.StackTrace);
                            Next();
                        });
                }
                else
                {
                    Debug.Log("SyncNew Success : " + progress);
                    Next();
                }
                break;
            case (int)SyncNewItem.RecordFileDetail:
                // 檔案小節
                List<member_record_file_detail> recordFileDetailList;
                // Record file details use the same identity split as record files: team rows for a
                // team manager, own rows for a normal member.
                if (KinmasPrefs.GetAccountInfo().member_identity == (int)MemberIdentity.TeamManager)
                {
                    recordFileDetailList = DBHelper.Instance.memberRecordFileDetailDao.GetAddListByTeam(KinmasPrefs.GetAccountInfo().team_id);
                }
                else if (KinmasPrefs.GetAccountInfo().member_identity == (int)MemberIdentity.Normal)
                {
                    recordFileDetailList = DBHelper.Instance.memberRecordFileDetailDao.GetAddList(KinmasPrefs.GetMemberID());
                }
                else
                {
                    Next();
                    break;
                }

                if (recordFileDetailList != null && recordFileDetailList.Count > 0)
                {
                    member_record_file_detail data = recordFileDetailList[0];
                    ApiManager.Instance.GetApiService<IMemberRecordFileDetailApiService>().Add(KinmasPrefs.GetToken().access_token, data, ApiManager.CreateMultipartBody(FileUtil.GetFilePath(data)))
                        .CatchIgnore((HttpResponseException ex) => {
                            Debug.Log("SyncNew Error Progress: " + progress + ", Error : " + ex.ResponseCode + " " + ex.StackTrace);
                            // CatchIgnore handles an HttpResponseException itself and ends the
                            // stream without an error, so the error handler further down sees only
                            // other exception types. A 409 Conflict response is treated like
                            // success: the local detail is marked Origin and the step loops. A
                            // detail the server already holds therefore does not block the ones
                            // after it.
                            if (ex.ResponseCode == (long)HttpStatusCode.Conflict)
                            {
                                data.action_flag = (int)ActionEnum.Origin;
                                DBHelper.Instance.memberRecordFileDetailDao.Update(data);
                                Debug.Log("SyncNew Success : " + progress);
                                Sync();
                            }
                            else
                            {
                                // Any other HTTP status ends this step and leaves the remaining
                                // pending details for a later run.
                                Next();
                            }                            
                        })
                        .Subscribe(result =>
                        {
                            // The server's returned detail, not the local row, is what gets marked
                            // Origin and saved on the normal success path.
                            result.action_flag = (int)ActionEnum.Origin;
                            DBHelper.Instance.memberRecordFileDetailDao.Update(result);
                            Debug.Log("SyncNew Success : " + progress);
                            Sync();
                        }, error =>
                        {
                            // Only non-HTTP failures arrive here. The exception is logged as a
                            // whole rather than only its stack trace.
                            Debug.Log("SyncNew Error Progress: " + progress + " , Message : " + error);
                            Next();
                        });
                }
                else
                {
                    Debug.Log("SyncNew Success : " + progress);
                    Next();
                }
                break;
            case (int)SyncNewItem.RecordEvaluation:
                // 檔案檢測紀錄
                List<member_evaluation_record> recordEvaluationList;
                // Evaluation records follow the same identity split as record files: team rows for
                // a team manager, own rows for a normal member, and otherwise straight to the next
                // step.
                if (KinmasPrefs.GetAccountInfo().member_identity == (int)MemberIdentity.TeamManager)
                {
                    recordEvaluationList = DBHelper.Instance.memberEvaluationRecordDao.GetAddListByTeam(KinmasPrefs.GetAccountInfo().team_id);
                }
                else if (KinmasPrefs.GetAccountInfo().member_identity == (int)MemberIdentity.Normal)
                {
                    recordEvaluationList = DBHelper.Instance.memberEvaluationRecordDao.GetAddList(KinmasPrefs.GetMemberID());
                }
                else
                {
                    Next();
                    break;
                }

                if (recordEvaluationList != null && recordEvaluationList.Count > 0)
                {
                    member_evaluation_record data = recordEvaluationList[0];
                    ApiManager.Instance.GetApiService<IMemberRecordEvaluationApiService>().Add(KinmasPrefs.GetToken().access_token, data)
                        .Subscribe(_ =>
                        {
                            data.action_flag = (int)ActionEnum.Origin;
                            DBHelper.Instance.memberEvaluationRecordDao.Update(data);
                            Debug.Log("SyncNew Success : " + progress);
                            Sync();
                        }, error =>
                        {
                            Debug.Log("SyncNew Error Progress: " + progress + " , Message : " + error.StackTrace);
                            Next();
                        });
                }
                else
                {
                    Debug.Log("SyncNew Success : " + progress);
                    Next();
                }
                break;
            case (int)SyncNewItem.DeviceInfo:
                // Device rows are uploaded for every identity and are selected by member id only.
                List<device_info> deviceInfoList = DBHelper.Instance.deviceInfoDao.GetAddList(KinmasPrefs.GetMemberID());
                if (deviceInfoList != null && deviceInfoList.Count > 0)
                {
                    device_info data = deviceInfoList[0];
                    ApiManager.Instance.GetApiService<IDeviceApiService>().Add(KinmasPrefs.GetToken().access_token, data)
                        .Subscribe(_ =>
                        {
                            data.action_flag = (int)ActionEnum.Origin;
                            DBHelper.Instance.deviceInfoDao.Update(data);
                            Debug.Log("SyncNew Success : " + progress);
                            Sync();
                        }, error =>
                        {
                            Debug.Log("SyncNew Error Progress: " + progress + " , Message : " + error.StackTrace);
                            Next();
                        });
                }
                else
                {
                    Debug.Log("SyncNew Success : " + progress);
                    Next();
                }
                break;
            case (int)SyncNewItem.HumanBehaviorsRecord:
                List<human_behaviors_record> humanBehaviorsRecordList;
                // Human behaviour records use the same identity split. A site manager is already
                // skipped by the new-row skip list before reaching it.
                if (KinmasPrefs.GetAccountInfo().member_identity == (int)MemberIdentity.TeamManager)
                {
                    humanBehaviorsRecordList = DBHelper.Instance.humanBehaviorsRecordDao.GetAddListByTeam(KinmasPrefs.GetAccountInfo().team_id);
                }
                else if (KinmasPrefs.GetAccountInfo().member_identity == (int)MemberIdentity.Normal)
                {
                    humanBehaviorsRecordList = DBHelper.Instance.humanBehaviorsRecordDao.GetAddList(KinmasPrefs.GetMemberID());
                }
                else
                {
                    Next();
                    break;
                }
                if (humanBehaviorsRecordList != null && humanBehaviorsRecordList.Count > 0)
                {
                    human_behaviors_record data = humanBehaviorsRecordList[0];
                    ApiManager.Instance.GetApiService<IHumanApiService>().Add(KinmasPrefs.GetToken().access_token, data)
                        .Subscribe(_ =>
                        {
                            data.action_flag = (int)ActionEnum.Origin;
                            DBHelper.Instance.humanBehaviorsRecordDao.Update(data);
                            Debug.Log("SyncNew Success : " + progress);
                            Sync();
                        }, error =>
                        {
                            Debug.Log("SyncNew Error Progress: " + progress + " , Message : " + error.StackTrace);
                            Next();
                        });
                }
                else
                {
                    Debug.Log("SyncNew Success : " + progress);
                    Next();
                }
                break;
            case (int)SyncNewItem.ReportRecord:
                List<report_record> reportRecordList;
                // Report records are not on the site-manager list, so a site manager gets past
                // CheckSkipList, reaches the else branch below and leaves the step through Next().
                if (KinmasPrefs.GetAccountInfo().member_identity == (int)MemberIdentity.TeamManager)
                {
                    reportRecordList = DBHelper.Instance.reportRecordDao.GetAddListByTeam(KinmasPrefs.GetAccountInfo().team_id);
                }
                else if (KinmasPrefs.GetAccountInfo().member_identity == (int)MemberIdentity.Normal)
                {
                    reportRecordList = DBHelper.Instance.reportRecordDao.GetAddList(KinmasPrefs.GetMemberID());
                }
                else
                {
                    Next();
                    break;
                }
                if (reportRecordList != null && reportRecordList.Count > 0)
                {
                    report_record data = reportRecordList[0];
                    ApiManager.Instance.GetApiService<IReportApiService>().Add(KinmasPrefs.GetToken().access_token, data)
                        .Subscribe(_ =>
                        {
                            data.action_flag = (int)ActionEnum.Origin;
                            DBHelper.Instance.reportRecordDao.Update(data);
                            Debug.Log("SyncNew Success : " + progress);
                            Sync();
                        }, error =>
                        {
                            // The status code is logged when the error is an HttpResponseException.
                            HttpResponseException e = error as HttpResponseException;
                            Debug.Log("SyncNew Error Progress: " + progress + " , Error Code : " + e?.ResponseCode + " , Message : " + error);
                            Next();
                        });
                }
                else
                {
                    Debug.Log("SyncNew Success : " + progress);
                    Next();
                }
                break;
        }
    }

    /// <summary>
    /// 資料同步，下載
    /// </summary>
    private void SyncDownload()
    {
        // Download indices start after all upload steps. Each download step makes one request and
        // then calls Next() on both success and failure. No download step repeats, and a failed
        // one only loses that step's data for this run.
        int p = progress - MAX_PROGRESS_DELETE - MAX_PROGRESS_MODIFY - MAX_PROGRESS_NEW;
        if (CheckSkipList(typeof(SyncDownloadItem), p))
        {
            Next();
            return;
        }

        // Unlike the upload phases, this switch has a default that calls Next(). An index with no
        // case is therefore passed over instead of ending the run.
        switch (p)
        {
            // The signed-in member's own info is fetched with the token alone and merged into the
            // member table.
            case (int)SyncDownloadItem.MemberInfo:
                ApiManager.Instance.GetApiService<IMemberApiService>().Get(KinmasPrefs.GetToken().access_token)
                    .SubscribeOnMainThread()
                    .Subscribe(result =>
                    {
                        DBHelper.Instance.memberInfoDao.InsertOrUpdate(result);
                        Debug.Log("SyncDownload Success : " + p + " " + (SyncDownloadItem)p);
                        Next();
                    }, error =>
                    {
                        Debug.Log("SyncDownload Error : " + p + " " + (SyncDownloadItem)p);
                        Next();
                    });
                break;
            // All member infos of the account's site go into the same member table as the
            // signed-in member's row. Local rows missing from the response are left in place.
            case (int)SyncDownloadItem.MySiteMemberInfo:
                ApiManager.Instance.GetApiService<IMemberApiService>().GetMySiteMemberInfo(KinmasPrefs.GetToken().access_token, KinmasPrefs.GetAccountInfo().site_id)
                    .SubscribeOnMainThread()
                    .Subscribe(result =>
                    {
                        result.ForEach(r =>
                        {
                            DBHelper.Instance.memberInfoDao.InsertOrUpdate(r);
                        });
                        Debug.Log("SyncDownload Success : " + p + " " + (SyncDownloadItem)p);
                        Next();
                    }, error =>
                    {
                        Debug.Log("SyncDownload Error : " + p + " " + (SyncDownloadItem)p);
                        Next();
                    });
                break;
            // Site info is requested for the account's site id and passed to InsertOrUpdate as a
            // single object.
            case (int)SyncDownloadItem.SiteInfo:
                ApiManager.Instance.GetApiService<ISiteApiService>().GetInfo(KinmasPrefs.GetToken().access_token, KinmasPrefs.GetAccountInfo().site_id)
                    .SubscribeOnMainThread()
                    .Subscribe(result =>
                    {
                        DBHelper.Instance.siteInfoDao.InsertOrUpdate(result);
                        Debug.Log("SyncDownload Success : " + p + " " + (SyncDownloadItem)p);
                        Next();
                    }, error =>
                    {
                        Debug.Log("SyncDownload Error : " + p + " " + (SyncDownloadItem)p);
                        Next();
                    });
                break;
            // Site member rows from the server are merged into the local site member table. Local
            // rows absent from the response are kept.
            case (int)SyncDownloadItem.SiteMemberInfo:
                ApiManager.Instance.GetApiService<ISiteApiService>().GetSiteMember(KinmasPrefs.GetToken().access_token, KinmasPrefs.GetAccountInfo().site_id)
                    .SubscribeOnMainThread()
                    .Subscribe(result =>
                    {
                        result.ForEach(r =>
                        {
                            DBHelper.Instance.siteMemberInfoDao.InsertOrUpdate(r);
                        });
                        Debug.Log("SyncDownload Success : " + p + " " + (SyncDownloadItem)p);
                        Next();
                    }, error =>
                    {
                        Debug.Log("SyncDownload Error : " + p + " " + (SyncDownloadItem)p);
                        Next();
                    });
                break;
            case (int)SyncDownloadItem.MyTeamMemberInfo:
                ApiManager.Instance.GetApiService<IMemberApiService>().GetMyTeamMemberInfo(KinmasPrefs.GetToken().access_token, KinmasPrefs.GetAccountInfo().team_id)
                    .SubscribeOnMainThread()
                    .Subscribe(result =>
                    {
                        // 刪除成員資料
                        DBHelper.Instance.memberInfoDao.GetAll().ForEach(mi =>
                        {
                            // Local member rows that the response does not contain are deleted
                            // before the merge. Contains uses the member model's equality, so what
                            // counts as the same member depends on how that type compares
                            // instances.
                            if (!result.Contains(mi))
                            {
                                DBHelper.Instance.memberInfoDao.Delete(mi);
                            }
                        });
                        // After the prune, fewer local rows than server rows means the response
                        // brings members not stored locally, and the time cut-off is then cleared.
                        // Example: 3 local rows remain and the response has 5, so 3 < 5 and
                        // lastUpdateTime becomes empty. This only affects the record download
                        // steps that run after this one.
                        if (DBHelper.Instance.memberInfoDao.GetAll().Count < result.Count)
                        {
                            lastUpdateTime = "";
                        }

                        // api 成員資料 提供 同步
                        result.ForEach(r =>
                        {
                            DBHelper.Instance.memberInfoDao.InsertOrUpdate(r);
                        });
                        Debug.Log("SyncDownload Success : " + p + " " + (SyncDownloadItem)p);
                        Next();
                    }, error =>
                    {
                        Debug.Log("SyncDownload Error : " + p + " " + (SyncDownloadItem)p);
                        Next();
                    });
                break;
            case (int)SyncDownloadItem.TeamInfo:
                ApiManager.Instance.GetApiService<ITeamApiService>().GetInfo(KinmasPrefs.GetToken().access_token, KinmasPrefs.GetAccountInfo().team_id)
                    .SubscribeOnMainThread()
                    .Subscribe(result =>
                    {
                        // The team's create time is overwritten with the current UTC time before
                        // storing, so the stored value is the download time rather than what the
                        // server sent.
                        result.create_datetime = KinmasUtil.GetNowDatetimeUTC();
                        DBHelper.Instance.teamInfoDao.InsertOrUpdate(result);
                        Debug.Log("SyncDownload Success : " + p + " " + (SyncDownloadItem)p);
                        Next();
                    }, error =>
                    {
                        Debug.Log("SyncDownload Error : " + p + " " + (SyncDownloadItem)p);
                        Next();
                    });
                break;
            case (int)SyncDownloadItem.TeamMemberInfo:
                ApiManager.Instance.GetApiService<ITeamApiService>().GetTeamMember(KinmasPrefs.GetToken().access_token, KinmasPrefs.GetAccountInfo().team_id)
                    .SubscribeOnMainThread()
                    .Subscribe(result =>
                    {
                        // 刪除選手資料
                        DBHelper.Instance.teamMemberInfoDao.GetAll(KinmasPrefs.GetAccountInfo().team_id).ForEach(tmi =>
                        {
                            // Team member rows are pruned only within the account's team before
                            // the response is merged. Rows stored locally for other team ids are
                            // not touched.
                            if (!result.Contains(tmi))
                            {
                                DBHelper.Instance.teamMemberInfoDao.Delete(tmi);
                            }
                        });

                        // api 成員資料 提供 同步
                        result.ForEach(r =>
                        {
                            DBHelper.Instance.teamMemberInfoDao.InsertOrUpdate(r);
                        });
                        Debug.Log("SyncDownload Success : " + p + " " + (SyncDownloadItem)p);
                        Next();
                    }, error =>
                    {
                        Debug.Log("SyncDownload Error : " + p + " " + (SyncDownloadItem)p);
                        Next();
                    });
                break;
            // Initial poses need only the token. Rows are merged, and none are removed.
            case (int)SyncDownloadItem.InitialPose:
                ApiManager.Instance.GetApiService<IReferenceApiService>().GetInitPose(KinmasPrefs.GetToken().access_token)
                    .SubscribeOnMainThread()
                    .Subscribe(result =>
                    {
                        result.ForEach(r =>
                        {
                            DBHelper.Instance.initialPoseDao.InsertOrUpdate(r);
                        });
                        Debug.Log("SyncDownload Success : " + p + " " + (SyncDownloadItem)p);
                        Next();
                    }, error =>
                    {
                        Debug.Log("SyncDownload Error : " + p + " " + (SyncDownloadItem)p);
                        Next();
                    });
                break;
            case (int)SyncDownloadItem.AngleConfiguration:
                ApiManager.Instance.GetApiService<IReferenceApiService>().GetAngleConfiguration(KinmasPrefs.GetToken().access_token, KinmasPrefs.GetAccountInfo().site_id, KinmasPrefs.GetAccountInfo().team_id)
                    .SubscribeOnMainThread()
                    .Subscribe(result =>
                    {
                        // The team's angle mappings are cleared before the loop, so on success
                        // they list exactly the configurations in this response. Every
                        // configuration is stamped with the account's site id before it is stored.
                        DBHelper.Instance.teamAngleConfigurationMappingDao.DeleteAll(KinmasPrefs.GetAccountInfo().team_id);
                        result.ForEach(r =>
                        {
                            r.site_id = KinmasPrefs.GetAccountInfo().site_id;
                            DBHelper.Instance.angleConfigurationDao.InsertOrUpdate(r);
                            // With an empty team id no mapping is written. An account without a
                            // team keeps the configurations but has no team mappings for them.
                            if (KinmasPrefs.GetAccountInfo().team_id != "")
                            {
                                DBHelper.Instance.teamAngleConfigurationMappingDao.InsertOrUpdate(new team_angle_configuration_mapping()
                                {
                                    site_id = KinmasPrefs.GetAccountInfo().site_id,
                                    team_id = KinmasPrefs.GetAccountInfo().team_id,
                                    angle_configuration_id = r.angle_configuration_id
                                });
                            }
                        });
                        Debug.Log("SyncDownload Success : " + p + " " + (SyncDownloadItem)p);
                        Next();
                        // Init runs only after Next() has returned, and by then the chain has
                        // already moved on: either the next request is in flight, or, if no later
                        // step needed the network, onSyncComplete has already run. It is called on
                        // the error path too.
                        AngleConfigurationUtil.Init();
                    }, error =>
                    {
                        Debug.Log("SyncDownload Error : " + p + " " + (SyncDownloadItem)p);
                        Next();
                        AngleConfigurationUtil.Init();
                    });
                break;
            case (int)SyncDownloadItem.SiteExerciseInfo:
                ApiManager.Instance.GetApiService<ISiteExerciseApiService>().Get(KinmasPrefs.GetToken().access_token, KinmasPrefs.GetAccountInfo().site_id, KinmasPrefs.GetAccountInfo().team_id)
                    .SubscribeOnMainThread()
                    .Subscribe(result =>
                    {
                        // Same clear-and-rebuild pattern for team exercise mappings, plus a prune.
                        // Local site exercises of the site that the response lacks are deleted
                        // before the merge, again using the model's equality through Contains.
                        DBHelper.Instance.teamExerciseMappingDao.DeleteAll(KinmasPrefs.GetAccountInfo().team_id);
                        // 刪除 api 訓練影片不存在的資料
                        DBHelper.Instance.siteExerciseInfoDao.GetAll(KinmasPrefs.GetAccountInfo().site_id).ForEach(si =>
                        {
                            if (!result.Contains(si))
                            {
                                DBHelper.Instance.siteExerciseInfoDao.Delete(si);
                            }
                        });
                        // api 訓練影片 提供 同步
                        result.ForEach(r =>
                        {
                            DBHelper.Instance.siteExerciseInfoDao.InsertOrUpdate(r);
                            if (KinmasPrefs.GetAccountInfo().team_id != "")
                            {
                                DBHelper.Instance.teamExerciseMappingDao.InsertOrUpdate(new team_exercise_mapping()
                                {
                                    site_id = KinmasPrefs.GetAccountInfo().site_id,
                                    team_id = KinmasPrefs.GetAccountInfo().team_id,
                                    site_exercise_id = r.site_exercise_id
                                });
                            }
                        });
                        Debug.Log("SyncDownload Success : " + p + " " + (SyncDownloadItem)p);
                        Next();
                    }, error =>
                    {
                        Debug.Log("SyncDownload Error : " + p + " " + (SyncDownloadItem)p);
                        Next();
                    });
                break;
            // Details, evaluation levels, standards and comments are each requested with the
            // account's site id and team id, and are merged with InsertOrUpdate only, with no
            // prune and no team mapping.
            case (int)SyncDownloadItem.SiteExerciseInfoDetail:
                // 訓練影片小節
                ApiManager.Instance.GetApiService<ISiteExerciseDetailApiService>().Get(KinmasPrefs.GetToken().access_token, KinmasPrefs.GetAccountInfo().site_id, KinmasPrefs.GetAccountInfo().team_id)
                    .SubscribeOnMainThread()
                    .Subscribe(result =>
                    {
                        result.ForEach(r =>
                        {
                            DBHelper.Instance.siteExerciseInfoDetailDao.InsertOrUpdate(r);
                        });
                        Debug.Log("SyncDownload Success : " + p + " " + (SyncDownloadItem)p);
                        Next();
                    }, error =>
                    {
                        Debug.Log("SyncDownload Error : " + p + " " + (SyncDownloadItem)p);
                        Next();
                    });
                break;
            case (int)SyncDownloadItem.SiteExerciseInfoEvaluationStandardLevel:
                // 訓練影片檢測標準等級
                ApiManager.Instance.GetApiService<ISiteExerciseEvaluationStandardApiService>().GetEvaluationStandardLevel(KinmasPrefs.GetToken().access_token, KinmasPrefs.GetAccountInfo().site_id, KinmasPrefs.GetAccountInfo().team_id)
                    .SubscribeOnMainThread()
                    .Subscribe(result =>
                    {
                        result.ForEach(r =>
                        {
                            DBHelper.Instance.siteExerciseInfoEvaluationStandardLevelDao.InsertOrUpdate(r);
                        });
                        Debug.Log("SyncDownload Success : " + p + " " + (SyncDownloadItem)p);
                        Next();
                    }, error =>
                    {
                        Debug.Log("SyncDownload Error : " + p + " " + (SyncDownloadItem)p);
                        Next();
                    });
                break;
            case (int)SyncDownloadItem.SiteExerciseInfoEvaluationStandard:
                // 訓練影片檢測標準
                ApiManager.Instance.GetApiService<ISiteExerciseEvaluationStandardApiService>().GetEvaluationStandard(KinmasPrefs.GetToken().access_token, KinmasPrefs.GetAccountInfo().site_id, KinmasPrefs.GetAccountInfo().team_id)
                    .SubscribeOnMainThread()
                    .Subscribe(result =>
                    {
                        result.ForEach(r =>
                        {
                            DBHelper.Instance.siteExerciseInfoEvaluationStandardDao.InsertOrUpdate(r);
                        });
                        Debug.Log("SyncDownload Success : " + p + " " + (SyncDownloadItem)p);
                        Next();
                    }, error =>
                    {
                        Debug.Log("SyncDownload Error : " + p + " " + (SyncDownloadItem)p);
                        Next();
                    });
                break;
            case (int)SyncDownloadItem.SiteExerciseInfoEvaluationComments:
                // 訓練影片評語
                ApiManager.Instance.GetApiService<ISiteExerciseInfoEvaluationCommentsApiService>().Get(KinmasPrefs.GetToken().access_token, KinmasPrefs.GetAccountInfo().site_id, KinmasPrefs.GetAccountInfo().team_id)
                    .SubscribeOnMainThread()
                    .Subscribe(result =>
                    {
                        result.ForEach(r =>
                        {
                            DBHelper.Instance.siteExerciseInfoEvaluationCommentsDao.InsertOrUpdate(r);
                        });
                        Debug.Log("SyncDownload Success : " + p + " " + (SyncDownloadItem)p);
                        Next();
                    }, error =>
                    {
                        Debug.Log("SyncDownload Error : " + p + " " + (SyncDownloadItem)p);
                        Next();
                    });
                break;
            case (int)SyncDownloadItem.SiteClassInfo:
                ApiManager.Instance.GetApiService<ISiteClassApiService>().GetClass(KinmasPrefs.GetToken().access_token, KinmasPrefs.GetAccountInfo().site_id, KinmasPrefs.GetAccountInfo().team_id)
                    .SubscribeOnMainThread()
                    .Subscribe(result =>
                    {
                        // Class mappings for the team are rebuilt the same way as exercise
                        // mappings. Class infos themselves are merged, not pruned.
                        DBHelper.Instance.teamClassMappingDao.DeleteAll(KinmasPrefs.GetAccountInfo().team_id);
                        result.ForEach(r =>
                        {
                            DBHelper.Instance.siteClassInfoDao.InsertOrUpdate(r);
                            if (KinmasPrefs.GetAccountInfo().team_id != "")
                            {
                                DBHelper.Instance.teamClassMappingDao.InsertOrUpdate(new team_class_mapping()
                                {
                                    site_id = KinmasPrefs.GetAccountInfo().site_id,
                                    team_id = KinmasPrefs.GetAccountInfo().team_id,
                                    site_class_id = r.site_class_id
                                });
                            }
                        });
                        Debug.Log("SyncDownload Success : " + p + " " + (SyncDownloadItem)p);
                        Next();
                    }, error =>
                    {
                        Debug.Log("SyncDownload Error : " + p + " " + (SyncDownloadItem)p);
                        Next();
                    });
                break;
            case (int)SyncDownloadItem.SiteClassInfoExercise:
                ApiManager.Instance.GetApiService<ISiteClassApiService>().GetClassExercise(KinmasPrefs.GetToken().access_token, KinmasPrefs.GetAccountInfo().site_id, KinmasPrefs.GetAccountInfo().team_id)
                    .SubscribeOnMainThread()
                    .Subscribe(result =>
                    {
                        // 刪除抓不到的課表
                        DBHelper.Instance.siteClassInfoExerciseDao.GetBySiteId(KinmasPrefs.GetAccountInfo().site_id).ForEach(scie =>
                        {
                            // Class exercise rows of the site that the response does not contain
                            // are deleted, then the response is merged. No team mapping is kept
                            // for these.
                            if (!result.Contains(scie))
                            {
                                DBHelper.Instance.siteClassInfoExerciseDao.Delete(scie);
                            }
                        });

                        // 更新課表內容
                        result.ForEach(r =>
                        {
                            DBHelper.Instance.siteClassInfoExerciseDao.InsertOrUpdate(r);
                        });
                        Debug.Log("SyncDownload Success : " + p + " " + (SyncDownloadItem)p);
                        Next();
                    }, error =>
                    {
                        Debug.Log("SyncDownload Error : " + p + " " + (SyncDownloadItem)p);
                        Next();
                    });
                break;
            // Record files: a normal member downloads their own through the member service, and a
            // team manager downloads the whole team's through the team service. Other identities
            // fall to the default and just advance; site managers already skip this step through
            // their list.
            case (int)SyncDownloadItem.RecordFile:
                // 檔案
                switch ((MemberIdentity)KinmasPrefs.GetAccountInfo().member_identity)
                {
                    case MemberIdentity.Normal:
                        // An empty cut-off selects the full list. A non-empty one asks only for
                        // records between that time and the current UTC time. The same choice
                        // repeats in the record detail, evaluation, human behaviour and report
                        // steps.
                        if (lastUpdateTime == "")
                        {
                            ApiManager.Instance.GetApiService<IMemberRecordFileApiService>().Get(KinmasPrefs.GetToken().access_token)
                                .SubscribeOnMainThread()
                                .Subscribe(result =>
                                {
                                    // Logs the response object before its rows are merged.
                                    Debug.Log(string.Format("====={0}=====", result));
                                    result.ForEach(r =>
                                    {
                                        DBHelper.Instance.memberRecordFileDao.InsertOrUpdate(r);
                                    });
                                    Debug.Log("SyncDownload Success : " + p + " " + (SyncDownloadItem)p);
                                    Next();
                                }, error =>
                                {
                                    Debug.Log("SyncDownload Error : " + p + " " + (SyncDownloadItem)p);
                                    Next();
                                });
                        }
                        else
                        {
                            ApiManager.Instance.GetApiService<IMemberRecordFileApiService>().GetByTime(KinmasPrefs.GetToken().access_token, lastUpdateTime, KinmasUtil.GetNowDatetimeUTC())
                                .SubscribeOnMainThread()
                                .Subscribe(result =>
                                {
                                    result.ForEach(r =>
                                    {
                                        DBHelper.Instance.memberRecordFileDao.InsertOrUpdate(r);
                                    });
                                    Debug.Log("SyncDownload Success : " + p + " " + (SyncDownloadItem)p);
                                    Next();
                                }, error =>
                                {
                                    Debug.Log("SyncDownload Error : " + p + " " + (SyncDownloadItem)p);
                                    Next();
                                });
                        }
                        break;
                    // The team-manager branches pass the account's team id to both the full-list
                    // and the time-range team endpoints.
                    case MemberIdentity.TeamManager:
                        if (lastUpdateTime == "")
                        {
                            ApiManager.Instance.GetApiService<ITeamApiService>().GetTeamRecord(KinmasPrefs.GetToken().access_token, KinmasPrefs.GetAccountInfo().team_id)
                                .SubscribeOnMainThread()
                                .Subscribe(result =>
                                {
                                    result.ForEach(r =>
                                    {
                                        DBHelper.Instance.memberRecordFileDao.InsertOrUpdate(r);
                                    });
                                    Debug.Log("SyncDownload Success : " + p + " " + (SyncDownloadItem)p);
                                    Next();
                                }, error =>
                                {
                                    Debug.Log("SyncDownload Error : " + p + " " + (SyncDownloadItem)p);
                                    Next();
                                });
                        }
                        else
                        {
                            ApiManager.Instance.GetApiService<ITeamApiService>().GetTeamRecordByTime(KinmasPrefs.GetToken().access_token, KinmasPrefs.GetAccountInfo().team_id, lastUpdateTime, KinmasUtil.GetNowDatetimeUTC())
                                .SubscribeOnMainThread()
                                .Subscribe(result =>
                                {
                                    result.ForEach(r =>
                                    {
                                        DBHelper.Instance.memberRecordFileDao.InsertOrUpdate(r);
                                    });
                                    Debug.Log("SyncDownload Success : " + p + " " + (SyncDownloadItem)p);
                                    Next();
                                }, error =>
                                {
                                    Debug.Log("SyncDownload Error : " + p + " " + (SyncDownloadItem)p);
                                    Next();
                                });
                        }
                        break;
                    // Reached by any identity other than Normal and TeamManager that was not
                    // skipped earlier; no request is made.
                    default:
                        Next();
                        break;
                }
                break;
            // Record file details use the same identity and cut-off split as record files and are
            // stored in the detail table.
            case (int)SyncDownloadItem.RecordFileDetail:
                // 檔案小節
                switch ((MemberIdentity)KinmasPrefs.GetAccountInfo().member_identity)
                {
                    case MemberIdentity.Normal:
                        if (lastUpdateTime == "")
                        {
                            ApiManager.Instance.GetApiService<IMemberRecordFileDetailApiService>().Get(KinmasPrefs.GetToken().access_token)
                                .SubscribeOnMainThread()
                                .Subscribe(result =>
                                {
                                    result.ForEach(r =>
                                    {
                                        DBHelper.Instance.memberRecordFileDetailDao.InsertOrUpdate(r);
                                    });
                                    Debug.Log("SyncDownload Success : " + p + " " + (SyncDownloadItem)p);
                                    Next();
                                }, error =>
                                {
                                    Debug.Log("SyncDownload Error : " + p + " " + (SyncDownloadItem)p);
                                    Next();
                                });
                        }
                        else
                        {
                            ApiManager.Instance.GetApiService<IMemberRecordFileDetailApiService>().GetByTime(KinmasPrefs.GetToken().access_token, lastUpdateTime, KinmasUtil.GetNowDatetimeUTC())
                                .SubscribeOnMainThread()
                                .Subscribe(result =>
                                {
                                    result.ForEach(r =>
                                    {
                                        DBHelper.Instance.memberRecordFileDetailDao.InsertOrUpdate(r);
                                    });
                                    Debug.Log("SyncDownload Success : " + p + " " + (SyncDownloadItem)p);
                                    Next();
                                }, error =>
                                {
                                    Debug.Log("SyncDownload Error : " + p + " " + (SyncDownloadItem)p);
                                    Next();
                                });
                        }
                        break;
                    case MemberIdentity.TeamManager:
                        if (lastUpdateTime == "")
                        {
                            ApiManager.Instance.GetApiService<ITeamApiService>().GetTeamRecordDetail(KinmasPrefs.GetToken().access_token, KinmasPrefs.GetAccountInfo().team_id)
                                .SubscribeOnMainThread()
                                .Subscribe(result =>
                                {
                                    result.ForEach(r =>
                                    {
                                        DBHelper.Instance.memberRecordFileDetailDao.InsertOrUpdate(r);
                                    });
                                    Debug.Log("SyncDownload Success : " + p + " " + (SyncDownloadItem)p);
                                    Next();
                                }, error =>
                                {
                                    Debug.Log("SyncDownload Error : " + p + " " + (SyncDownloadItem)p);
                                    Next();
                                });
                        }
                        else
                        {
                            ApiManager.Instance.GetApiService<ITeamApiService>().GetTeamRecordDetailByTime(KinmasPrefs.GetToken().access_token, KinmasPrefs.GetAccountInfo().team_id, lastUpdateTime, KinmasUtil.GetNowDatetimeUTC())
                                .SubscribeOnMainThread()
                                .Subscribe(result =>
                                {
                                    result.ForEach(r =>
                                    {
                                        DBHelper.Instance.memberRecordFileDetailDao.InsertOrUpdate(r);
                                    });
                                    Debug.Log("SyncDownload Success : " + p + " " + (SyncDownloadItem)p);
                                    Next();
                                }, error =>
                                {
                                    Debug.Log("SyncDownload Error : " + p + " " + (SyncDownloadItem)p);
                                    Next();
                                });
                        }
                        break;
                    default:
                        Next();
                        break;
                }
                break;
            case (int)SyncDownloadItem.RecordEvaluation:
                // 檔案檢測紀錄
                switch ((MemberIdentity)KinmasPrefs.GetAccountInfo().member_identity)
                {
                    // Evaluation records follow the same split. Team managers use the team
                    // service's evaluation endpoints, and normal members use the evaluation
                    // service.
                    case MemberIdentity.Normal:
                        if (lastUpdateTime == "")
                        {
                            ApiManager.Instance.GetApiService<IMemberRecordEvaluationApiService>().Get(KinmasPrefs.GetToken().access_token)
                                .SubscribeOnMainThread()
                                .Subscribe(result =>
                                {
                                    result.ForEach(r =>
                                    {
                                        DBHelper.Instance.memberEvaluationRecordDao.InsertOrUpdate(r);
                                    });
                                    Debug.Log("SyncDownload Success : " + p + " " + (SyncDownloadItem)p);
                                    Next();
                                }, error =>
                                {
                                    Debug.Log("SyncDownload Error : " + p + " " + (SyncDownloadItem)p);
                                    Next();
                                });
                        }
                        else
                        {
                            ApiManager.Instance.GetApiService<IMemberRecordEvaluationApiService>().GetByTime(KinmasPrefs.GetToken().access_token, lastUpdateTime, KinmasUtil.GetNowDatetimeUTC())
                                .SubscribeOnMainThread()
                                .Subscribe(result =>
                                {
                                    result.ForEach(r =>
                                    {
                                        DBHelper.Instance.memberEvaluationRecordDao.InsertOrUpdate(r);
                                    });
                                    Debug.Log("SyncDownload Success : " + p + " " + (SyncDownloadItem)p);
                                    Next();
                                }, error =>
                                {
                                    Debug.Log("SyncDownload Error : " + p + " " + (SyncDownloadItem)p);
                                    Next();
                                });
                        }
                        break;
                    case MemberIdentity.TeamManager:
                        if (lastUpdateTime == "")
                        {
                            ApiManager.Instance.GetApiService<ITeamApiService>().GetTeamEvaluationRecord(KinmasPrefs.GetToken().access_token, KinmasPrefs.GetAccountInfo().team_id)
                                .SubscribeOnMainThread()
                                .Subscribe(result =>
                                {
                                    result.ForEach(r =>
                                    {
                                        DBHelper.Instance.memberEvaluationRecordDao.InsertOrUpdate(r);
                                    });
                                    Debug.Log("SyncDownload Success : " + p + " " + (SyncDownloadItem)p);
                                    Next();
                                }, error =>
                                {
                                    Debug.Log("SyncDownload Error : " + p + " " + (SyncDownloadItem)p);
                                    Next();
                                });
                        }
                        else
                        {
                            ApiManager.Instance.GetApiService<ITeamApiService>().GetTeamEvaluationRecordByTime(KinmasPrefs.GetToken().access_token, KinmasPrefs.GetAccountInfo().team_id, lastUpdateTime, KinmasUtil.GetNowDatetimeUTC())
                                .SubscribeOnMainThread()
                                .Subscribe(result =>
                                {
                                    result.ForEach(r =>
                                    {
                                        DBHelper.Instance.memberEvaluationRecordDao.InsertOrUpdate(r);
                                    });
                                    Debug.Log("SyncDownload Success : " + p + " " + (SyncDownloadItem)p);
                                    Next();
                                }, error =>
                                {
                                    Debug.Log("SyncDownload Error : " + p + " " + (SyncDownloadItem)p);
                                    Next();
                                });
                        }
                        break;
                    default:
                        Next();
                        break;
                }
                break;
            case (int)SyncDownloadItem.DeviceVersion:
                // 設備型號版本
                ApiManager.Instance.GetApiService<IDeviceApiService>().GetVersion(KinmasPrefs.GetToken().access_token)
                    .SubscribeOnMainThread()
                    .Subscribe(result =>
                    {
                        // The device version table is emptied and refilled from the response
                        // inside one try block. An exception from either call is only logged, and
                        // the step is still logged as a success and advances. If an insert throws
                        // partway, only the rows inserted before it remain in the table.
                        try
                        {
                            DBHelper.Instance.deviceVersionDao.DeleteAll();
                            result.ForEach(r =>
                        {
                            DBHelper.Instance.deviceVersionDao.Insert(r);
                        });
                        }
                        catch
                        {
                            // The exception itself is discarded; only this fixed message is
                            // logged.
                            Debug.Log("Device version is latest.");
                        }
                        Debug.Log("SyncDownload Success : " + p + " " + (SyncDownloadItem)p);
                        Next();
                    }, error =>
                    {
                        Debug.Log("SyncDownload Error : " + p + " " + (SyncDownloadItem)p);
                        Next();
                    });
                break;
            case (int)SyncDownloadItem.DeviceInfo:
                // 設備資訊
                ApiManager.Instance.GetApiService<IDeviceApiService>().GetInfo(KinmasPrefs.GetToken().access_token)
                    .SubscribeOnMainThread()
                    .Subscribe(result =>
                    {
                        // Device infos are merged for every identity. Local rows missing from the
                        // response stay.
                        result.ForEach(r =>
                        {
                            DBHelper.Instance.deviceInfoDao.InsertOrUpdate(r);
                        });
                        Debug.Log("SyncDownload Success : " + p + " " + (SyncDownloadItem)p);
                        Next();
                    }, error =>
                    {
                        Debug.Log("SyncDownload Error : " + p + " " + (SyncDownloadItem)p);
                        Next();
                    });
                break;
            // Behaviour types and levels are reference lists fetched with the token only and
            // merged into their tables. Both steps are on the site-manager download skip list.
            case (int)SyncDownloadItem.HumanBehaviorsType:
                ApiManager.Instance.GetApiService<IHumanApiService>().GetHumanBehaviorsType(KinmasPrefs.GetToken().access_token)
                    .SubscribeOnMainThread()
                    .Subscribe(result =>
                    {
                        result.ForEach(r =>
                        {
                            DBHelper.Instance.humanBehaviorsTypeDao.InsertOrUpdate(r);
                        });
                        Debug.Log("SyncDownload Success : " + p + " " + (SyncDownloadItem)p);
                        Next();
                    }, error =>
                    {
                        Debug.Log("SyncDownload Error : " + p + " " + (SyncDownloadItem)p);
                        Next();
                    });
                break;
            case (int)SyncDownloadItem.HumanBehaviorsLevel:
                ApiManager.Instance.GetApiService<IHumanApiService>().GetHumanBehaviorsLevel(KinmasPrefs.GetToken().access_token)
                    .SubscribeOnMainThread()
                    .Subscribe(result =>
                    {
                        result.ForEach(r =>
                        {
                            DBHelper.Instance.humanBehaviorsLevelDao.InsertOrUpdate(r);
                        });
                        Debug.Log("SyncDownload Success : " + p + " " + (SyncDownloadItem)p);
                        Next();
                    }, error =>
                    {
                        Debug.Log("SyncDownload Error : " + p + " " + (SyncDownloadItem)p);
                        Next();
                    });
                break;
            case (int)SyncDownloadItem.HumanBehaviorsRecord:
                switch ((MemberIdentity)KinmasPrefs.GetAccountInfo().member_identity)
                {
                    // Human behaviour records use the identity and cut-off split again: the human
                    // service for a normal member, and the team service keyed by team id for a
                    // team manager.
                    case MemberIdentity.Normal:
                        if (lastUpdateTime == "")
                        {
                            ApiManager.Instance.GetApiService<IHumanApiService>().GetHumanBehaviorsRecord(KinmasPrefs.GetToken().access_token)
                                .SubscribeOnMainThread()
                                .Subscribe(result =>
                                {
                                    result.ForEach(r =>
                                    {
                                        DBHelper.Instance.humanBehaviorsRecordDao.InsertOrUpdate(r);
                                    });
                                    Debug.Log("SyncDownload Success : " + p + " " + (SyncDownloadItem)p);
                                    Next();
                                }, error =>
                                {
                                    Debug.Log("SyncDownload Error : " + p + " " + (SyncDownloadItem)p);
                                    Next();
                                });
                        }
                        else
                        {
                            ApiManager.Instance.GetApiService<IHumanApiService>().GetHumanBehaviorsRecordByTime(KinmasPrefs.GetToken().access_token, lastUpdateTime, KinmasUtil.GetNowDatetimeUTC())
                                .SubscribeOnMainThread()
                                .Subscribe(result =>
                                {
                                    result.ForEach(r =>
                                    {
                                        DBHelper.Instance.humanBehaviorsRecordDao.InsertOrUpdate(r);
                                    });
                                    Debug.Log("SyncDownload Success : " + p + " " + (SyncDownloadItem)p);
                                    Next();
                                }, error =>
                                {
                                    Debug.Log("SyncDownload Error : " + p + " " + (SyncDownloadItem)p);
                                    Next();
                                });
                        }
                        break;
                    case MemberIdentity.TeamManager:
                        if (lastUpdateTime == "")
                        {
                            ApiManager.Instance.GetApiService<ITeamApiService>().GetHumanBehaviorsRecord(KinmasPrefs.GetToken().access_token, KinmasPrefs.GetAccountInfo().team_id)
                                .SubscribeOnMainThread()
                                .Subscribe(result =>
                                {
                                    result.ForEach(r =>
                                    {
                                        DBHelper.Instance.humanBehaviorsRecordDao.InsertOrUpdate(r);
                                    });
                                    Debug.Log("SyncDownload Success : " + p + " " + (SyncDownloadItem)p);
                                    Next();
                                }, error =>
                                {
                                    Debug.Log("SyncDownload Error : " + p + " " + (SyncDownloadItem)p);
                                    Next();
                                });
                        }
                        else
                        {
                            ApiManager.Instance.GetApiService<ITeamApiService>().GetHumanBehaviorsRecordByTime(KinmasPrefs.GetToken().access_token, KinmasPrefs.GetAccountInfo().team_id, lastUpdateTime, KinmasUtil.GetNowDatetimeUTC())
                                .SubscribeOnMainThread()
                                .Subscribe(result =>
                                {
                                    result.ForEach(r =>
                                    {
                                        DBHelper.Instance.humanBehaviorsRecordDao.InsertOrUpdate(r);
                                    });
                                    Debug.Log("SyncDownload Success : " + p + " " + (SyncDownloadItem)p);
                                    Next();
                                }, error =>
                                {
                                    Debug.Log("SyncDownload Error : " + p + " " + (SyncDownloadItem)p);
                                    Next();
                                });
                        }
                        break;
                    default:
                        Next();
                        break;
                }
                break;
            case (int)SyncDownloadItem.ReportRecord:
                // 佈點檢測紀錄
                switch ((MemberIdentity)KinmasPrefs.GetAccountInfo().member_identity)
                {
                    // Report records finish the pattern: the report service for a normal member,
                    // the team service for a team manager, and any other identity advances without
                    // a request.
                    case MemberIdentity.Normal:
                        if (lastUpdateTime == "")
                        {
                            ApiManager.Instance.GetApiService<IReportApiService>().Get(KinmasPrefs.GetToken().access_token)
                                .SubscribeOnMainThread()
                                .Subscribe(result =>
                                {
                                    result.ForEach(r =>
                                    {
                                        DBHelper.Instance.reportRecordDao.InsertOrUpdate(r);
                                    });
                                    Debug.Log("SyncDownload Success : " + p + " " + (SyncDownloadItem)p);
                                    Next();
                                }, error =>
                                {
                                    Debug.Log("SyncDownload Error : " + p + " " + (SyncDownloadItem)p);
                                    Next();
                                });
                        }
                        else
                        {
                            ApiManager.Instance.GetApiService<IReportApiService>().GetByTime(KinmasPrefs.GetToken().access_token, lastUpdateTime, KinmasUtil.GetNowDatetimeUTC())
                                .SubscribeOnMainThread()
                                .Subscribe(result =>
                                {
                                    result.ForEach(r =>
                                    {
                                        DBHelper.Instance.reportRecordDao.InsertOrUpdate(r);
                                    });
                                    Debug.Log("SyncDownload Success : " + p + " " + (SyncDownloadItem)p);
                                    Next();
                                }, error =>
                                {
                                    Debug.Log("SyncDownload Error : " + p + " " + (SyncDownloadItem)p);
                                    Next();
                                });
                        }
                        break;
                    case MemberIdentity.TeamManager:
                        if (lastUpdateTime == "")
                        {
                            ApiManager.Instance.GetApiService<ITeamApiService>().GetReportRecord(KinmasPrefs.GetToken().access_token, KinmasPrefs.GetAccountInfo().team_id)
                                .SubscribeOnMainThread()
                                .Subscribe(result =>
                                {
                                    result.ForEach(r =>
                                    {
                                        DBHelper.Instance.reportRecordDao.InsertOrUpdate(r);
                                    });
                                    Debug.Log("SyncDownload Success : " + p + " " + (SyncDownloadItem)p);
                                    Next();
                                }, error =>
                                {
                                    Debug.Log("SyncDownload Error : " + p + " " + (SyncDownloadItem)p);
                                    Next();
                                });
                        }
                        else
                        {
                            ApiManager.Instance.GetApiService<ITeamApiService>().GetReportRecordByTime(KinmasPrefs.GetToken().access_token, KinmasPrefs.GetAccountInfo().team_id, lastUpdateTime, KinmasUtil.GetNowDatetimeUTC())
                                .SubscribeOnMainThread()
                                .Subscribe(result =>
                                {
                                    result.ForEach(r =>
                                    {
                                        DBHelper.Instance.reportRecordDao.InsertOrUpdate(r);
                                    });
                                    Debug.Log("SyncDownload Success : " + p + " " + (SyncDownloadItem)p);
                                    Next();
                                }, error =>
                                {
                                    Debug.Log("SyncDownload Error : " + p + " " + (SyncDownloadItem)p);
                                    Next();
                                });
                        }
                        break;
                    default:
                        Next();
                        break;
                }
                break;
            // A download index with no case advances without a request.
            default:
                Next();
                break;
        }
    }

    /// <summary>
    /// The only place where progress moves forward. It increments first, reports the fraction, then
    /// re-enters Sync(). Example: with MAX_PROGRESS 36 and progress 8, progress becomes 9 and 9/36
    /// = 0.25 is published. The float cast keeps the division from truncating to zero.
    /// </summary>
    private void Next()
    {
        onProgressPublish((float)++progress / MAX_PROGRESS);
        // Steps that finish without a request, such as skips and empty lists, call Next() and then
        // Sync() on the same call stack. A long run of such steps therefore nests calls, at most
        // one level per step.
        Sync();
    }
}
