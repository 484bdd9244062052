using System;


using Newtonsoft.Json;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Bas
{
    /// <summary>
    /// Flat row for the item report, serialized with Newtonsoft.Json. Flags are strings, not bools:
    /// compare against the literal "0"/"1" values given in the summaries. For vip_acc_flag, empty
    /// or any value other than "1" means no. Price, rate, tax and quantity fields are nullable
    /// decimals, so a missing value stays null rather than 0. Lifted arithmetic then also yields
    /// null: sale_price 10 minus a null price gives null, not 10. Check for null before computing
    /// margins or totals.
    /// </summary>
    public class RptItemQueryDTO : BaseReportDTO
    {

        /// <summary> 商品号 </summary>
        public string item_no { get; set; }
        /// <summary> 商品辅助号 </summary>
        public string item_subno { get; set; }
        /// <summary> 商品名称 </summary>
        public string item_name { get; set; }
        /// <summary> 单位 </summary>
        public string unit_no { get; set; }
        /// <summary> 规格 </summary>
        public string item_size { get; set; }
        /// <summary> 包装规格 </summary>
        public decimal? purchase_spec { get; set; }
        /// <summary> 码洋标志：【0】==原价(售价合计);【1】==现价(进价合计) </summary>
        public string measure_flag { get; set; }
        /// <summary> 扣率 </summary>
        public decimal? return_rate { get; set; }
        /// <summary> 批发扣率 </summary>
        public decimal? return_rate_p { get; set; }
        /// <summary> 进价 </summary>
        public decimal? price { get; set; }
        /// <summary> 成本价 </summary>
        public decimal? scheme_price { get; set; }
        /// <summary> 最低售价 </summary>
        public decimal? sale_min_price { get; set; }
        /// <summary> 售价 </summary>
        public decimal? sale_price { get; set; }
        /// <summary> 基准售价 </summary>
        public decimal? base_price { get; set; }
        /// <summary> MEMBER-PRICE 本店会员价 </summary>
        public decimal? vip_price { get; set; }
        /// <summary> SPCL 定制会员价 </summary>
        public decimal? vip_price2 { get; set; }
        /// <summary> EVEL 活动价 </summary>
        public decimal? vip_price3 { get; set; }
        /// <summary> OFF-LINE 4门店价 </summary>
        public decimal? vip_price4 { get; set; }
        /// <summary> WEB-ABC 虚拟值 </summary>
        public decimal? vip_price5 { get; set; }
        /// <summary> 一级价 </summary>
        public decimal? base_price1 { get; set; }
        /// <summary> 二级价 </summary>
        public decimal? base_price2 { get; set; }
        /// <summary> 三级价 </summary>
        public decimal? base_price3 { get; set; }
        /// <summary> 四级价 </summary>
        public decimal? base_price4 { get; set; }
        /// <summary> 五级价 </summary>
        public decimal? base_price5 { get; set; }
        /// <summary> 六级价 </summary>
        public decimal? base_price6 { get; set; }
        /// <summary> 七级价 </summary>
        public decimal? base_price7 { get; set; }
        /// <summary> 八级价 </summary>
        public decimal? base_price8 { get; set; }
        /// <summary> 备注 </summary>
        public string item_rem { get; set; }
        /// <summary>
        ///供应商名称
        /// </summary>
        public string item_subname { get; set; }
        /// <summary> 类别代码 </summary>
        public string item_clsno { get; set; }
        /// <summary> 类别名称 </summary>
        public string item_clsname { get; set; }
        /// <summary>
        ///商品品牌
        /// </summary>
        public string item_brand { get; set; }
        /// <summary>
        ///商品品牌名称
        /// </summary>
        public string item_brandname { get; set; }
        /// <summary> 主供应商 </summary>
        public string supcust_no { get; set; }
        /// <summary> 主供应商名称 </summary>
        public string supcust_name { get; set; }
        /// <summary> 产地 </summary>
        public string product_area { get; set; }
        /// <summary> 自营、联营标志 </summary>
        public string item_sup_flag { get; set; }
        /// <summary> 在售商品 </summary>
        public string sale_flag { get; set; }
        /// <summary> 组套商品标志：【0】==自身商品;【1】==组套商品 </summary>
        public string combine_sta { get; set; }
        /// <summary> 商品进项税 </summary>
        public decimal? purchase_tax { get; set; }
        /// <summary> 商品销项税 </summary>
        public decimal? sale_tax { get; set; }
        /// <summary> 学生卡积分标志：【1】==计积分;【空或其他】==否 </summary>
        public string vip_acc_flag { get; set; }
        /// <summary> 学生卡积分倍数 </summary>
        public decimal? vip_acc_num { get; set; }
        /// <summary> 是否有库存管理：【0】==无库存;【1】==有库存 </summary>
        public string item_stock { get; set; }
        /// <summary> 是否赠品：1 是 0否 </summary>
        public string en_gift { get; set; }
        /// <summary> 是否改价：1 是 0否 </summary>
        public string change_price { get; set; }
        /// <summary> 是否改扣率：1 是 0否 </summary>
        public string en_dis { get; set; }
        /// <summary> 要货分店价格显示：【*】==全部（包括代销联销分点价格和新商品属性改价分点价格）;【@】==根据参数是否显示联销代销分点价格 </summary>
        public string branch_price { get; set; }
        /// <summary> 自订码1 </summary>
        public string pro_code1 { get; set; }
        /// <summary> 自订码2 </summary>
        public string pro_code2 { get; set; }
        /// <summary> 自订码3 </summary>
        public string pro_code3 { get; set; }
        /// <summary> 自订码4 </summary>
        public string pro_code4 { get; set; }
        /// <summary> 自订码5 </summary>
        public string pro_code5 { get; set; }
        /// <summary> 自订码6 </summary>
        public string pro_code6 { get; set; }
        /// <summary> 制单人 </summary>
        public string build_man { get; set; }
        /// <summary> 制单日期 </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? build_date { get; set; }
        /// <summary> 最后修改人 </summary>
        public string last_modi_man { get; set; }
        /// <summary> 最后修改日期 </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? modify_date { get; set; }
        /// <summary>
        /// Only build_date and modify_date above carry EvmetorDateTimeConverter. Any DateTime
        /// property added later needs the same attribute to serialize the same way.
        /// </summary>
        public string stock_type { get; set; }
        /// <summary> 毛利率 </summary>
        public decimal? gross_profit_rate { get; set; }
        /// <summary> 英文名称 </summary>
        public string item_englishname { get; set; }
        /// <summary> 条码 </summary>
        public string item_barcode { get; set; }
        /// <summary> 颜色 </summary>
        public string color_id { get; set; }
        /// <summary> 尺码 </summary>
        public string size_id { get; set; }
        /// <summary> 颜色名称 </summary>
        public string color_name { get; set; }
        /// <summary> 尺寸 </summary>
        public string size_name { get; set; }
        /// <summary> 年份 </summary>
        public string year_no { get; set; }
        /// <summary> 季节 </summary>
        public string season_no { get; set; }
        /// <summary>
        /// Nothing in this class keeps season_name in step with season_no. Whoever fills the row
        /// must set both.
        /// </summary>
        public string season_name { get; set; }
        /// <summary>
        /// 商品图片
        /// </summary>
        public string item_picture { get; set; }
        /// <summary>
        /// 库存量
        /// </summary>
        public decimal? stock_qty { get; set; }
        /// <summary>
        /// 价格属性名称
        /// </summary>
        public string price_property_name { get; set; }

        /// <summary>
        /// unit_id, unit_name and item_unit sit beside unit_no with no link between them in this
        /// class. Setting one never updates the others.
        /// </summary>
        public string unit_id { get; set; }
        public string unit_name { get; set; }
        public string item_unit { get; set; }
        /// <summary>
        /// Separate from item_rem. Neither property is copied into the other here.
        /// </summary>
        public string memo { get; set; }
    }
}
