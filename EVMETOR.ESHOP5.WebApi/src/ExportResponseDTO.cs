namespace EVMETOR.ESHOP5.WebApi
{
    /// <summary>
    /// Tracks an export job; progress is index out of total, for example index 50 of total 200 is a
    /// quarter done.
    /// </summary>
    public class ExportResponseDTO : BaseResponseDTO
    {
        /// <summary>
        /// 下载任务ID
        /// </summary>
        public string id { get; set; }

        /// <summary>
        /// 导出的数据类型
        /// </summary>
        public string dataType { get; set; }

        /// <summary>
        /// 任务状态.0:进行中;1:已完成
        /// </summary>
        public int state { get; set; }

        /// <summary>
        /// 总量
        /// </summary>
        public int total { get; set; }

        /// <summary>
        /// 当前进度
        /// </summary>
        public int index { get; set; }

        /// <summary>
        /// 文件路径
        /// </summary>
        public string filePath { get; set; }
    }
}
