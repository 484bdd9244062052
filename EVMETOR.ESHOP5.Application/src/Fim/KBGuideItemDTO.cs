using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Core;

namespace EVMETOR.ESHOP5.Application.Fim
{
    /// <summary>
    /// DTO KB调价指导
    /// </summary>
    public class KBGuideItemDTO
    {
        /// <summary>
        ///  行号
        /// </summary> 
        public decimal row_id { get; set; }
        /// <summary>
        ///  单号
        /// </summary> 
        public string voucher_no { get; set; }

        /// <summary>
        ///  供应商编码
        /// </summary> 
        public string supcust_no { get; set; }

        /// <summary>
        ///  门店ID
        /// </summary> 
        public string branch_no { get; set; }

        /// <summary>
        /// 机构名称
        /// </summary>
        public string branch_name { get; set; }

        /// <summary>
        /// 供应商名称
        /// </summary>
        public string supcust_name { get; set; }

        /// <summary>
        ///  商品编码
        /// </summary> 
        public string item_no { get; set; }

        /// <summary>
        /// 修改包装后，重新录入新的商品编码
        /// </summary>
        public string item_subno { get; set; }        

        /// <summary>
        ///  商品名称
        /// </summary> 
        public string item_name { get; set; }

        /// <summary>
        ///  规格
        /// </summary> 
        public string item_size { get; set; }

        /// <summary>
        /// 单位
        /// </summary>
        public string unit_no { get; set; }

        /// <summary>
        /// 原价
        /// </summary>
        public decimal? old_price { get; set; }

        /// <summary>
        /// 新价
        /// </summary>
        public decimal? new_price { get; set; }

        /// <summary>
        /// 差价
        /// </summary>
        public decimal? price_balance { get; set; }

        /// <summary>
        /// 数量
        /// </summary>
        public decimal? kb_qty { get; set; }

        /// <summary>
        /// 差价金额
        /// </summary>
        public decimal? kb_amt { get; set; }

        /// <summary>
        /// 勾选
        /// </summary>
        public bool ck { get; set; }
    }
}
