using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace DGMServer
{
    /// <summary>
    /// Settings for one monitor, stored in the config JSON. IntervalTime is in minutes, because it
    /// is compared with TotalMinutes.
    /// </summary>
    public class DesktopConfig
    {

        /// <summary>
        /// 使用ipv6源
        /// </summary>
        public bool UseIpv6 { get; set; }

        /// <summary>
        /// 壁纸级别
        /// </summary>
        public WebPapperLevel PapperLevel { get; set; }

        /// <summary>
        /// 使用网络源
        /// </summary>
        public bool UseNetPapper { get; set; }


        /// <summary>
        /// 允许后台
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// 切换间隔
        /// </summary>
        public uint IntervalTime { get; set; }
        /// <summary>
        /// 壁纸源
        /// </summary>
        public string[] DirPaths { get; set; }

        /// <summary>
        /// 最小宽度
        /// </summary>
        public uint MinWidth { get; set; }

        /// <summary>
        /// 最小高度
        /// </summary>
        public uint MinHight { get; set; }

        /// <summary>
        /// 设置显示器
        /// </summary>
        public string ScreenCode { get; set; }

        /// <summary>
        /// Not saved. The list is refilled from DirPaths on the first switch after loading, and the
        /// getter-only property means it is never replaced.
        /// </summary>
        [JsonIgnore]
        public List<string> Pappers { get; } = new List<string>();

        /// <summary>
        /// 当前壁纸
        /// </summary>
        public string CurrentPapper { get; set; }
        /// <summary>
        /// 壁纸最后设置时间
        /// </summary>
        public DateTime LastSetTime { get; set; }

        /// <summary>
        /// 本地存储地址
        /// </summary>
        public string LocalTempImagePath { get; set; }
    }
}
