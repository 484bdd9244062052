/*
 * Extends the grid column list of the wholesale purchase-sales-stock reports with price, amount
 * and supplier columns, chosen by the logged-in operator's rights. The constructor stores a report
 * flag. DealColumnsWithOperRights first lets the base class adjust the list, then picks orderIndex
 * values for that flag, looks up the operator's price grants and branch, builds candidate column
 * settings and appends a subset of them to the caller's list. A PriceGrantType.Not grant adds a
 * fixed set for each report and ends the method. Otherwise the Specified, Cost and Contain grants
 * each add their own columns independently.
 */
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    /// <summary>
    /// 进销存查询报表表头信息
    /// </summary>
    public class RptWholesaleItemClsQueryItemSummaryGridColumnCtrl : BaseGridColumnCtrl
    {
        /// <summary>
        /// 父类页面对应的flag
        /// </summary>
        string gridFlag;
        /// <summary>
        /// 空构造，子类没有构造函数需要显式声明默认构造函数
        /// </summary>
        public RptWholesaleItemClsQueryItemSummaryGridColumnCtrl()
            : base()
        {

        }
        /// <summary>
        /// 进销存查询表头
        /// </summary>
        /// <param name="gridFlag"></param>
        public RptWholesaleItemClsQueryItemSummaryGridColumnCtrl(string gridFlag)
            : base()
        {
            // With the parameterless constructor gridFlag stays null: no flag case matches, the
            // default orderIndex values stay, no supplier column is added, and only the Cost grant
            // adds columns.
            this.gridFlag = gridFlag;
        }

        /// <summary>
        /// 根据用户权限调整列
        /// </summary>
        /// <param name="operId">登录用户编号</param>
        /// <param name="cols">检验对象</param>
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // The base adjustments run on cols first. Every column below is appended afterwards,
            // so base processing never sees them.
            base.DealColumnsWithOperRights(operId, cols);
            //排序序列
            int orderSeq = 19;
            // These defaults stand when no case changes them. For example, an unknown flag puts
            // sale_total_price at 7, sml_sub_amt at 9, sub_amt at 13, return_amt and valid_price
            // at 15, send_amt and sale_price at 18, cost_amt at 19 and avg_amt at 20.
            int aa = 9;
            int bb = 13;
            int cc = 15;
            int dd = 18;
            int ff = 15;
            int gg = 18;
            int hh = 20;
            int jj = 7;

            // The Cls, Brand, Sheet and Season summary cases assign the same numbers as the
            // defaults, so only ItemSummary and Detail change the order.
            switch (gridFlag)
            {
                case "RptWholesaleItemClsQueryItemSummary":
                    // For the item summary, sale_price takes index 7, the same as sale_total_price
                    // (jj), while the amount columns keep 9 to 20.
                    gg = 7;
                    orderSeq = 19;
                    aa = 9;
                    bb = 13;
                    cc = 15;
                    dd = 18;
                    hh = 20;
                    break;
                case "RptWholesaleItemClsQueryClsSummary":
                    orderSeq = 19;
                    aa = 9;
                    bb = 13;
                    cc = 15;
                    dd = 18;
                    hh = 20;
                    break;
                case "RptWholesaleItemClsQueryBrandSummary":
                    orderSeq = 19;
                    aa = 9;
                    bb = 13;
                    cc = 15;
                    dd = 18;
                    hh = 20;
                    break;
                case "RptWholesaleItemClsQuerySheetSummary":
                    orderSeq = 19;
                    aa = 9;
                    bb = 13;
                    cc = 15;
                    dd = 18;
                    hh = 20;
                    break;
                case "RptWholesaleItemClsQueryDetail":
                    // Detail trace: valid_price 15, sale_price 18, sub_amt 22, send_amt 26,
                    // cost_amt 27 and avg_amt 28. aa and cc are not reassigned and stay 9 and 15,
                    // but no branch below adds sml_sub_amt or return_amt for this report.
                    ff = 15;
                    gg = 18;
                    bb = 22;
                    dd = 26;
                    orderSeq = 27;
                    hh = 28;
                    break;
                case "RptWholesaleItemClsQuerySeasonSummary":
                    orderSeq = 19;
                    aa = 9;
                    bb = 13;
                    cc = 15;
                    dd = 18;
                    hh = 20;
                    break;
            }

            OperGrantService service = new OperGrantService();
            // Grants come back as a list and are each tested with Contains, so an operator holding
            // several grant types gets the union of their columns. The exception is Not, which
            // returns before the others are checked.
            List<PriceGrantType> result = service.GetPriceRights(operId);
            BranchService branchService = new BranchService();
            OperService operService = new OperService();
            t_sys_operator oper = operService.GetOperator(operId);
            // Operator id 1001 gets branch 0000 directly. Every other operator uses the branch_no
            // of the record read just above.
            string loginBranch = operId == "1001" ? "0000" : oper.branch_no;

            //自构造对象-主供应商
            t_sys_grid_column_setting main_suop = new t_sys_grid_column_setting
            {
                flag = this.gridFlag,
                field = "main_supcust",
                title = "主供应商",
                width = 120,
                align = "left",
                halign = "center",
                formatter = "",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 22,
                operId = ""
            };
            //自构造对象-小计金额
            t_sys_grid_column_setting sml_sub_amt = new t_sys_grid_column_setting
            {
                flag = this.gridFlag,
                field = "sml_sub_amt",
                title = "小计金额",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = aa,
                operId = ""
            };
            //自构造对象-销售金额
            t_sys_grid_column_setting sub_amt = new t_sys_grid_column_setting
            {
                flag = this.gridFlag,
                field = "sub_amt",
                title = "销售金额",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = bb,
                operId = ""
            };
            //自构造对象-退货金额
            t_sys_grid_column_setting return_amt = new t_sys_grid_column_setting
            {
                flag = this.gridFlag,
                field = "return_amt",
                title = "退货金额",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = cc,
                operId = ""
            };
            //自构造对象-赠送金额
            t_sys_grid_column_setting send_amt = new t_sys_grid_column_setting
            {
                flag = this.gridFlag,
                field = "send_amt",
                title = "赠送金额",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "1",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = dd,
                operId = ""
            };
            //自构造对象-成本金额
            t_sys_grid_column_setting cost_amt = new t_sys_grid_column_setting
            {
                flag = this.gridFlag,
                field = "cost_amt",
                title = "成本金额",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = orderSeq,
                operId = ""
            };
            //自构造对象-毛利
            t_sys_grid_column_setting avg_amt = new t_sys_grid_column_setting
            {
                flag = this.gridFlag,
                field = "avg_amt",
                title = "毛利",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = hh,
                operId = ""
            };
            //批发单价
            t_sys_grid_column_setting valid_price = new t_sys_grid_column_setting
            {
                flag = this.gridFlag,
                field = "valid_price",
                title = "批发价",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = ff,
                operId = ""
            };
            //零售单价
            t_sys_grid_column_setting sale_price = new t_sys_grid_column_setting
            {
                flag = this.gridFlag,
                field = "sale_price",
                title = "零售价",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = gg,
                operId = ""
            };
            //售价金额
            t_sys_grid_column_setting sale_total_price = new t_sys_grid_column_setting
            {
                flag = this.gridFlag,
                field = "sale_total_price",
                title = "售价金额",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = jj,
                operId = ""
            };

            // The settings above are built fresh on each call, all with flag set to this.gridFlag
            // and an empty operId. Only the ones added below reach cols, depending on the flag and
            // the price grants.
            if (gridFlag == "RptWholesaleItemClsQueryItemSummary")
            {
                // Branch 0000 shows the supplier column without calling GetIsSupVisible. Any other
                // branch needs that call to return the string "1".
                if (loginBranch == "0000" || branchService.GetIsSupVisible(loginBranch) == "1")
                {
                    cols.Add(main_suop);
                }
            }
            //批发单价权限
            //1，不含进销确认单金额
            if (result.Contains(PriceGrantType.Not))
            {
                // RptWholesaleItemClsQuerySeasonSummary and unknown flags match no case here and
                // get no price or amount columns from this branch.
                switch (gridFlag)
                {
                    case "RptWholesaleItemClsQueryItemSummary":// 商品汇总表
                        cols.Add(sale_price);
                        cols.Add(sale_total_price);
                        cols.Add(cost_amt);
                        cols.Add(sml_sub_amt);
                        cols.Add(sub_amt);
                        cols.Add(return_amt);
                        cols.Add(avg_amt);
                        break;
                    case "RptWholesaleItemClsQueryClsSummary":// 商品分类汇总表
                    case "RptWholesaleItemClsQueryBrandSummary":// 品牌汇总表
                    case "RptWholesaleItemClsQuerySheetSummary":// 单据汇总表
                        cols.Add(cost_amt);
                        cols.Add(sml_sub_amt);
                        cols.Add(sub_amt);
                        cols.Add(return_amt);
                        cols.Add(avg_amt);
                        break;
                    case "RptWholesaleItemClsQueryDetail": // 进销存明细表
                        cols.Add(valid_price);
                        cols.Add(sale_price);
                        cols.Add(sub_amt);
                        cols.Add(cost_amt);
                        cols.Add(avg_amt);
                        break;
                }
                // Returning here means Not overrides Specified, Cost and Contain, even when the
                // grant list holds them too.
                return;
            }


            //2，进销确认单金额金额单价查看权限
            if (result.Contains(PriceGrantType.Specified))
            {
                // Both Specified cases add sale_price with orderIndex gg, which is 7 for the item
                // summary and 18 for the detail report.
                if (gridFlag == "RptWholesaleItemClsQueryDetail") // 进销存明细表
                {
                    cols.Add(sale_price);
                }
                if (gridFlag == "RptWholesaleItemClsQueryItemSummary") // 商品汇总表
                {
                    cols.Add(sale_price);
                    cols.Add(sale_total_price);
                }
            }

            //商品成本查看权限
            if (result.Contains(PriceGrantType.Cost))
            {
                // This block ignores gridFlag, so cost and gross profit columns are added for
                // every report, including the season summary and a null flag.
                cols.Add(cost_amt);
                cols.Add(avg_amt);
            }


            // 含进销确认单金额
            if (result.Contains(PriceGrantType.Contain))
            {
                // The season summary has no case here, so Contain adds nothing for it.
                switch (gridFlag)
                {
                    case "RptWholesaleItemClsQueryItemSummary":// 商品汇总表
                    case "RptWholesaleItemClsQueryClsSummary":// 商品分类汇总表
                    case "RptWholesaleItemClsQueryBrandSummary":// 品牌汇总表
                    case "RptWholesaleItemClsQuerySheetSummary":// 单据汇总表
                        cols.Add(sml_sub_amt);
                        cols.Add(sub_amt);
                        cols.Add(return_amt);
                        break;
                    case "RptWholesaleItemClsQueryDetail": // 进销存明细表
                        // The detail report gets the wholesale unit price and sales amount under
                        // Contain, but not the subtotal or return amounts that the summary reports
                        // receive.
                        cols.Add(valid_price);
                        cols.Add(sub_amt);
                        break;

                }
            }
        }
    }
}
