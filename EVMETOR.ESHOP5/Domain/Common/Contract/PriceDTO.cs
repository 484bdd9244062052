namespace EVMETOR.ESHOP5.Domain.Common.Contract
{
    /// <summary>
    /// 商品价格
    /// </summary>
    public class PriceDTO
    {
        public string item_no { get; set; }
        public decimal price { get; set; }
        public decimal? purchase_price { get; set; }
        /// <summary>是否平方(按面积计价)商品</summary>
        public bool? is_pf { get; set; }
        public decimal? pf_discount { get; set; }
        public decimal? pf_num { get; set; }
        public decimal? pf_price { get; set; }
        public decimal? pfprice_rate { get; set; }
        public decimal? avg_cost { get; set; }
        public decimal? fixed_rate { get; set; }
        public string price_code { get; set; }
        public string barcode { get; set; }
        public decimal? tax_rate { get; set; }
        public decimal? maxprice { get; set; }
        public decimal? recent_invalid_rate { get; set; }
    }

    /// <summary>
    /// 平方商品的单价
    /// </summary>
    public class PriceDTON
    {
        public string item_no { get; set; }
        public decimal? price { get; set; }
        public decimal? purchase_price { get; set; }
    }

    /// <summary>
    /// 商品自定义属性(pro_code1..6)的名称
    /// </summary>
    public class ProCodeDTO
    {
        public string item_no { get; set; }
        public string pro_code1 { get; set; }
        public string pro_code2 { get; set; }
        public string pro_code3 { get; set; }
        public string pro_code4 { get; set; }
        public string pro_code5 { get; set; }
        public string pro_code6 { get; set; }
    }

    /// <summary>
    /// 单据审核状态(存储过程 pr_get_sheet_status 的结果)
    /// </summary>
    public class AuditTabResult
    {
        public string approve_flag { get; set; }
        public string audit_status { get; set; }
        public string err { get; set; }
    }
}
