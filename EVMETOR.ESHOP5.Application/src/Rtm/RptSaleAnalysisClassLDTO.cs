using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Infrastructure;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 销售分析分类汇总表(四级门店分类)数据传输类
    /// </summary>
    public class RptSaleAnalysisClassLDTO : BaseReportDTO
    {
        /// <summary>
        /// 门店编码
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// 门店名称
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// 门店分类编码
        /// </summary>
        public string branch_clsno   { get; set; }

        /// <summary>
        /// 门店分类名称
        /// </summary>
        public string branch_clsname { get; set; }

        /// <summary>
        /// 商品分类编码
        /// </summary>
        public string item_clsno { get; set; }
        /// <summary>
        /// 商品分类名称
        /// </summary>
        public string item_clsname { get; set; }
        /// <summary>
        /// 实际销售数量
        /// </summary>
        public decimal? sale_qty { get; set; }
        /// <summary>
        /// 实际销售金额
        /// </summary>
        public decimal? sale_amt { get; set; }
        /// <summary>
        /// 实际退货数量
        /// </summary>
        public decimal? ret_qty { get; set; }
        /// <summary>
        /// 实际退货金额
        /// </summary>
        public decimal? ret_amt { get; set; }
        /// <summary>
        /// 实际赠送数量
        /// </summary>
        public decimal? giv_qty { get; set; }
        /// <summary>
        /// 实际赠送金额
        /// </summary>
        public decimal? giv_amt { get; set; }
        /// <summary>
        /// 原价销售金额
        /// </summary>
        public decimal? source_amt { get; set; }
        /// <summary>
        /// 优惠金额
        /// </summary>
        public decimal? pre_amt { get; set; }
        /// <summary>
        /// 实际净销售数量
        /// </summary>
        public decimal? sum_qty { get; set; }
        /// <summary>
        /// 实际净发生额
        /// </summary>
        public decimal? sum_amt { get; set; }

        /// <summary>
        /// 不含税金额
        /// </summary>
        public decimal? not_tax_amt { get; set; }

        /// <summary>
        /// 税额
        /// </summary>
        public decimal? tax_amt { get; set; }

    }
}
