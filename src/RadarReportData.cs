/*
 * Two plain data holders for radar reports: a named value per group, and one content entry with
 * its type and records.
 */
using KinmasMaster.Models;
using MoxiEnum;
using UnityEngine;

public class RadarReportData{
    public string groupName;
    public double value;
}

public class RadarReportContentData{
    public int dataType;
    public member_evaluation_record evaluationRecord;
    public human_behaviors_record humanBehaviorsRecord;
}
