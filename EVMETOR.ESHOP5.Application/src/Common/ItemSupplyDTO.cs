namespace EVMETOR.ESHOP5.Application.Common
{
    /// <summary>
    /// 商品供应商DTO
    /// </summary>
    public class ItemSupplyDTO
    {
        /// <summary>
        /// 供应商ID
        /// </summary>
        public string id { get; set; }

        /// <summary>
        /// 供应商名称
        /// </summary>
        public string name { get; set; }

        /// <summary>
        /// 负责人
        /// </summary>
        public string oper_id { get; set; }

        /// <summary>
        /// 父级ID
        /// </summary>
        public string pid { get; set; }


    }
}
