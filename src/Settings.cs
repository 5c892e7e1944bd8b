namespace ZalriTra.Pregare {
    /// <summary>
    /// Configuration.
    /// </summary>
    public class Settings {

        /// <summary>
        /// monthly start of fiscal year
        /// </summary>
        public int FiscalMonthStart;


        /// <summary>
        /// yearly start of fiscal year
        /// </summary>
        public int FiscalYearStart;

        /// <summary>
        /// weekly start of fiscal week
        /// </summary>
        public int FiscalWeekStart;

        /// <summary>
        /// hours working on one day
        /// </summary>
        public double DailyWorkHours;

	    /// <summary>
        /// last month on which the closing process has been conducted
        /// </summary>
        public string ClosedMonth;

	    /// <summary>
        /// interim total day
        /// </summary>
        public int InterimSum;

        /// <summary>
        /// regarding Input of overtime work hours
        /// </summary>
        public bool OvertimeWorkHoursInput;

        /// <summary>
        /// regarding Input of midnight working hour
        /// </summary>
        public bool NightlyWorkHoursInput;

        /// <summary>
        /// regarding Holiday working hour input
        /// </summary>
        public bool HolidayWorkHoursInput;

        /// <summary>
        /// Man hour input policy
        /// </summary>
        public int ManHourPolicy;

        /// <summary>
        /// closed fiscal month
        /// </summary>
        public string ClosedFiscalMonth;

        /// <summary>
        /// input close month
        /// </summary>
        public string InputClosedMonth;

    }
}
