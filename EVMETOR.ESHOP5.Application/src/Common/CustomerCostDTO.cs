namespace EVMETOR.ESHOP5.Application.Common
{
    /// <summary>
    /// 客户使用费用DTO
    /// </summary>
    public class CustomerCostDTO
    {
        /// <summary>
        /// 费用编码
        /// </summary>
        public string charge_no { get; set; }

        /// <summary>
        /// 费用名称
        /// </summary>
        public string charge_name { get; set; }

        /// <summary>
        /// 费用金额
        /// </summary>
        public decimal? sub_amt { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string remark { get; set; }
    }
}
