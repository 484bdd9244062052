namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 可分配的营业员
    /// </summary>
    public class VipAllocationSalesmanDTO
    {
        /// <summary>
        /// 营业员编号
        /// </summary>
        public string sale_id { get; set; }

        /// <summary>
        /// 营业员名称
        /// </summary>
        public string sale_name { get; set; }

        /// <summary>
        /// 所属分店
        /// </summary>
        public string branch_no { get; set; }

        /// <summary>
        /// 分店名称，ALL 为"所有分店"
        /// </summary>
        public string branch_name { get; set; }
    }
}
