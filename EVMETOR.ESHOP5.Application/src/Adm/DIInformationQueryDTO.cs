namespace EVMETOR.ESHOP5.Application.Adm
{
    /// <summary>
    /// One row per transfer sheet; the branch names come from fn_get_branch_name, and
    /// order_statusName is the text label mapped in SQL.
    /// </summary>
    public class DIInformationQueryDTO : Application.Core.BaseReportDTO
    {
        /// <summary>
        /// 纪录编号
        /// </summary>
        public string sheet_no { get; set; }

        /// <summary>
        /// 单据状态
        /// </summary>
        public string order_statusName { get; set; }

        /// <summary>
        /// 发出分店
        /// </summary>
        public string outBranchName { get; set; }

        /// <summary>
        /// 接收分店
        /// </summary>
        public string inBranchName { get; set; }
    }
}
