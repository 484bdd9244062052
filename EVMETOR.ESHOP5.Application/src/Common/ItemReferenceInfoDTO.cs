namespace EVMETOR.ESHOP5.Application.Common
{
    /// <summary>
    /// 商品资料查询DTO
    /// </summary>
    public class ItemReferenceInfoDTO
    {
        /// <summary>
        /// 编码
        /// </summary>
        public string item_subno { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string item_rem { get; set; }

        /// <summary>
        /// 商品名称
        /// </summary>
        public string item_name { get; set; }

        /// <summary>
        /// 供应商简称
        /// </summary>
        public string supcust_name { get; set; }

        /// <summary>
        /// 进货周期
        /// </summary>
        public string po_cycle { get; set; }

        /// <summary>
        /// 门店库存
        /// </summary>
        public decimal stock_qty { get; set; }
    }
}
