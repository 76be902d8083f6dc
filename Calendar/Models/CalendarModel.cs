using System;
using System.Collections.Generic;

namespace Calendar.Models
{
    /// <summary>
    /// One calendar day. Falje maps each prayer's name to its time ("HH:mm"), in the day's order.
    /// </summary>
    public class CalendarModel
    {
        public string DateNumber { get; set; }
        public string DateString { get; set; }
        public Dictionary<string, string> Falje { get; set; }
        public DateTime FullDate { get; set; }
        public string LongDescr { get; set; }
        public string LongDescTitle { get; set; }
        public string LongDescAuthor { get; set; }
        public string Month { get; set; }
        public string MonthNum { get; set; }
        public string MuslimDate { get; set; }
        public string NormalDate { get; set; }
        public string Year { get; set; }
        public string FilePath { get; set; }
    }
}
