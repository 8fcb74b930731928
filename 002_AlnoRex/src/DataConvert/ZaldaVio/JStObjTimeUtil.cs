/*
 * Converts DateTime values to and from long counts of years, months, days, hours, minutes or
 * seconds, chosen by an accuracy code and measured from a shared static base tick. TimeToTick
 * builds a day count through GetTotalDays and subtracts m_baseTick. TickToTime adds m_baseTick
 * back, splits off the time of day, and rebuilds year, month and day through GetYMDfromTick. It
 * then evens out the fields with ReviseTime before it builds the DateTime. Both directions read
 * the same base, so a tick stored under one base decodes to a different time under another.
 */
using System;
using System.Diagnostics;

namespace AlnoRex.DataConvert.ZaldaVio
{
    public class JStObjTimeUtil
    {
        /// <summary>
        /// 此类静态变量在修改模型时
        /// 1.cpp中应该进行修改（但是cpp中还要有自己存储的基础时间数值）
        /// 2.mpp中（静态变量，需要手动修改，每次作曲都修改），模型应该是静态变量（只需要设置一次）
        /// 在流中存储的时间数据在读的时候应该先读出从cpp中读出
        /// 共同基础时间数据（存储为时间值）
        /// </summary>

        #region 基础时间点修改

        private static long m_baseTick = 0;
        /// <summary>
        /// 直接修改基础时间数据（tick）
        /// </summary>
        public static void SetBaseTick(long tick)
        {
            // The value is used unchanged by every accuracy in TimeToTick and TickToTime, with no
            // change of unit.
            m_baseTick = tick;
        }
        /// <summary>
        /// 通过DateTime结构设置基础时间数据（按秒级精度）
        /// </summary>
        public static void SetBaseTime(DateTime t)
        {
            // Clearing the base first makes TimeToTick return the absolute second count, since it
            // subtracts m_baseTick from its result; without this the new base would be measured
            // from the old one.
            m_baseTick = 0;
            m_baseTick = TimeToTick(t, 1);
        }

        #endregion
        #region 时间<-->整数 相互转换方法

        //以下方法用于支持将时间转换为一个long值
        private const int TotalDaysOf400Years = 146097;
        private const int TotalDaysOf100Years = 36524;
        private const int TotalDaysOf4Years = 1461;
        private const int TotalDaysOf1Years = 365;

        //判断一个年份是闰年还是平年
        private static bool isLeapYear(long year)
        {
            // Gregorian rule: 2000 and 2012 are leap years, 1900 is not.
            return (year % 4 == 0 && year % 100 != 0) || year % 400 == 0 ? true : false;
        }

        //获取某月的天数
        private static long GetDaysOfMonth(long year, long month)
        {
            // Any month other than February and the four 30-day months gets 31, including 0, which
            // ReviseTime can pass in after stepping back from January.
            long days = 31;
            if (month == 2)
                days = isLeapYear(year) ? 29 : 28;
            else if (month == 4 || month == 6 || month == 9 || month == 11)
                days = 30;
            return days;
        }

        //获取一个日期的天数
        private static long GetTotalDays(DateTime t)
        {
            // Counts whole days in the years before t.Year by 400-, 100-, 4- and 1-year cycles,
            // then adds the days already passed in the current year and 366. Example: 5 Feb 2011
            // gives 5*146097 + 2*1461 + 2*365 = 734137 days before the year, plus 35, plus 366, so
            // 734538; 1 Jan of year 1 gives 366.
            long tick_day = (t.Year - 1) / 400 * TotalDaysOf400Years + (t.Year - 1) % 400 / 100 * TotalDaysOf100Years +
                (t.Year - 1) % 400 % 100 / 4 * TotalDaysOf4Years + (t.Year - 1) % 400 % 100 % 4 * TotalDaysOf1Years + t.DayOfYear - 1 + 366;
            return tick_day;
        }

        //从一个long值中，获取年月日的值
        private static void GetYMDfromTick(long tick, ref long year, ref long month, ref long day)
        {
            // Undoing the 366 offset of GetTotalDays leaves the zero-based day count from 1 Jan of
            // year 1, which is then split into 400-year blocks, centuries, 4-year groups and
            // single years.
            tick = tick - 366;
            // The last day of a 400-year or 4-year block would give a count of 4, one past the
            // last century or year of the block, so both counts are capped at 3.
            long centuries = Math.Min(tick % 146097 / 36524, 3);
            long rest = tick % 146097 - centuries * 36524;
            long years = Math.Min(rest % 1461 / 365, 3);
            // Example: tick 366 becomes 0, so every count is zero and the result is year 1, day 1.
            year = 400 * (tick / 146097) + 100 * centuries + 4 * (rest / 1461) + years + 1;
            // day is the one-based day of the year here; the loop below turns it into month and
            // day.
            day = rest % 1461 - years * 365 + 1;

            // Subtracts the month lengths of the computed year until the remaining day fits, e.g.
            // day 36 gives 36-31 = 5, so 5 February; day 60 in a leap year gives 29 February.
            month = 1;
            long n = GetDaysOfMonth(year, month);
            while (day > n)
            {
                day = day - n;
                month += 1;
                n = GetDaysOfMonth(year, month);
            }
        }

        /// <summary>
        /// 根据不同的精度，把一个<code>DateTime</code>结构转换成long类型的值（从基础DateTime(1,1,1,0,0,0)之后的数，再减去基础时间数据）
        /// <para><b>Accu_Year = 8:</b> 在一年级别上把数据转换成long，例如2011年1月1日 转换为 2010；其他数值均为0</para>
        /// <para><b>Accu_Month = 7:</b> 在月级别上把数据换成long，例如2011年2月5日 转换为 2010 * 12 + 2；其他数值均为0</para>
        /// <para><b>Accu_Day = 6:</b> 在天级别上把数据换成long，例如2011年2月5日 转换为 自公元1年1月1日起的天数 + 366；其他数值均为0</para>
        /// <para><b>Accu_Hour = 5:</b> 在小时级别上把数据换成long，例如2011年2月5日 12时 转换为 天数值 * 24 + 12；其他数值均为0</para>
        /// <para><b>Accu_Minute = 3:</b> 在分钟级别上把数据换成long，例如2011年2月5日 12:23 转换为 (天数值 * 24 + 12) * 60 + 23；其他数值均为0</para>
        /// <para><b>Accu_Second = 1:</b>  在秒级别上把数据换成long，例如2011年2月5日 12:23:21 转换为 ((天数值 * 24 + 12) * 60 + 23) * 60 + 21；秒以下数值丢弃</para>
        /// <para><b>其他精度信息:</b>  按0计算</para>
        /// </summary>
        /// <param name="t"><code>DateTime</code>结构的值</param>
        /// <param name="accurcy">精度</param>
        /// <returns>与具体精度相适应的整数值</returns>
        public static long TimeToTick(DateTime t, byte accurcy)
        {
            // Each case counts t in the chosen unit. The hour, minute and second cases scale the
            // GetTotalDays day count, so with a zero base 5 Feb 2011 is 734538 by day and
            // 734538*86400 plus the time of day by second.
            long tick = 0;
            switch (accurcy)
            {
                case 8: // Accu_Year
                    tick = t.Year - 1;
                    break;
                case 7: // Accu_Month
                    tick = (t.Year - 1) * 12 + t.Month;
                    break;
                case 6: // Accu_Day
                    tick = GetTotalDays(t);
                    break;
                case 5: // Accu_Hour
                    tick = 24 * GetTotalDays(t) + t.Hour;
                    break;
                case 3: // Accu_Minute
                    tick = 1440 * GetTotalDays(t) + t.Hour * 60 + t.Minute;
                    break;
                case 1: // Accu_Second
                    tick = 86400 * GetTotalDays(t) + t.Hour * 3600 + t.Minute * 60 + t.Second;
                    break;
                // Any other code, such as 2 or 4, gives 0 before the base is subtracted.
                default:
                    tick = 0;
                    break;
            }
            // The base is subtracted in every case, the default one included, so an unknown
            // accuracy returns -m_baseTick.
            tick = tick - m_baseTick;
            return tick;
        }


        //以下方法用于支持满足长整型的年月日时分秒之间的转换
        private static void ReviseTime(ref long year, ref long month, ref long day, 
            ref long hour, ref long minute, ref long second)
        {
            // Carries each field by at most one step in either direction, from seconds up to
            // years; this covers the remainders and the month 0 that TickToTime's cases leave, not
            // arbitrary overflow.
            if (second == 60)
            {
                minute = minute + 1;
                second = 0;
            }
            if (second < 0)
            {
                minute = minute - 1;
                second = second + 60;
            }
            if (minute == 60)
            {
                hour = hour + 1;
                minute = 0;
            }
            if (minute < 0)
            {
                hour = hour - 1;
                minute = minute + 60;
            }
            if (hour == 24)
            {
                hour = 0;
                day = day + 1;
            }
            if (hour < 0)
            {
                day = day - 1;
                hour = hour + 24;
            }
            // Day overflow is checked against the length of the current month, before the month
            // itself is corrected.
            long days = GetDaysOfMonth(year, month);
            if (day > days)
            {
                day = day - days;
                month = month + 1;
            }
            // Day 0 means the last day of the month before, e.g. day 0 of March 2011 becomes 28
            // February.
            if (day == 0)
            {
                month = month - 1;
                day = GetDaysOfMonth(year, month);
            }
            if (day < 0)
            {
                month = month - 1;
                day = GetDaysOfMonth(year, month) + day;
            }
            if (month > 12)
            {
                year = year + 1;
                month = 1;
            }
            // Month 0 comes from the month case of TickToTime, where December gives a multiple of
            // 12: December 2011 is 2010*12+12 = 24132, which decodes as year 2012 month 0 and is
            // corrected here to December 2011.
            if (month == 0)
            {
                year = year - 1;
                month = 12;
            }
            if (month < 0)
            {
                year = year - 1;
                month = month + 12;
            }
            // DateTime cannot hold years below 1, so the year is clamped to 1 and an assertion
            // fires in debug builds.
            if (year < 1)
            {
                year = 1;
                Debug.Assert(false);
            }
        }

        /// <summary>
        /// 以与{<link TimeToTick>}相对应的算法，将一个长整形数据转换为<code>DateTime</code>结构
        /// </summary>
        /// <param name="tick">整型数据（统一为基础DateTime(1,1,1,0,0,0)之后的数）</param>
        /// <param name="accurcy">精度</param>
        /// <returns>一个<code>DateTime</code>类型的值</returns>
        public static DateTime TickToTime(long tick, byte accurcy)
        {
            long year = 0, month = 0, day = 0, hour = 0, minute = 0, second = 0;
            // Restores the absolute count by adding back the base that TimeToTick subtracted.
            tick = tick + m_baseTick;
            long tempTick = 0;
            switch (accurcy)
            {
                case 8: // Accu_Year
                    // Reverses Year-1, e.g. tick 2010 gives 1 January 2011.
                    year = tick + 1;
                    month = 1;
                    day = 1;
                    break;
                case 7: // Accu_Month
                    year = tick / 12 + 1;
                    month = tick % 12;
                    day = 1;
                    break;
                case 6: // Accu_Day
                    GetYMDfromTick(tick, ref year, ref month, ref day);
                    break;
                case 5: // Accu_Hour
                    // Dividing by 24 leaves the day count for GetYMDfromTick; the remainder is the
                    // hour.
                    tempTick = tick / 24;
                    GetYMDfromTick(tempTick, ref year, ref month, ref day);
                    hour = tick - tempTick * 24;
                    break;
                case 3: // Accu_Minute
                    tempTick = tick / 1440;
                    GetYMDfromTick(tempTick, ref year, ref month, ref day);
                    // The minutes left after whole days, e.g. 743, split into hour 12 and minute
                    // 23.
                    minute = tick - tempTick * 24 * 60;
                    hour = minute / 60;
                    minute = minute % 60;
                    break;
                case 1: // Accu_Second
                    tempTick = tick / 86400;
                    GetYMDfromTick(tempTick, ref year, ref month, ref day);
                    // The second of the day splits by 3600 and 60 into hour, minute and second,
                    // e.g. 44601 gives 12:23:21.
                    second = tick - tempTick * 24 * 60 * 60;
                    hour = second / 3600;
                    minute = (second % 3600) / 60;
                    second = (second % 3600) % 60;
                    break;
                default:
                    // An unknown accuracy code asserts in debug builds and leaves all fields at
                    // zero for ReviseTime.
                    Debug.Assert(false);
                    break;
            }
            // Must run before the DateTime constructor, which rejects the month 0 that the month
            // case produces for December.
            ReviseTime(ref year, ref month, ref day, ref hour, ref minute, ref second);
            return new DateTime((int)year, (int)month, (int)day, (int)hour, (int)minute, (int)second);
        }
        #endregion

        
    }
}
