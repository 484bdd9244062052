using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.Core
{
    /// <summary>
    /// 按商品编号去重后的商品（商品档案加条码、颜色尺码、库存与价格）
    /// </summary>
    public class DistinctInnerItemInfo
    {
        public string item_no { get; set; }
        public string item_subno { get; set; }
        public string item_name { get; set; }
        public string item_size { get; set; }
        public string unit_no { get; set; }
        public string item_barcode { get; set; }
        public string item_clsno { get; set; }
        public string item_clsname { get; set; }
        public string item_brand { get; set; }
        public string item_brandname { get; set; }
        public string item_supcust { get; set; }
        public string main_supcust { get; set; }
        public string item_rem { get; set; }
        public string item_picture { get; set; }
        /// <summary>商品类型：1 捆绑、P 拆分 等</summary>
        public string combine_sta { get; set; }
        /// <summary>销售标志：2 淘汰，3 停购</summary>
        public string sale_flag { get; set; }
        /// <summary>是否管理库存：1 是</summary>
        public string item_stock { get; set; }
        /// <summary>状态：1 正常</summary>
        public string status { get; set; }
        public string try_flag { get; set; }
        public string stock_type { get; set; }
        public string item_sup_flag { get; set; }
        public string product_area { get; set; }
        public string item_no_type { get; set; }
        public string branch_no { get; set; }
        public string pro_code1 { get; set; }
        public string pro_code2 { get; set; }
        public string pro_code3 { get; set; }
        public string pro_code4 { get; set; }
        public string pro_code5 { get; set; }
        public string pro_code6 { get; set; }
        public string pro_code7 { get; set; }
        public string pro_code8 { get; set; }
        public string pro_code9 { get; set; }
        public string color_id { get; set; }
        public string color_name { get; set; }
        public string size_id { get; set; }
        public string size_name { get; set; }
        public string fabric_no { get; set; }
        public string fabric_name { get; set; }
        public string lining_no { get; set; }
        public string lining_name { get; set; }
        public string place_no { get; set; }
        public string place_name { get; set; }
        public string sup_name { get; set; }
        public decimal? purchase_spec { get; set; }
        public decimal? shipment_spec { get; set; }
        public decimal? purchase_tax { get; set; }
        public decimal? sale_tax { get; set; }
        public decimal? valid_days { get; set; }
        public int? package_ratio { get; set; }
        public short? not_sale_days { get; set; }
        /// <summary>参考进价</summary>
        public decimal? price { get; set; }
        public decimal? item_price { get; set; }
        public decimal? sale_price { get; set; }
        public decimal? base_price { get; set; }
        public decimal? base_price1 { get; set; }
        public decimal? base_price2 { get; set; }
        public decimal? base_price3 { get; set; }
        public decimal? base_price4 { get; set; }
        public decimal? base_price5 { get; set; }
        public decimal? base_price6 { get; set; }
        public decimal? base_price7 { get; set; }
        public decimal? base_price8 { get; set; }
        public decimal? vip_price { get; set; }
        public decimal? vip_price2 { get; set; }
        public decimal? vip_price3 { get; set; }
        public decimal? vip_price4 { get; set; }
        public decimal? vip_price5 { get; set; }
        public decimal? scheme_price { get; set; }
        public decimal? valid_price { get; set; }
        public decimal? cost_price { get; set; }
        public decimal? avg_cost { get; set; }
        public decimal? orgi_price { get; set; }
        public decimal? pf_price { get; set; }
        public decimal? stock_qty { get; set; }
        public decimal? cr_stock_qty { get; set; }
        public decimal? qty { get; set; }
        public decimal? real_qty { get; set; }
        public decimal? num1 { get; set; }
        public decimal? total_amt { get; set; }
        public decimal? money { get; set; }
        public string branch_price { get; set; }
        public string barcode { get; set; }
        public string price_code { get; set; }
        public string supply_no1 { get; set; }
        public string supply_no2 { get; set; }
        public string supply_no3 { get; set; }
        /// <summary>是否按面积计价商品</summary>
        public bool? is_pf { get; set; }
        public decimal? pf_num { get; set; }
        public decimal? pf_qty { get; set; }
        public decimal? pf_discount { get; set; }
        public decimal? pf_purchase_price { get; set; }
        public decimal? pf_avg_cost { get; set; }
        public decimal? uprice { get; set; }
        public decimal? uprice_rate { get; set; }
        public decimal? unit_price { get; set; }
        public decimal? purchase_price { get; set; }
        public decimal? invalid_purchase_price { get; set; }
        public decimal? retail_price { get; set; }
        public decimal? origin_price { get; set; }
        public decimal? old_price { get; set; }
        public decimal? maxprice { get; set; }
        public decimal? fixed_rate { get; set; }
        public decimal? in_tax_rate { get; set; }
        public decimal? recent_invalid_rate { get; set; }
        public decimal? discount { get; set; }
        public decimal? sale_amt { get; set; }
        public decimal? sub_amt { get; set; }
        public decimal? orgi_amt { get; set; }
        public decimal? cost_amt { get; set; }
        public decimal? fre_amt { get; set; }
        public System.DateTime? no_cl_start_date { get; set; }
        public System.DateTime? no_cl_end_date { get; set; }
    }

    /// <summary>
    /// 单据录入时查询到的商品（同一商品可有多行，如各条码）
    /// </summary>
    public class InnerItemInfo : DistinctInnerItemInfo
    {
        /// <summary>商品编号（同 item_no）</summary>
        public string ItemNo { get { return item_no; } set { item_no = value; } }
        /// <summary>主供应商（同 main_supcust）</summary>
        public string SupplyNo { get { return main_supcust; } set { main_supcust = value; } }
        public string SupplierNo { get { return main_supcust; } set { main_supcust = value; } }
        /// <summary>商品编号类型（同 item_no_type）</summary>
        public string ItemNoType { get { return item_no_type; } set { item_no_type = value; } }
        public string FilterItemNO { get { return item_no_type; } set { item_no_type = value; } }
        public string last_flag_new { get { return item_no_type; } set { item_no_type = value; } }

        /// <summary>逐成员复制（缓存中的对象不被调用方改动）</summary>
        public object Clone()
        {
            return MemberwiseClone();
        }
    }

    /// <summary>
    /// 按商品编号比较
    /// </summary>
    public class InnerItemInfoComparer : IEqualityComparer<DistinctInnerItemInfo>
    {
        public bool Equals(DistinctInnerItemInfo x, DistinctInnerItemInfo y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }
            return x != null && y != null && x.item_no == y.item_no;
        }

        public int GetHashCode(DistinctInnerItemInfo obj)
        {
            return obj == null || obj.item_no == null ? 0 : obj.item_no.GetHashCode();
        }
    }
}
