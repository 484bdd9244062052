using System;
using System.Globalization;

namespace EVMETOR.ESHOP5.Common
{
    /// <summary>
    /// 农历日期：由公历日期换算（ChineseLunisolarCalendar，支持 1901-02-19 至 2101-01-28）
    /// </summary>
    public class ChineseCalendar
    {
        private static readonly ChineseLunisolarCalendar Lunar = new ChineseLunisolarCalendar();

        public ChineseCalendar(DateTime date)
        {
            DateTime day = date.Date;
            ChineseYear = Lunar.GetYear(day);
            int month = Lunar.GetMonth(day);
            int leapMonth = Lunar.GetLeapMonth(ChineseYear);
            // 有闰月的年份共 13 个月，闰月及其后的月份序号比农历月份大 1
            ChineseMonth = leapMonth > 0 && month >= leapMonth ? month - 1 : month;
            ChineseDay = Lunar.GetDayOfMonth(day);
        }

        /// <summary>农历年（以正月初一起算的年份数字）</summary>
        public int ChineseYear { get; private set; }

        /// <summary>农历月（1-12，闰月取所闰的月份）</summary>
        public int ChineseMonth { get; private set; }

        /// <summary>农历日（1-30）</summary>
        public int ChineseDay { get; private set; }
    }
}
