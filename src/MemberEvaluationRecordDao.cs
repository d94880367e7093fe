using System.Collections.Generic;
using Mono.Data.Sqlite;
using KinmasMaster.Models;

/// <summary>
/// Evaluation results: one row per recorded exercise of a class, keyed by team, member and
/// record_file_id. The rows of one evaluation share eval_datetime.
/// </summary>
public class MemberEvaluationRecordDao : BaseDao<member_evaluation_record>
{
    public MemberEvaluationRecordDao(Database db)
    {
        this.db = db;
        TABLE_NAME = "member_evaluation_record";
        PRIMARY_KEY_COL = new string[] { "team_id", "member_id", "record_file_id" };
    }

    /// <summary>
    /// Rows of every member of the team still waiting to be uploaded.
    /// </summary>
    public List<member_evaluation_record> GetAddListByTeam(string team_id)
    {
        return GetList("SELECT * FROM member_evaluation_record WHERE team_id=? AND action_flag=?", team_id, ACTION_FLAG_INSERT);
    }

    /// <summary>
    /// The member's evaluations of one class, newest first.
    /// </summary>
    public List<member_evaluation_record> GetByClassId(string team_id, string member_id, string site_class_id)
    {
        return GetList("SELECT * FROM member_evaluation_record WHERE team_id=? AND member_id=? AND site_class_id=? ORDER BY eval_datetime DESC", team_id, member_id, site_class_id);
    }

    /// <summary>
    /// The rows of one evaluation of a class.
    /// </summary>
    public List<member_evaluation_record> GetByClassId(string team_id, string member_id, string site_class_id, string eval_datetime)
    {
        return GetList("SELECT * FROM member_evaluation_record WHERE team_id=? AND member_id=? AND site_class_id=? AND eval_datetime=?", team_id, member_id, site_class_id, eval_datetime);
    }

    /// <summary>
    /// The member's evaluations of one exercise of a class, newest first.
    /// </summary>
    public List<member_evaluation_record> GetByClassIdAndExercise(string team_id, string member_id, string site_class_id, string site_exercise_id)
    {
        return GetList("SELECT * FROM member_evaluation_record WHERE team_id=? AND member_id=? AND site_class_id=? AND site_exercise_id=? ORDER BY eval_datetime DESC", team_id, member_id, site_class_id, site_exercise_id);
    }

    public List<member_evaluation_record> GetByEvalDatetime(string eval_datetime)
    {
        return GetList("SELECT * FROM member_evaluation_record WHERE eval_datetime=?", eval_datetime);
    }

    /// <summary>
    /// Evaluations of one exercise by every member of the team.
    /// </summary>
    public List<member_evaluation_record> GetByExerciseId(string team_id, string site_exercise_id)
    {
        return GetList("SELECT * FROM member_evaluation_record WHERE team_id=? AND site_exercise_id=?", team_id, site_exercise_id);
    }

    public List<member_evaluation_record> GetByExerciseId(string team_id, string site_exercise_id, string member_id)
    {
        return GetList("SELECT * FROM member_evaluation_record WHERE team_id=? AND site_exercise_id=? AND member_id=?", team_id, site_exercise_id, member_id);
    }

    public List<member_evaluation_record> GetByMemberId(string team_id, string member_id)
    {
        return GetList("SELECT * FROM member_evaluation_record WHERE team_id=? AND member_id=?", team_id, member_id);
    }

    private List<member_evaluation_record> GetList(string sql, params object[] values)
    {
        var list = new List<member_evaluation_record>();
        var reader = db.executeQuery(sql, values);
        while (reader.Read())
        {
            list.Add(ParseObject(reader));
        }
        return list;
    }

    protected override member_evaluation_record ParseObject(SqliteDataReader reader)
    {
        var i = 0;
        return new member_evaluation_record
        {
            team_id = reader.GetString(i++),
            member_id = reader.GetString(i++),
            record_file_id = reader.GetString(i++),
            site_id = reader.GetString(i++),
            site_class_id = reader.GetString(i++),
            site_exercise_id = reader.GetString(i++),
            eval_datetime = reader.GetString(i++),
            active_flag = reader.GetInt16(i++),
            action_flag = reader.GetInt16(i++),
            assist = reader.GetInt16(i++),
            tester_member_id = reader.GetString(i),
        };
    }
}
