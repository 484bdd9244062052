/*
 * Holds one row of a sales profit report, grouped by store class, store, item class at three
 * levels and sale way, and controls which money columns its grid shows. After the base column
 * handling runs, RptProfitAnalysisClassSaleGridColumnCtrl builds a sales amount column and a cost
 * column. It appends them to the caller's list depending on the operator's price rights. An
 * operator with none of the checked rights gets neither column.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel.DataAnnotations.Schema;
using alignAttr = EVMETOR.ESHOP5.Common.GridAlignType;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// Quantity and amount fields are nullable decimals, so a row may leave any of them unset.
    /// </summary>
    public class RptProfitAnalysisClassSaleDTO : Core.BaseReportDTO
    {
        /// <summary>
        /// 门店大类代码
        /// </summary>
        public string branch_clsno { get; set; }
        /// <summary>
        /// 门店大类名称
        /// </summary>
        public string branch_clsname { get; set; }
        /// <summary>
        /// 门店编码
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// 门店名称
        /// </summary>
        public string branch_name { get; set; }

        /// <summary>
        /// 大类
        /// </summary>
        public string item_bigclsno { get; set; }
        /// <summary>
        /// 大类名称
        /// </summary>
        public string item_bigclsname { get; set; }
        /// <summary>
        /// 中类
        /// </summary>
        public string item_midclsno { get; set; }
        /// <summary>
        /// 中类名称
        /// </summary>
        public string item_midclsname { get; set; }
        /// <summary>
        /// 小类
        /// </summary>
        public string item_clsno { get; set; }
        /// <summary>
        /// 小类名称
        /// </summary>
        public string item_clsname { get; set; }

        /// <summary>
        /// 销售方式
        /// </summary>
        public string sale_way { get; set; }

        /// <summary>
        /// 销售数量
        /// </summary>
        public decimal? so_qty { get; set; }
        /// <summary>
        /// 销售金额
        /// </summary>
        public decimal? so_amt { get; set; }
        /// <summary>
        /// POS退货数量
        /// </summary>
        public decimal? pos_ret_qty { get; set; }
        /// <summary>
        /// POS退货金额
        /// </summary>
        public decimal? pos_ret_amt { get; set; }        
        /// <summary>
        /// POS赠送数量
        /// </summary>
        public decimal? pos_send_qty { get; set; }        
        /// <summary>
        /// POS赠送金额
        /// </summary>
        public decimal? pos_send_amt { get; set; }              
        /// <summary>
        /// 销售成本
        /// </summary>
        public decimal? avg_cost_amt { get; set; }
        /// <summary>
        /// 销售毛利
        /// </summary>
        public decimal? avg_profit_amt { get; set; }        
        /// <summary>
        /// 毛利率
        /// </summary>
        public decimal? profit_rate { get; set; }
    }

    /// <summary>
	/// 销售毛利分析(大类-销售属性)，毛利率根据字典设置显隐藏功能
	/// </summary>
    public class RptProfitAnalysisClassSaleGridColumnCtrl : BaseGridColumnCtrl
    {
        /// <summary>
        /// 整理可用的所有栏位
        /// </summary>
        /// <param name="operId"></param>
        /// <param name="cols"></param>
        public override void DealColumnsWithOperRights(string operId, List<Entity.t_sys_grid_column_setting> cols)
        {
            // The base handling runs first on the same list, and the money columns are appended
            // after it, so they end up at the end of cols.
            base.DealColumnsWithOperRights(operId, cols);

            Domain.Admin.Implement.OperGrantService operServ = new Domain.Admin.Implement.OperGrantService();
            // The flag is copied from cols[0], so cols must still hold at least one entry after
            // the base call; an empty list throws ArgumentOutOfRangeException here, before any
            // rights are checked. orderIndex 12 places this column just before the cost column,
            // which uses 13.
            Entity.t_sys_grid_column_setting grossAmt = new Entity.t_sys_grid_column_setting()
            {
                flag = cols[0].flag,
                field = "so_amt",
                title = "销售金额",
                width = 79,
                align = alignAttr.right.ToString(),
                halign = alignAttr.center.ToString(),
                formatter = "amount",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 12,
                operId = "",
            };
            // The cost column uses the same width, alignment and amount formatter as the sales
            // amount column. It differs only in field, title and orderIndex.
            Entity.t_sys_grid_column_setting costAmt = new Entity.t_sys_grid_column_setting()
            {
                flag = cols[0].flag,
                field = "avg_cost_amt",
                title = "销售成本",
                width = 79,
                align = alignAttr.right.ToString(),
                halign = alignAttr.center.ToString(),
                formatter = "amount",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 13,
                operId = "",
            };
            // The right codes are only tested for membership. Their order and any other codes in
            // the result do not matter.
            var rights = operServ.GetPriceRights(operId);
            // G0 adds both columns and returns at once. This keeps the G3 and G2 checks below from
            // adding the same column objects a second time.
            if (rights.Contains(Domain.Admin.Contract.PriceGrantType.G0))
            {
                cols.Add(grossAmt);
                cols.Add(costAmt);
                return;
            }
            // G3 and G2 are checked independently. An operator holding both, but not G0, gets both
            // columns, with the sales amount column appended first.
            if (rights.Contains(Domain.Admin.Contract.PriceGrantType.G3))
            {
                cols.Add(grossAmt);
            }
            if (rights.Contains(Domain.Admin.Contract.PriceGrantType.G2))
            {
                cols.Add(costAmt);
            }
        }
    }
}
