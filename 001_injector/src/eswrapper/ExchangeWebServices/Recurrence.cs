namespace injector.eswrapper.ExchangeWebServices {
using System;
using System.Xml.Serialization;

// Recurrence patterns and ranges, and time zones of calendar items (namespace t:).

[XmlType(Namespace = EwsNs.T)]
public class RecurrenceType {
    [XmlElement("AbsoluteMonthlyRecurrence", typeof(AbsoluteMonthlyRecurrencePatternType))]
    [XmlElement("AbsoluteYearlyRecurrence", typeof(AbsoluteYearlyRecurrencePatternType))]
    [XmlElement("DailyRecurrence", typeof(DailyRecurrencePatternType))]
    [XmlElement("RelativeMonthlyRecurrence", typeof(RelativeMonthlyRecurrencePatternType))]
    [XmlElement("RelativeYearlyRecurrence", typeof(RelativeYearlyRecurrencePatternType))]
    [XmlElement("WeeklyRecurrence", typeof(WeeklyRecurrencePatternType))]
    public RecurrencePatternBaseType Item;
    [XmlElement("EndDateRecurrence", typeof(EndDateRecurrenceRangeType))]
    [XmlElement("NoEndRecurrence", typeof(NoEndRecurrenceRangeType))]
    [XmlElement("NumberedRecurrence", typeof(NumberedRecurrenceRangeType))]
    public RecurrenceRangeBaseType Item1;
}

/// <summary>
/// A task's recurrence: the patterns of RecurrenceType or a regeneration after completion.
/// </summary>
[XmlType(Namespace = EwsNs.T)]
public class TaskRecurrenceType {
    [XmlElement("AbsoluteMonthlyRecurrence", typeof(AbsoluteMonthlyRecurrencePatternType))]
    [XmlElement("AbsoluteYearlyRecurrence", typeof(AbsoluteYearlyRecurrencePatternType))]
    [XmlElement("DailyRecurrence", typeof(DailyRecurrencePatternType))]
    [XmlElement("DailyRegeneration", typeof(DailyRegeneratingPatternType))]
    [XmlElement("MonthlyRegeneration", typeof(MonthlyRegeneratingPatternType))]
    [XmlElement("RelativeMonthlyRecurrence", typeof(RelativeMonthlyRecurrencePatternType))]
    [XmlElement("RelativeYearlyRecurrence", typeof(RelativeYearlyRecurrencePatternType))]
    [XmlElement("WeeklyRecurrence", typeof(WeeklyRecurrencePatternType))]
    [XmlElement("WeeklyRegeneration", typeof(WeeklyRegeneratingPatternType))]
    [XmlElement("YearlyRegeneration", typeof(YearlyRegeneratingPatternType))]
    public RecurrencePatternBaseType Item;
    [XmlElement("EndDateRecurrence", typeof(EndDateRecurrenceRangeType))]
    [XmlElement("NoEndRecurrence", typeof(NoEndRecurrenceRangeType))]
    [XmlElement("NumberedRecurrence", typeof(NumberedRecurrenceRangeType))]
    public RecurrenceRangeBaseType Item1;
}

[XmlInclude(typeof(IntervalRecurrencePatternBaseType))]
[XmlInclude(typeof(AbsoluteYearlyRecurrencePatternType))]
[XmlInclude(typeof(RelativeYearlyRecurrencePatternType))]
[XmlType(Namespace = EwsNs.T)]
public abstract class RecurrencePatternBaseType {
}

[XmlInclude(typeof(RegeneratingPatternBaseType))]
[XmlInclude(typeof(DailyRecurrencePatternType))]
[XmlInclude(typeof(WeeklyRecurrencePatternType))]
[XmlInclude(typeof(AbsoluteMonthlyRecurrencePatternType))]
[XmlInclude(typeof(RelativeMonthlyRecurrencePatternType))]
[XmlType(Namespace = EwsNs.T)]
public abstract class IntervalRecurrencePatternBaseType : RecurrencePatternBaseType {
    public int Interval;
}

[XmlInclude(typeof(DailyRegeneratingPatternType))]
[XmlInclude(typeof(WeeklyRegeneratingPatternType))]
[XmlInclude(typeof(MonthlyRegeneratingPatternType))]
[XmlInclude(typeof(YearlyRegeneratingPatternType))]
[XmlType(Namespace = EwsNs.T)]
public abstract class RegeneratingPatternBaseType : IntervalRecurrencePatternBaseType {
}

[XmlType(Namespace = EwsNs.T)]
public class DailyRegeneratingPatternType : RegeneratingPatternBaseType {
}

[XmlType(Namespace = EwsNs.T)]
public class WeeklyRegeneratingPatternType : RegeneratingPatternBaseType {
}

[XmlType(Namespace = EwsNs.T)]
public class MonthlyRegeneratingPatternType : RegeneratingPatternBaseType {
}

[XmlType(Namespace = EwsNs.T)]
public class YearlyRegeneratingPatternType : RegeneratingPatternBaseType {
}

[XmlType(Namespace = EwsNs.T)]
public class DailyRecurrencePatternType : IntervalRecurrencePatternBaseType {
}

/// <summary>
/// DaysOfWeek is a space-separated list of DayOfWeekType names.
/// </summary>
[XmlType(Namespace = EwsNs.T)]
public class WeeklyRecurrencePatternType : IntervalRecurrencePatternBaseType {
    public string DaysOfWeek;
}

[XmlType(Namespace = EwsNs.T)]
public class AbsoluteMonthlyRecurrencePatternType : IntervalRecurrencePatternBaseType {
    public int DayOfMonth;
}

[XmlType(Namespace = EwsNs.T)]
public class RelativeMonthlyRecurrencePatternType : IntervalRecurrencePatternBaseType {
    public DayOfWeekType DaysOfWeek;
    public DayOfWeekIndexType DayOfWeekIndex;
}

[XmlType(Namespace = EwsNs.T)]
public class AbsoluteYearlyRecurrencePatternType : RecurrencePatternBaseType {
    public int DayOfMonth;
    public MonthNamesType Month;
}

[XmlType(Namespace = EwsNs.T)]
public class RelativeYearlyRecurrencePatternType : RecurrencePatternBaseType {
    public string DaysOfWeek;
    public DayOfWeekIndexType DayOfWeekIndex;
    public MonthNamesType Month;
}

[XmlInclude(typeof(NoEndRecurrenceRangeType))]
[XmlInclude(typeof(EndDateRecurrenceRangeType))]
[XmlInclude(typeof(NumberedRecurrenceRangeType))]
[XmlType(Namespace = EwsNs.T)]
public abstract class RecurrenceRangeBaseType {
    [XmlElement(DataType = "date")]
    public DateTime StartDate;
}

[XmlType(Namespace = EwsNs.T)]
public class NoEndRecurrenceRangeType : RecurrenceRangeBaseType {
}

[XmlType(Namespace = EwsNs.T)]
public class EndDateRecurrenceRangeType : RecurrenceRangeBaseType {
    [XmlElement(DataType = "date")]
    public DateTime EndDate;
}

[XmlType(Namespace = EwsNs.T)]
public class NumberedRecurrenceRangeType : RecurrenceRangeBaseType {
    public int NumberOfOccurrences;
}

/// <summary>
/// Time zone of a meeting as a bias from UTC (xs:duration), used up to Exchange 2010.
/// </summary>
[XmlType(Namespace = EwsNs.T)]
public class TimeZoneType {
    [XmlElement(DataType = "duration")]
    public string BaseOffset;
    [XmlAttribute] public string TimeZoneName;
}

[XmlType(Namespace = EwsNs.T)]
public class TimeZoneDefinitionType {
    [XmlAttribute] public string Id;
}

[XmlType(Namespace = EwsNs.T)]
public class ArrayOfTimeZoneDefinitionType {
    [XmlElement("TimeZoneDefinition")]
    public TimeZoneDefinitionType[] TimeZoneDefinition;
}
}
