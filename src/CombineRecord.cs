/*
 * Lets an exercise record and a member record be handled as one type: each constructor stores one
 * kind, and the name and initial pose properties read from the exercise record when one is set,
 * else from the member record.
 */
using KinmasMaster.Models;
using UnityEngine;

public class CombineRecord
{
    public site_exercise_info ExerciseRecord { get; private set; }
    public member_record_file MemberRecord { get; private set; }

    public string RecordName { get {
            // If the exercise constructor got null, both records are null and this getter throws
            // NullReferenceException; the same holds for InitialPoseId.
            if (ExerciseRecord != null)
            {
                return ExerciseRecord.exercise_name;
            }
            else{
                return MemberRecord.record_name;
            }
        } }
    public int InitialPoseId { get {
            if (ExerciseRecord != null)
            {
                return ExerciseRecord.initial_pose_id;
            }
            else{
                return MemberRecord.initial_pose_id;
            }
        } }

    public CombineRecord(site_exercise_info record)
    {
        this.ExerciseRecord = record;
    }

    public CombineRecord(member_record_file record)
    {
        this.MemberRecord = record;
    }
}
