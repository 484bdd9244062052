/*
 * Sheet number lookup row that carries related descriptive data: the order status and
 * number-and-name pairs for the header branch, delivery branch, ordering branch and supplier.
 */
namespace EVMETOR.ESHOP5.Application.DCM
{
    public class MDVoucherNoDTO
    {
        public string sheet_no { get; set; }
        #region 关联表 辅助信息
        /// <summary>
        /// 订货状态
        /// </summary>
        public string order_status { get; set; }
        /// <summary>
        /// 单头门店号
        /// </summary>
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        /// <summary>
        /// 单头送货门店号
        /// </summary>
        public string d_branch_no { get; set; }
        public string d_branch_name { get; set; }
        /// <summary>
        /// 订货门店
        /// </summary>
        public string branch_no_01 { get; set; }
        public string branch_name_01 { get; set; }
        /// <summary>
        /// 供应商
        /// </summary>
        public string supply_no { get; set; }
        public string supply_name { get; set; }
        #endregion
    }
}
