using System;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Bas
{
    /// <summary>
    /// Row shape of the price-change difference report. The diff* and stock_qty names must match
    /// the aliases in GetSumSqlString for the totals row to fill them.
    /// </summary>
    public class RptPriceChangeDiffQueryDTO : BaseReportDTO
    {
        /// <summary>
        /// 业务单号
        /// </summary>
        public string sheet_no { get; set; }
        /// <summary>
        /// 门店编号
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// 有效标志
        /// </summary>
        public string valid_flag { get; set; }
        /// <summary>
        /// 业务日期
        /// </summary>
        public DateTime? oper_date { get; set; }
        /// <summary>
        /// 货号
        /// </summary>
        public string item_no { get; set; }
        /// <summary>
        /// 品名
        /// </summary>
        public string item_name { get; set; }
        /// <summary>
        /// 品名简称
        /// </summary>
        public string item_subno { get; set; }
        /// <summary>
        /// 单位
        /// </summary>
        public string unit_no { get; set; }
        /// <summary>
        /// 规格
        /// </summary>
        public string item_size { get; set; }
        /// <summary>
        /// 部类编号
        /// </summary>
        public string item_clsno { get; set; }
        /// <summary>
        /// 分店名称
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// 库存量
        /// </summary>
        public decimal? stock_qty { get; set; }
        /// <summary>
        /// 原进价
        /// </summary>
        public decimal? old_price { get; set; }
        /// <summary>
        /// 新进价
        /// </summary>
        public decimal? new_price { get; set; }
        /// <summary>
        /// 进价差额
        /// </summary>
        public decimal? diffprice { get; set; }
        /// <summary>
        /// 原零售价
        /// </summary>
        public decimal? old_saleprice { get; set; }
        /// <summary>
        /// 新零售价
        /// </summary>
        public decimal? new_saleprice { get; set; }
        /// <summary>
        /// 零售价差额
        /// </summary>
        public decimal? diffsaleprice { get; set; }
        /// <summary>
        /// 原批发价
        /// </summary>
        public decimal? old_baseprice { get; set; }
        /// <summary>
        /// 新批发价
        /// </summary>
        public decimal? new_baseprice { get; set; }
        /// <summary>
        /// 批发价差额
        /// </summary>
        public decimal? diffbaseprice { get; set; }
        /// <summary>
        /// 原VIP价
        /// </summary>
        public decimal? old_vipprice { get; set; }
        /// <summary>
        /// 新VIP价
        /// </summary>
        public decimal? new_vipprice { get; set; }
        /// <summary>
        /// VIP价差额
        /// </summary>
        public decimal? diffvipprice { get; set; }
        /// <summary>
        /// 原配送价
        /// </summary>
        public decimal? old_schemeprice { get; set; }
        /// <summary>
        /// 新配送价
        /// </summary>
        public decimal? new_schemeprice { get; set; }
        /// <summary>
        /// 配送价价差额
        /// </summary>
        public decimal? diffschemeprice { get; set; }
    }
}
