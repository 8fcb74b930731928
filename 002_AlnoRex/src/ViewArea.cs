/*
 * Holds one view state as public fields: origin, height, scale, rotation, and a time with its
 * span. Copy, Clone and IsSame duplicate and compare it.
 */
using System;

namespace AlnoRex
{
    /// <summary>
    /// 画面領域情報を保持するクラス
    /// </summary>
    [CLSCompliant(true)]
    public class ViewArea
    {
        /// <summary>表示領域の左端X座標</summary>
        public double X = 0;
        /// <summary>表示領域の左端Y座標</summary>
        public double Y = 0;
        /// <summary>表示領域の高さ</summary>
        public double Height = 0;
        /// <summary>スケール 1:Scaleで表示</summary>
        public double Scale = 0;
        /// <summary>回転角度(度)</summary>
        public double Angle = 0;
        /// <summary>日時</summary>
        public DateTime Time = DateTime.Now;
        /// <summary>Timeの期間</summary>
        public TimeSpan TimeSpan = new TimeSpan(0);

        /// <summary>コンストラクタ</summary>
        public ViewArea()
        {
        }
        /// <summary>コンストラクタ</summary>
        public ViewArea(ViewArea src)
        {
            // Copy reads every field of src, so src must not be null.
            Copy(src);
        }

        /// <summary>複製する</summary>
        /// <param name="src">元オブジェクト</param>
        public void Copy(ViewArea src)
        {
            this.X = src.X;
            this.Y = src.Y;
            this.Height = src.Height;
            this.Scale = src.Scale;
            this.Angle = src.Angle;
            this.Time = new DateTime(src.Time.Ticks);
            this.TimeSpan = new TimeSpan(src.TimeSpan.Ticks);
        }
        /// <summary>複製オブジェクトを作成する</summary>
        public ViewArea Clone()
        {
            return new ViewArea(this);
        }
        /// <summary>等しいかどうか</summary>
        public bool IsSame(ViewArea src)
        {
            // Compares X, Y, Scale, Angle and Time with exact equality. Height and TimeSpan are
            // not compared, so two views differing only there count as the same. A null argument
            // gives false.
            return src != null &&
                (this.X == src.X && this.Y == src.Y &&
                this.Scale == src.Scale &&
                this.Angle == src.Angle &&
                this.Time == src.Time);
        }
    }
}
