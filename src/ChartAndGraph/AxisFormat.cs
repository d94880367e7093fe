/*
 * Lists four axis formats: plain numbers, time, date and date-time.
 */
using System;

namespace ChartAndGraph
{
    public enum AxisFormat
    {
        Number,
        Time,
        Date,
        DateTime
    }
}
