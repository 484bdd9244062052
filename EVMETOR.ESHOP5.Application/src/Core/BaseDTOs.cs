using System;
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.Core
{
    /// <summary>
    /// 报表行基类：rn 为查询时的行号（ROW_NUMBER），level 为合计层级（0 为总合计行）
    /// </summary>
    public class BaseReportDTO
    {
        public long rn { get; set; }
        public int level { get; set; }
    }

    /// <summary>
    /// 手机报表行基类
    /// </summary>
    public class BasePhoneReportDTO
    {
        public long rn { get; set; }
        public int level { get; set; }
    }

    /// <summary>
    /// 档案/资料类 DTO 基类
    /// </summary>
    public class BaseEntityDTO
    {
        /// <summary>前台行标记</summary>
        public string tag_text { get; set; }
    }

    /// <summary>
    /// 图表数据基类
    /// </summary>
    public class BaseChartDTO
    {
        public string name { get; set; }
    }

    /// <summary>
    /// 分类图表：每个分类一组值
    /// </summary>
    public class BaseChartWithCategoryDTO : BaseChartDTO
    {
        public BaseChartWithCategoryDTO()
        {
            value = new List<decimal>();
        }
        public List<decimal> value { get; set; }
    }

    /// <summary>
    /// 非分类图表（小数值）
    /// </summary>
    public class BaseChartWithNotCategoryDecDTO : BaseChartDTO
    {
        public decimal value { get; set; }
    }

    /// <summary>
    /// 非分类图表（整数值）
    /// </summary>
    public class BaseChartWithNotCategoryIntDTO : BaseChartDTO
    {
        public int value { get; set; }
    }

    /// <summary>
    /// 单据主表 DTO 基类
    /// </summary>
    public class BaseSheetMasterDTO
    {
        public string sheet_no { get; set; }
        public string oper_id { get; set; }
        public string oper_name { get; set; }
        public DateTime? oper_date { get; set; }
        public string memo { get; set; }
        public decimal? sheet_amt { get; set; }
        public decimal? print_num { get; set; }
        public string branch_flag { get; set; }
        public string modify_name { get; set; }
        public byte[] time_stamp { get; set; }
    }

    /// <summary>
    /// 单据明细 DTO 基类
    /// </summary>
    public class BaseSheetDetailDTO
    {
        public string sheet_no { get; set; }
        public decimal flow_id { get; set; }
        public int? row_id { get; set; }
    }

    /// <summary>
    /// 业务单据主表 DTO 基类（带审核信息）
    /// </summary>
    public class BaseBusinessMasterDTO : BaseSheetMasterDTO
    {
        public DateTime? work_date { get; set; }
        public string confirm_man { get; set; }
        public string confirm_manName { get; set; }
        public bool isApproved { get; set; }
        public string modify_id { get; set; }
        public DateTime? modify_date { get; set; }
    }

    /// <summary>
    /// 业务单据明细 DTO 基类（商品行）
    /// </summary>
    public class BaseBusinessDetailDTO : BaseSheetDetailDTO
    {
        public string item_no { get; set; }
        public string item_subno { get; set; }
        public string item_name { get; set; }
        public string item_size { get; set; }
        public string unit_no { get; set; }
        public string item_barcode { get; set; }
        public string item_supcust { get; set; }
        public string item_rem { get; set; }
        public string combine_sta { get; set; }
        public string pro_code1 { get; set; }
        public string pro_code2 { get; set; }
        public string pro_code3 { get; set; }
        public string pro_code4 { get; set; }
        public string pro_code5 { get; set; }
        public string pro_code6 { get; set; }
        public decimal? spec { get; set; }
        public decimal? large_qty { get; set; }
        public decimal? real_qty { get; set; }
        public decimal? price { get; set; }
        public decimal? item_price { get; set; }
        public decimal? cost_price { get; set; }
        public decimal? sub_amt { get; set; }
        public decimal? tax { get; set; }
        public decimal? tax_amt { get; set; }
        public string memo { get; set; }
    }

    /// <summary>
    /// 服装业务单据明细 DTO 基类（颜色、尺码、面料、里料）
    /// </summary>
    public class BaseFSBusinessDetailDTO : BaseBusinessDetailDTO
    {
        public string color_id { get; set; }
        public string color_name { get; set; }
        public string size_id { get; set; }
        public string size_name { get; set; }
        public string fabric_no { get; set; }
        public string fabric_name { get; set; }
        public string lining_no { get; set; }
        public string lining_name { get; set; }
        public string item_picture { get; set; }
        /// <summary>条码格式（查凭证明细时只取 "2"）</summary>
        public string barcode_format { get; set; }
        /// <summary>件数</summary>
        public decimal? num1 { get; set; }
        public int? sort_no { get; set; }
        /// <summary>本店库存</summary>
        public decimal? my_stock { get; set; }
        /// <summary>对方门店库存</summary>
        public decimal? other_stock { get; set; }
    }

    /// <summary>
    /// 选择商品时的商品 DTO 基类
    /// </summary>
    public class BaseItemDTO
    {
        public string item_no { get; set; }
        public string item_subno { get; set; }
        public string item_name { get; set; }
        public string item_size { get; set; }
        public string unit_no { get; set; }
        public string item_barcode { get; set; }
        public string item_supcust { get; set; }
        public string main_supcust { get; set; }
        public string item_rem { get; set; }
        public string item_brand { get; set; }
        public string item_brandname { get; set; }
        public string item_clsno { get; set; }
        public string item_clsname { get; set; }
        public string stock_type { get; set; }
        public string combine_sta { get; set; }
        public string product_area { get; set; }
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
        public string item_picture { get; set; }
        public string place_no { get; set; }
        public string place_name { get; set; }
        public decimal? spec { get; set; }
        public decimal? purchase_spec { get; set; }
        public decimal? valid_days { get; set; }
        public decimal? large_qty { get; set; }
        public decimal? real_qty { get; set; }
        public decimal? send_qty { get; set; }
        public decimal? stock_qty { get; set; }
        /// <summary>条码库存（扫描录入时为 stock_qty）</summary>
        public decimal? bstock_qty { get; set; }
        public decimal? price { get; set; }
        public decimal? item_price { get; set; }
        public decimal? valid_price { get; set; }
        public decimal? cost_price { get; set; }
        public decimal? sub_amt { get; set; }
        public decimal? tax { get; set; }
        public decimal? tax_amt { get; set; }
        public decimal? sale_total { get; set; }
        public decimal? avg_rate { get; set; }
        public int? sort_no { get; set; }
    }

    /// <summary>
    /// 单据中按条码录入的数量
    /// </summary>
    public class BaseBarcodeQtyDTO
    {
        public string item_no { get; set; }
        public string item_barcode { get; set; }
        public decimal? qty { get; set; }
    }
}
