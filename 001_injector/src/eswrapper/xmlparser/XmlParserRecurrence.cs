/*
 * Converts recurrence data in both directions between an XML layout and the Exchange Web Services
 * recurrence types. On import, CreateAppointmentRecurrence and CreateTaskRecurrence read a node's
 * Pattern and Range children. The pattern builders map the RecurrenceType text through PatternType
 * to one concrete pattern class, and CreateRecurrenceRange picks a range class from the EndType
 * text. On export, GetXml dispatches on the item type and writes a Recurrence element whose
 * Pattern and Range children use the element names and enum spellings that import reads. Dates go
 * through the de-DE culture in both directions, and m_XmlDoc from the base class creates every
 * element.
 */
using System;
using System.Globalization;
using System.Xml;
using injector.eswrapper.ExchangeWebServices;

namespace injector.eswrapper.xmlparser
{
    class XmlParserRecurrence : BaseXmlParser
    {
        /// <summary>
        /// Pattern kinds. The member names double as the RecurrenceType text that export writes and
        /// GetPatternType matches, and None marks unknown text, for which both pattern builders
        /// return null.
        /// </summary>
        private enum PatternType
        {
            Yearly,
            Monthly,
            Weekly,
            Daily,
            None
        }

        /// <summary>
        /// Range end kinds. The names are the EndType text that export writes and GetEndType
        /// matches, and unknown text falls back to NoEnd.
        /// </summary>
        private enum EndType
        {
            NoEnd,
            Occurrences,
            EndBy
        }

        public XmlParserRecurrence()
        {
        }

        /// <summary>
        /// Looks up xmlPath under node first. Node itself must not be null, but a path that matches
        /// nothing yields null from SelectSingleNode and so a null recurrence.
        /// </summary>
        public RecurrenceType CreateAppointmentRecurrence(string xmlPath, XmlNode node)
        {
            return CreateAppointmentRecurrence(node.SelectSingleNode(xmlPath));
        }

        /// <summary>
        /// Appointments always take the simple pattern path, so an IsRegenerating flag in the XML
        /// is ignored here. A null node means no recurrence and returns null.
        /// </summary>
        public RecurrenceType CreateAppointmentRecurrence(XmlNode node)
        {
            if(node == null)
                return null;
            return new RecurrenceType
                       {
                           Item = CreateSimplePattern(node.SelectSingleNode("Pattern")),
                           Item1 = CreateRecurrenceRange(node.SelectSingleNode("Range"))
                       };
        }

        public TaskRecurrenceType CreateTaskRecurrence(string xmlPath, XmlNode node)
        {
            return CreateTaskRecurrence(node.SelectSingleNode(xmlPath));
        }

        /// <summary>
        /// Tasks differ from appointments only in the pattern step, which may produce a
        /// regenerating pattern.
        /// </summary>
        public TaskRecurrenceType CreateTaskRecurrence(XmlNode node)
        {
            if (node == null)
                return null;

            return new TaskRecurrenceType
                       {
                           Item = CreateRecurrencePattern(node.SelectSingleNode("Pattern")),
                           Item1 = CreateRecurrenceRange(node.SelectSingleNode("Range"))
                       };
        }

        private RecurrencePatternBaseType CreateRecurrencePattern(XmlNode node)
        {
            // Only the exact text "1" selects a regenerating pattern. A missing element uses the
            // fallback "0", and values such as "true" fall through to the simple pattern.
            bool isRegen = GetNodeValueIfExist("IsRegenerating", node, "0") == "1";

            if(isRegen)
                return CreateRegenPattern(node);
            return CreateSimplePattern(node);
        }

        /// <summary>
        /// Builds the range from the EndType, StartDate, NumberOfOccurrences and EndDate children,
        /// taking each missing date as the current local time.
        /// </summary>
        private RecurrenceRangeBaseType CreateRecurrenceRange(XmlNode node)
        {
            EndType type = GetEndType(GetNodeValueIfExist("EndType", node, "NoEnd"));
            // This no-end range is used only in the default case; the Occurrences and EndBy cases
            // replace it.
            RecurrenceRangeBaseType recRange = new NoEndRecurrenceRangeType();
            DateTime startDate = DateTime.Now;
            XmlNode nodeStart = node.SelectSingleNode("StartDate");
            // The de-DE culture reads dates day first, which matches the format
            // GetRecurrenceRangeXml writes. Text that does not parse throws FormatException.
            if(nodeStart != null)
                startDate = DateTime.Parse(nodeStart.InnerText, new CultureInfo("de-DE", false));

            // Convert.ToInt32 turns a null string into 0, so a missing NumberOfOccurrences gives
            // 0, and the equal-date override below then does not fire.
            int numberOfOccurrences = Convert.ToInt32(GetNodeValueIfExist("NumberOfOccurrences", node, null));
            DateTime endDate = DateTime.Now;
            XmlNode nodeEnd = node.SelectSingleNode("EndDate");
            if (nodeEnd != null)
                endDate = DateTime.Parse(nodeEnd.InnerText, new CultureInfo("de-DE", false));

            // An end date equal to the start date, including both elements being absent so both
            // fall back to the same clock reading, forces a numbered range whatever EndType said,
            // when the XML gives a number of occurrences.
            if(endDate == startDate && numberOfOccurrences > 0)
                type = EndType.Occurrences;

            // Example: EndType "Occurrences" with NumberOfOccurrences 10 yields a numbered range
            // of 10 from the start date. "EndBy" yields an end-date range, and anything else keeps
            // the no-end range.
            switch(type)
            {
                // This case is also reached with a count of 0 when EndType says Occurrences but no
                // NumberOfOccurrences is given.
                case EndType.Occurrences:
                    recRange = new NumberedRecurrenceRangeType
                                   {
                                       NumberOfOccurrences = numberOfOccurrences,
                                       StartDate = startDate
                                   };
                    break;
                case EndType.EndBy:
                    recRange = new EndDateRecurrenceRangeType
                                   {
                                       EndDate = endDate,
                                       StartDate = startDate
                                   };
                    break;
                // NoEnd and any unmatched text land here, and only the start date is set on the
                // no-end range.
                default:
                    recRange.StartDate = startDate;
                    break;
            }

            return recRange;
        }

        /// <summary>
        /// Matching is exact and case sensitive, so "weekly" and a null value both become None.
        /// </summary>
        private PatternType GetPatternType(string type)
        {
            if(type == "Yearly")
                return PatternType.Yearly;
            if(type == "Monthly")
                return PatternType.Monthly;
            if(type == "Weekly")
                return PatternType.Weekly;
            if(type == "Daily")
                return PatternType.Daily;
            return PatternType.None;
        }

        /// <summary>
        /// Null, empty or misspelled text is treated like NoEnd.
        /// </summary>
        private EndType GetEndType(string type)
        {
            if(type == "NoEnd")
                return EndType.NoEnd;
            if(type == "Occurrences")
                return EndType.Occurrences;
            if(type == "EndBy")
                return EndType.EndBy;
            return EndType.NoEnd;
        }

        /// <summary>
        /// Regenerating patterns carry only an interval. The type picks the class, and an unknown
        /// or missing RecurrenceType returns null before Interval is applied.
        /// </summary>
        private RecurrencePatternBaseType CreateRegenPattern(XmlNode node)
        {
            PatternType type = GetPatternType(GetNodeValueIfExist("RecurrenceType", node, null));
            int interval = Convert.ToInt32(GetNodeValueIfExist("Interval", node, "0"));
            // This pre-built daily pattern serves the Daily case, which leaves it in place.
            RegeneratingPatternBaseType pattern = new DailyRegeneratingPatternType();

            switch (type)
            {
                case PatternType.Yearly:
                    pattern = new YearlyRegeneratingPatternType();
                    break;
                case PatternType.Monthly:
                    pattern = new MonthlyRegeneratingPatternType();
                    break;
                case PatternType.Weekly:
                    pattern = new WeeklyRegeneratingPatternType();
                    break;
                case PatternType.Daily:
                    break;
                default:
                    return null;
            }
            // Interval is set after the switch because every regenerating class shares it through
            // the base type. A missing Interval gives 0.
            pattern.Interval = interval;
            return pattern;
        }

        /// <summary>
        /// Reads every field that any simple pattern might use, with a default for each. The final
        /// switch on RecurrenceType then keeps only the fields the chosen class needs.
        /// </summary>
        private RecurrencePatternBaseType CreateSimplePattern(XmlNode node)
        {
            PatternType type = GetPatternType(GetNodeValueIfExist("RecurrenceType", node, null));
            int interval = Convert.ToInt32(GetNodeValueIfExist("Interval", node, "0"));
            // The Days text is used only by the weekly pattern.
            string days = "";
            XmlNode daysNode = node.SelectSingleNode("Days");
            if(daysNode != null)
            {
                XmlNodeList dayNodes = daysNode.SelectNodes("Day");
                // With Day children, the text of each child of Days is joined with a trailing
                // space, so Day elements Monday and Friday give "Monday Friday ". Without them,
                // the Days element's own text is used as is, which is the form export writes.
                if (dayNodes.Count > 0)
                {
                    foreach (XmlNode dayNode in daysNode)
                    {
                        days += dayNode.InnerText +" ";
                    }
                }
                else
                
                    days = daysNode.InnerText;
                
            }

            // Missing or unrecognised DayOfWeek text leaves Sunday. The raw text is still kept in
            // day for the relative yearly case.
            DayOfWeekType dayOfWeek = DayOfWeekType.Sunday;
            string day = GetNodeValueIfExist("DayOfWeek", node, null);
            if(day == "Day")
                dayOfWeek = DayOfWeekType.Day;
            else if(day == "Friday")
                dayOfWeek = DayOfWeekType.Friday;
            else if(day == "Monday")
                dayOfWeek = DayOfWeekType.Monday;
            else if(day == "Saturday")
                dayOfWeek = DayOfWeekType.Saturday;
            else if (day == "Sunday")
                dayOfWeek = DayOfWeekType.Sunday;
            else if(day == "Thursday")
                dayOfWeek = DayOfWeekType.Thursday;
            else if (day == "Tuesday")
                dayOfWeek = DayOfWeekType.Tuesday;
            else if (day == "Wednesday")
                dayOfWeek = DayOfWeekType.Wednesday;
            else if (day == "Weekday")
                dayOfWeek = DayOfWeekType.Weekday;
            else if (day == "WeekendDay")
                dayOfWeek = DayOfWeekType.WeekendDay;
            
            // DayOfMonth decides between absolute and relative below: 0, including a missing
            // element, selects the relative monthly or yearly pattern.
            int dayOfMonth = Convert.ToInt32(GetNodeValueIfExist("DayOfMonth", node, "0"));

            DayOfWeekIndexType dayOfWeekIndex = DayOfWeekIndexType.First;
            string helpValue = "";
            // DayOfWeekIndex stays First unless the element is found, in which case its text is
            // mapped by enum name.
            if(TryToGetNodeValue(ref helpValue,"DayOfWeekIndex",node))
                    dayOfWeekIndex = GetEnumByName<DayOfWeekIndexType>(helpValue);


            // Month falls back to January when it is missing, empty or unmatched. Only yearly
            // patterns use it.
            MonthNamesType month = MonthNamesType.January;
            string mon = GetNodeValueIfExist("Month", node, null);

            if (!string.IsNullOrEmpty(mon))
            {
                if(mon == "April")
                    month = MonthNamesType.April;
                else if(mon == "August")
                    month = MonthNamesType.August;
                else if(mon == "December")
                    month = MonthNamesType.December;
                else if(mon == "February")
                    month = MonthNamesType.February;
                else if(mon == "January")
                    month = MonthNamesType.January;
                else if(mon == "July")
                    month = MonthNamesType.July;
                else if(mon == "June")
                    month = MonthNamesType.June;
                else if(mon == "March")
                    month = MonthNamesType.March;
                else if(mon == "May")
                    month = MonthNamesType.May;
                else if(mon == "November")
                    month = MonthNamesType.November;
                else if(mon == "October")
                    month = MonthNamesType.October;
                else if(mon == "September")
                    month = MonthNamesType.September;
            }

            // Example: Monthly with DayOfMonth 15 and Interval 2 gives an absolute monthly pattern
            // on day 15 with interval 2. The same input with DayOfMonth absent, DayOfWeek Tuesday
            // and DayOfWeekIndex Second gives a relative monthly pattern.
            switch(type)
            {
                case PatternType.Yearly:
                    // The relative yearly pattern takes the raw DayOfWeek string rather than the
                    // mapped enum, and the yearly patterns set no interval.
                    if(dayOfMonth == 0)
                        return new RelativeYearlyRecurrencePatternType
                                   {
                                       DaysOfWeek = day,
                                       DayOfWeekIndex = dayOfWeekIndex,
                                       Month = month
                                   };
                    return new AbsoluteYearlyRecurrencePatternType
                               {
                                   DayOfMonth = dayOfMonth,
                                   Month = month
                               };
                case PatternType.Monthly:
                    if(dayOfMonth == 0)
                        return new RelativeMonthlyRecurrencePatternType
                                   {
                                       DaysOfWeek = dayOfWeek,
                                       DayOfWeekIndex = dayOfWeekIndex,
                                       Interval = interval
                                   };
                    return new AbsoluteMonthlyRecurrencePatternType
                               {
                                   DayOfMonth = dayOfMonth,
                                   Interval = interval
                               };
                // Weekly passes the collected Days text through unchanged.
                case PatternType.Weekly:
                    return new WeeklyRecurrencePatternType
                               {
                                   Interval = interval,
                                   DaysOfWeek = days
                               };
                case PatternType.Daily:
                    return new DailyRecurrencePatternType
                               {
                                   Interval = interval
                               };
                // None, which comes from a missing or unknown RecurrenceType, yields no pattern.
                default:
                    return null;
            }
        }

        /// <summary>
        /// Only tasks and calendar items are handled. Other items, and items without a Recurrence,
        /// produce null.
        /// </summary>
        public override XmlNode GetXml(ItemType item)
        {
            XmlNode ret = null;
            if (item is TaskType)
                ret = GetTaskRecurrenceXml(item as TaskType);
            else if (item is CalendarItemType)
                ret = GetRecurrenceXml(item as CalendarItemType);
            else
                return null;
            return ret;

        }

        /// <summary>
        /// Both recurrence writers build the same Recurrence element, with Pattern followed by
        /// Range; only the source item type differs.
        /// </summary>
        private XmlNode GetTaskRecurrenceXml(TaskType item)
        {
            if (item.Recurrence == null)
                return null;

            XmlNode recNode = m_XmlDoc.CreateElement("Recurrence");

            TaskRecurrenceType recType = item.Recurrence;

            recNode.AppendChild(GetRecurrencePatternXml(recType.Item));
            recNode.AppendChild(GetRecurrenceRangeXml(recType.Item1));
            return recNode;
        }

        private XmlNode GetRecurrenceXml(CalendarItemType item)
        {
            if (item.Recurrence == null)
                return null;

            XmlNode recNode = m_XmlDoc.CreateElement("Recurrence");

            RecurrenceType recType = item.Recurrence;

            recNode.AppendChild(GetRecurrencePatternXml(recType.Item));
            recNode.AppendChild(GetRecurrenceRangeXml(recType.Item1));
            return recNode;
        }

        /// <summary>
        /// RecurrenceType and IsRegenerating are always the first two children. The matching branch
        /// fills in the type text and appends its own fields, and a pattern that matches none of
        /// the branches leaves RecurrenceType empty.
        /// </summary>
        private XmlNode GetRecurrencePatternXml(RecurrencePatternBaseType pattern)
        {
            XmlNode patNode = m_XmlDoc.CreateElement("Pattern");
            XmlNode RecurrenceType = patNode.AppendChild(m_XmlDoc.CreateElement("RecurrenceType"));
            XmlNode IsRegenerating = patNode.AppendChild(m_XmlDoc.CreateElement("IsRegenerating"));
            // Starts as "0". The four regenerating branches below overwrite it with "1", the only
            // value that CreateRecurrencePattern treats as regenerating.
            IsRegenerating.InnerText = "0";
            XmlNode helpNode = null;
            // The absolute and relative variants of one kind write the same RecurrenceType text.
            // Import tells them apart by whether DayOfMonth is present and non-zero.
            if(pattern is AbsoluteYearlyRecurrencePatternType)
            {
                RecurrenceType.InnerText = PatternType.Yearly.ToString();
                AbsoluteYearlyRecurrencePatternType yearly = pattern as AbsoluteYearlyRecurrencePatternType;
                helpNode = patNode.AppendChild(m_XmlDoc.CreateElement("DayOfMonth"));
                helpNode.InnerText = yearly.DayOfMonth.ToString();
                helpNode = patNode.AppendChild(m_XmlDoc.CreateElement("Month"));
                helpNode.InnerText = yearly.Month.ToString();
            }
            else if(pattern is AbsoluteMonthlyRecurrencePatternType)
            {
                RecurrenceType.InnerText = PatternType.Monthly.ToString();
                AbsoluteMonthlyRecurrencePatternType month = pattern as AbsoluteMonthlyRecurrencePatternType;
                helpNode = patNode.AppendChild(m_XmlDoc.CreateElement("DayOfMonth"));
                helpNode.InnerText = month.DayOfMonth.ToString();
                helpNode = patNode.AppendChild(m_XmlDoc.CreateElement("Interval"));
                helpNode.InnerText = month.Interval.ToString();
            }
            else if(pattern is RelativeYearlyRecurrencePatternType)
            {
                RecurrenceType.InnerText = PatternType.Yearly.ToString();
                RelativeYearlyRecurrencePatternType rYear = pattern as RelativeYearlyRecurrencePatternType;
                // Relative yearly writes its day text under DayOfWeek, like relative monthly, as
                // import reads both from there.
                helpNode = patNode.AppendChild(m_XmlDoc.CreateElement("DayOfWeekIndex"));
                // DayOfWeekIndex is written as the enum member name, which import passes to
                // GetEnumByName.
                helpNode.InnerText = rYear.DayOfWeekIndex.ToString();
                helpNode = patNode.AppendChild(m_XmlDoc.CreateElement("DayOfWeek"));
                helpNode.InnerText = rYear.DaysOfWeek;
                helpNode = patNode.AppendChild(m_XmlDoc.CreateElement("Month"));
                helpNode.InnerText = rYear.Month.ToString();
            }
            else if(pattern is RelativeMonthlyRecurrencePatternType)
            {
                RecurrenceType.InnerText = PatternType.Monthly.ToString();
                RelativeMonthlyRecurrencePatternType rMonth = pattern as RelativeMonthlyRecurrencePatternType;
                helpNode = patNode.AppendChild(m_XmlDoc.CreateElement("DayOfWeekIndex"));
                helpNode.InnerText = rMonth.DayOfWeekIndex.ToString();
                helpNode = patNode.AppendChild(m_XmlDoc.CreateElement("DayOfWeek"));
                // The enum name written here is one of the names that the DayOfWeek chain in
                // CreateSimplePattern recognises.
                helpNode.InnerText = rMonth.DaysOfWeek.ToString();
                helpNode = patNode.AppendChild(m_XmlDoc.CreateElement("Interval"));
                helpNode.InnerText = rMonth.Interval.ToString();
            }
            else if(pattern is DailyRecurrencePatternType)
            {
                RecurrenceType.InnerText = PatternType.Daily.ToString();
                DailyRecurrencePatternType daily = pattern as DailyRecurrencePatternType;
                helpNode = patNode.AppendChild(m_XmlDoc.CreateElement("Interval"));
                helpNode.InnerText = daily.Interval.ToString();
            }
            else if(pattern is WeeklyRecurrencePatternType)
            {
                RecurrenceType.InnerText = PatternType.Weekly.ToString();
                WeeklyRecurrencePatternType weekly = pattern as WeeklyRecurrencePatternType;
                // Days is written as plain text with no Day children, so import takes it verbatim.
                helpNode = patNode.AppendChild(m_XmlDoc.CreateElement("Days"));
                helpNode.InnerText = weekly.DaysOfWeek;
                helpNode = patNode.AppendChild(m_XmlDoc.CreateElement("Interval"));
                helpNode.InnerText = weekly.Interval.ToString();
            }
            else if(pattern is YearlyRegeneratingPatternType)
            {
                // Regenerating patterns write only the interval beside the type and the flag.
                IsRegenerating.InnerText = "1";
                RecurrenceType.InnerText = PatternType.Yearly.ToString();
                YearlyRegeneratingPatternType regYear = pattern as YearlyRegeneratingPatternType;
                helpNode = patNode.AppendChild(m_XmlDoc.CreateElement("Interval"));
                helpNode.InnerText = regYear.Interval.ToString();
            }
            else if(pattern is MonthlyRegeneratingPatternType)
            {
                IsRegenerating.InnerText = "1";
                RecurrenceType.InnerText = PatternType.Monthly.ToString();
                MonthlyRegeneratingPatternType regMonth = pattern as MonthlyRegeneratingPatternType;
                helpNode = patNode.AppendChild(m_XmlDoc.CreateElement("Interval"));
                helpNode.InnerText = regMonth.Interval.ToString();
            }
            else if(pattern is WeeklyRegeneratingPatternType)
            {
                IsRegenerating.InnerText = "1";
                RecurrenceType.InnerText = PatternType.Weekly.ToString();
                WeeklyRegeneratingPatternType regWeek = pattern as WeeklyRegeneratingPatternType;
                helpNode = patNode.AppendChild(m_XmlDoc.CreateElement("Interval"));
                helpNode.InnerText = regWeek.Interval.ToString();
            }
            else if(pattern is DailyRegeneratingPatternType)
            {
                IsRegenerating.InnerText = "1";
                RecurrenceType.InnerText = PatternType.Daily.ToString();
                DailyRegeneratingPatternType regDay = pattern as DailyRegeneratingPatternType;
                helpNode = patNode.AppendChild(m_XmlDoc.CreateElement("Interval"));
                helpNode.InnerText = regDay.Interval.ToString();
            }

            return patNode;
        }

        /// <summary>
        /// StartDate is always written; EndType with NumberOfOccurrences or EndDate is added only for
        /// the matching range type, so a no-end range carries just the start.
        /// </summary>
        private XmlNode GetRecurrenceRangeXml(RecurrenceRangeBaseType range)
        {
            XmlNode ranNode = m_XmlDoc.CreateElement("Range");
            XmlNode helpNode = null;

            helpNode = ranNode.AppendChild(m_XmlDoc.CreateElement("StartDate"));
            // Dates are written in German format, as import parses them.
            helpNode.InnerText = range.StartDate.ToString(new CultureInfo("de-DE", false));
       
            // A no-end range writes no EndType, which import reads through its "NoEnd" fallback.
            if(range is NumberedRecurrenceRangeType)
            {
                NumberedRecurrenceRangeType numRec = range as NumberedRecurrenceRangeType;
                helpNode = ranNode.AppendChild(m_XmlDoc.CreateElement("EndType"));
                helpNode.InnerText = EndType.Occurrences.ToString();
                helpNode = ranNode.AppendChild(m_XmlDoc.CreateElement("NumberOfOccurrences"));
                helpNode.InnerText = numRec.NumberOfOccurrences.ToString();
            }
            else if(range is EndDateRecurrenceRangeType)
            {
                EndDateRecurrenceRangeType endByRec = range as EndDateRecurrenceRangeType;
                helpNode = ranNode.AppendChild(m_XmlDoc.CreateElement("EndType"));
                helpNode.InnerText = EndType.EndBy.ToString();
                helpNode = ranNode.AppendChild(m_XmlDoc.CreateElement("EndDate"));
                // EndDate uses the same de-DE format as StartDate, so import can parse it with the
                // same culture.
                helpNode.InnerText = endByRec.EndDate.ToString(new CultureInfo("de-DE", false));
            }

            return ranNode;
        }
    }
}
