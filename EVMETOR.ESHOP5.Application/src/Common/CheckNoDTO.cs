namespace EVMETOR.ESHOP5.Application.Common
{
    /// <summary>
    /// 盘点单DTO
    /// </summary>
    public class CheckNoDTO
    {
        /// <summary>
        /// 盘点单号
        /// </summary>
        public string sheet_no { get; set; }

        /// <summary>
        /// 盘点仓位
        /// </summary>
        public string branch_no { get; set; }

        /// <summary>
        /// 盘点仓位
        /// </summary>
        public string branch_name { get; set; }

        /// <summary>
        /// 盘点方式
        /// </summary>
        public string oper_range { get; set; }

        /// <summary>
        /// 盘点类别
        /// </summary>
        public string check_cls { get; set; }
    }
}
