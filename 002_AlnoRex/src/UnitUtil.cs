/*
 * Maps the Units enum to and from strings, display names, conversion factors and the numeric unit
 * codes of an older format. Length units are km, m, cm and mm, and angle units are degree, minute,
 * second and millisecond. FromString also accepts year, month, day and hour, which none of the
 * other methods handle. All members are static and keep no state.
 */
using System;
using AlnoRex.Coordinate;

namespace AlnoRex
{
	/// <summary>
	/// 単位ユーティリティ
	/// </summary>
    public class UnitUtil
	{
        /// <summary>
        /// Writes the lower-case token that FromString reads back. Any unit other than the four
        /// length and four angle units gives an empty string, which FromString maps to Unknown.
        /// </summary>
        public static string ToFileSaveString(Units unit)
        {
            switch (unit)
            { 
                case Units.km:
                    return "km";
                case Units.m:
                    return "m";
                case Units.cm:
                    return "cm";
                case Units.mm:
                    return "mm";

                case Units.Degree:
                    return "degree";
                case Units.Minute:
                    return "minute";
                case Units.Second:
                    return "second";
                case Units.MilliSecond:
                    return "millisecond";
                default:
                    return "";
            }
        }
	    /// <summary>
	    /// 表示用文字列に変換
	    /// </summary>
	    /// <param name="unit">変換する単位</param>
	    /// <returns>画面表示用の文字列</returns>
		/// <remarks>
		/// 画面表示用の文字列に変換する
		/// </remarks>
		public static string ToDisplayString(Units unit, bool isLangJp)
		{
            // The English names equal the file tokens, and isLangJp selects the Japanese names
            // instead. Units that are not handled give an empty string.
            switch (unit)
            {
                case Units.km:
                    return isLangJp ? "キロメートル" : "km";
                case Units.m:
                    return isLangJp ? "メートル" : "m";
                case Units.cm:
                    return isLangJp ? "センチメートル" : "cm";
                case Units.mm:
                    return isLangJp ? "ミリメートル" : "mm";

                case Units.Degree:
                    return isLangJp ? "度" : "degree";
                case Units.Minute:
                    return isLangJp ? "分" : "minute";
                case Units.Second:
                    return isLangJp ? "秒" : "second";
                case Units.MilliSecond:
                    return isLangJp ? "ミリ秒" : "millisecond";
                default:
                    return "";
            }

		}

        /// <summary>
        /// 角度について定義されている単位をまとめて取得する
        /// </summary>
        /// <returns></returns>
        public static Units[] EnumAngleUnits()
        {
            // Returns a new array on each call, in descending order of size, from degree to
            // millisecond.
            return new Units[]{Units.Degree, Units.Minute, Units.Second, Units.MilliSecond};
        }

        /// <summary>
        /// 長さについて定義されている単位をまとめて取得する
        /// </summary>
        /// <returns></returns>
        public static Units[] EnumLengthUnits()
        {
            // Returns a new array on each call, in descending order of size, from km to mm.
            return new Units[]{Units.km, Units.m, Units.cm, Units.mm};
        }

		/// <summary>
		/// 単位をメートルに変換する時の倍率を取得する
		/// </summary>
		/// <param name="unit"></param>
		/// <returns></returns>
		public static double GetRateToMeter(Units unit)
		{
            // Gives the factor that converts a value to metres by multiplication: 2.5 km × 1000 =
            // 2500 m. Angle and time units give 0.
            switch (unit)
            {
                case Units.mm:
                    return 0.001;
                case Units.cm:
                    return 0.01;
                case Units.m:
                    return 1.0;
                case Units.km:
                    return 1000.0;
                default:
                    return 0.0;
            }

		}

        /// <summary>
        /// Gives the factor that converts an angle to seconds by multiplication: 1.5 degree × 3600
        /// = 5400 s, and 250 millisecond × 0.001 = 0.25 s. Other units give 0.
        /// </summary>
        public static double GetRateToSecond(Units unit)
        {
            switch (unit)
            {
                case Units.Degree:
                    return 3600.0;
                case Units.Minute:
                    return 60.0;
                case Units.Second:
                    return 1.0;
                case Units.MilliSecond:
                    return 0.001;
                default:
                    return 0.0;
            }
        }

        /// <summary>
		/// 文字列から単位を指定
		/// </summary>
		/// <param name="value">単位を表した文字列</param>
		/// <returns>Units型</returns>
		public static Units FromString(string value)
		{
            // Matching ignores case, so "KM" gives km, and a null value throws at ToLower. Any
            // unmatched text gives Unknown.
            switch (value.ToLower())
            {
                case "degree":
                    return Units.Degree;
                case "minute":
                    return Units.Minute;
                case "second":
                    return Units.Second;
                case "millisecond":
                    return Units.MilliSecond;

                case "mm":
                    return Units.mm;
                case "cm":
                    return Units.cm;
                case "m":
                    return Units.m;
                case "km":
                    return Units.km;

                case "year":
                    return Units.Year;
                case "month":
                    return Units.Month;
                case "day":
                    return Units.Day;
                case "hour":
                    return Units.Hour;
                default:
                    return Units.Unknown;
            }
		}


		/// <summary>
		/// 旧バージョンの単位に変換する
		/// </summary>
		/// <param name="unit">変換対象値</param>
		/// <returns></returns>
		public static int ToOldVerUnits(Units unit)
		{
            // The old codes are 9 degree, 7 minute, 5 second and 2 millisecond, but metre is also 5. The code
            // alone therefore cannot tell a length from an angle, and the caller picks the length
            // or angle parser by context. Every other unit gives 0.
            switch (unit)
            { 
                case Units.Degree:
                    return 9;
                case Units.Minute:
                    return 7;
                case Units.Second:
                    return 5;
                case Units.MilliSecond:
                    return 2;
                case Units.m:
                    return 5;
                default:
                    return 0;
            }
		}

		/// <summary>
		/// 旧バージョンの長さ単位を変換する
		/// </summary>
		/// <param name="c">変換対象値</param>
		/// <returns></returns>
		public static Units ParseUnitsFormOldVerLengthUnits(int c)
		{
			// Only code 5 maps back to metre.
			switch(c)
			{
				case 5:
					return Units.m;
			}

			// Codes other than 5 stop here in debug builds and return Unknown in release builds.
			System.Diagnostics.Debug.Assert(false);
			return Units.Unknown;
		}

		/// <summary>
		/// 旧バージョンの角度単位を変換する
		/// </summary>
		/// <param name="c">変換対象値</param>
		/// <returns></returns>
		public static Units ParseUnitsFormOldVerAngleUnits(int c)
		{
			// Decodes the angle codes that ToOldVerUnits writes.
			switch(c)
			{
				case 2:						return Units.MilliSecond;
				case 5:						return Units.Second;
				case 7:						return Units.Minute;
				case 9:						return Units.Degree;
                // Codes 6 and 8 fall through to the same assertion and Unknown result as unlisted
                // codes.
                case 6:
                case 8:						break;
			}

			System.Diagnostics.Debug.Assert(false);
			return Units.Unknown;
		}
	}
}
