/*
 * Enums only the WPF app uses: fiscal statistic periods (each one step coarser than the one
 * before) and aggregation, the state of reading a device's statistics, the kinds of device state
 * messages, and the unit and display parts of duration editors.
 */
using System;

namespace ObreFen.Common
{
    public enum FiscalStatisticPeriodType
    {
        Day,
        Week,
        Month,
        Year
    }

    public enum FiscalStatisticAggregationType
    {
        Sum
    }

    public enum DeviceStatisticReadingStatus
    {
        None,
        InProgress,
        Finished
    }

    public enum DeviceStateMessageType
    {
        Information,
        Error
    }

    public enum DurationParameterType
    {
        Millisecond,
        Second
    }

    [Flags]
    public enum DurationParameterFormatType
    {
        Hrs = 1,
        Min = 2,
        Sec = 4
    }
}
