namespace DGMServer
{
    /// <summary>
    /// 网络壁纸级别
    /// </summary>
    public enum WebPapperLevel : int
    {
        /// <summary>
        /// 游客
        /// </summary>
        Guest = 1,

        /// <summary>
        /// VIP用户
        /// </summary>
        Vip = 2,
        /// <summary>
        /// 超级VIP
        /// </summary>
        SuperVip = 3
    }
}
