namespace AlnoRex.DataConvert.DM
{
    /// <summary>
    /// DM2500 図形エンティティ・タイプ定数
    /// </summary>
    public enum DM2500EntityTypes
    {
        /// <summary>
        /// -1 marks an unrecognised entity. Valid types run from 1 to 4.
        /// </summary>
        Unknown = -1,
        Arc = 1,        // 線
        Pnt = 2,        // 点
        Pgn = 3,        // 面
        Atr = 4         // 属性
    }
}
