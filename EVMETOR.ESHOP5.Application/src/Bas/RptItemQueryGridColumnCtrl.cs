/*
 * Decides which price and supplier columns the item query grid shows for one operator, and appends
 * them to the caller's column list in place. After the base class has handled the list, it
 * resolves the operator's branch, reads the operator's price rights and builds a fixed set of
 * price column settings. The ALL right appends every one of them; otherwise each right appends
 * only its own columns. addColumn may then append eight numbered wholesale price columns, ordered
 * after the highest existing orderIndex, and addSupcustCols appends the supplier number and name
 * columns. The helpers only ever add to the list, so the order of the calls sets the order of the
 * appended entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
namespace EVMETOR.ESHOP5.Application.Bas
{
    /// <summary>
    /// Grid column handler for the RptItemQuery grid; its single override extends the inherited
    /// rights handling with price and supplier columns.
    /// </summary>
    public class RptItemQueryGridColumnCtrl : BaseGridColumnCtrl
    {
        /// <summary>
        /// Mutates cols directly. Every column added here carries the flag RptItemQuery, and the
        /// two private helpers are reached only through this method.
        /// </summary>
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // The inherited rights handling runs before any price column is appended, and nothing
            // below removes what it leaves in cols.
            base.DealColumnsWithOperRights(operId, cols);
            var bll = new BranchService();
            var bllOper = new OperService();
            var op = bllOper.GetOperator(operId);
            // Operator 1001 is given branch 0000 without reading op, so op is dereferenced only
            // for other operators. branchNo feeds both the branch lookup and the supplier-column
            // check at the end.
            string branchNo = operId == "1001"?"0000":op.branch_no;
            var branchInfo = bll.GetBranchInfo(branchNo);

            var service = new OperGrantService();
            //这个就是需要个价格的列
            t_sys_grid_column_setting tColP1 = new t_sys_grid_column_setting { flag = "RptItemQuery", field = "price", title = "进货价", width = 86, align = "right", halign = "center", formatter = "price", editor = "", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 9, operId = "" };
            // All settings are built up front whether or not a right uses them. orderIndex runs
            // from 9 to 18 across the price columns and is 20 for the rate, and addColumn reads
            // these values to number its own columns.
            t_sys_grid_column_setting tColP2 = new t_sys_grid_column_setting { flag = "RptItemQuery", field = "scheme_price", title = "配送价", width = 86, align = "right", halign = "center", formatter = "price", editor = "", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 10, operId = "" };
            t_sys_grid_column_setting tColP3 = new t_sys_grid_column_setting { flag = "RptItemQuery", field = "sale_min_price", title = "最低限价", width = 79, align = "right", halign = "center", formatter = "price", editor = "", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 11, operId = "" };
            t_sys_grid_column_setting tColP4 = new t_sys_grid_column_setting { flag = "RptItemQuery", field = "sale_price", title = "零售价", width = 86, align = "right", halign = "center", formatter = "price", editor = "", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 12, operId = "" };
            t_sys_grid_column_setting tColP5 = new t_sys_grid_column_setting { flag = "RptItemQuery", field = "base_price", title = "批发价", width = 86, align = "right", halign = "center", formatter = "price", editor = "", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 13, operId = "" };
            t_sys_grid_column_setting tColP13 = new t_sys_grid_column_setting { flag = "RptItemQuery", field = "vip_price", title = "会员价", width = 86, align = "right", halign = "center", formatter = "price", editor = "", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 14, operId = "" };
            t_sys_grid_column_setting tColP14 = new t_sys_grid_column_setting { flag = "RptItemQuery", field = "vip_price2", title = "会员价2", width = 86, align = "right", halign = "center", formatter = "price", editor = "", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 15, operId = "" };
            t_sys_grid_column_setting tColP15 = new t_sys_grid_column_setting { flag = "RptItemQuery", field = "vip_price3", title = "会员价3", width = 86, align = "right", halign = "center", formatter = "price", editor = "", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 16, operId = "" };
            t_sys_grid_column_setting tColP16 = new t_sys_grid_column_setting { flag = "RptItemQuery", field = "vip_price4", title = "会员价4", width = 86, align = "right", halign = "center", formatter = "price", editor = "", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 17, operId = "" };
            t_sys_grid_column_setting tColP17 = new t_sys_grid_column_setting { flag = "RptItemQuery", field = "vip_price5", title = "会员价5", width = 86, align = "right", halign = "center", formatter = "price", editor = "", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 18, operId = "" };
            // The profit-rate column uses the percent formatter instead of price.
            t_sys_grid_column_setting tColP18 = new t_sys_grid_column_setting { flag = "RptItemQuery", field = "gross_profit_rate", title = "毛利率", width = 86, align = "right", halign = "center", formatter = "percent", editor = "", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 20, operId = "" };
            // Rights are tested with List.Contains, so a right listed twice still adds its columns
            // once. An empty list adds no price column, but the branch check at the end of the
            // else path can still add supplier columns.
            List<PriceGrantType> prices = service.GetPriceRights(operId);
            if (prices.Contains(PriceGrantType.ALL))
            {
                cols.Add(tColP1);
                cols.Add(tColP4);
                cols.Add(tColP13);
                cols.Add(tColP2);
                cols.Add(tColP5);
                cols.Add(tColP3);
                cols.Add(tColP14);
                cols.Add(tColP15);
                cols.Add(tColP16);
                cols.Add(tColP17);
                cols.Add(tColP18);
                // Called after the eleven price columns have been appended, so their orderIndex
                // values count when the base-price columns are numbered.
                addColumn(cols);
                // Under the ALL right, supplier columns are added without the branch visibility
                // check used in the other path.
                addSupcustCols(cols);
            }
            else
            {
                // Without ALL, each right below contributes only its own columns, in the order the
                // checks run.
                if (prices.Contains(PriceGrantType.INPRICE))
                {
                    cols.Add(tColP1);
                }
                if (prices.Contains(PriceGrantType.RETAIL))
                {
                    cols.Add(tColP4);
                }
                // VIPPRICE brings in all five member-price columns together.
                if (prices.Contains(PriceGrantType.VIPPRICE))
                {
                    cols.Add(tColP13);
                    cols.Add(tColP14);
                    cols.Add(tColP15);
                    cols.Add(tColP16);
                    cols.Add(tColP17);
                }
                if (prices.Contains(PriceGrantType.MINSALE))
                {
                    cols.Add(tColP3);
                }
                // The profit-rate column needs both RETAIL and MINSALE; either right alone does
                // not show it.
                if (prices.Contains(PriceGrantType.RETAIL) && prices.Contains(PriceGrantType.MINSALE))
                {
                    cols.Add(tColP18);
                }
                // Apart from ALL, PRICEONE is the only right that can trigger the numbered
                // base-price columns, and it does so right after adding the wholesale column.
                if (prices.Contains(PriceGrantType.PRICEONE))
                {
                    cols.Add(tColP5);
                    addColumn(cols);
                }
                // SCHEME shows the distribution price only when the branch's trade_type differs
                // from 8; this is the only place branchInfo is read.
                if (prices.Contains(PriceGrantType.SCHEME) && branchInfo.trade_type != "8")
                {
                    cols.Add(tColP2);
                }
                // The first condition short-circuits, so branch 0000 gets supplier columns without
                // calling GetIsSupVisible. Other branches need the service to return the string 1.
                if (branchNo == "0000"
                 || bll.GetIsSupVisible(branchNo) == "1")
                {
                    //加入供应商的
                    addSupcustCols(cols);
                }
            }
        }

        //添加基准价1-8
        private void addColumn(List<t_sys_grid_column_setting> cols)
        {
            // Both calls in DealColumnsWithOperRights have just appended at least one column, so
            // cols is not empty here. The flag checked is the one on whichever column sits first,
            // and any flag other than RptItemQuery ends the method with nothing added.
            string flag = cols[0].flag;
            if (flag != "RptItemQuery")
            {
                return;
            }
            // The system variable add_rpt_baseprice switches the numbered columns on; when
            // ShowSysVarId returns false, nothing is added.
            ISysSettingService sysSvr = new SysSettingService();
            if (!sysSvr.ShowSysVarId("add_rpt_baseprice"))
            {
                return;
            }
            t_sys_grid_column_setting tColP1 = new t_sys_grid_column_setting { flag = flag, field = "base_price1", title = "批发价1", width = 86, align = "right", halign = "center", formatter = "price", editor = "", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 0, operId = "" };
            t_sys_grid_column_setting tColP2 = new t_sys_grid_column_setting { flag = flag, field = "base_price2", title = "批发价2", width = 86, align = "right", halign = "center", formatter = "price", editor = "", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 0, operId = "" };
            t_sys_grid_column_setting tColP3 = new t_sys_grid_column_setting { flag = flag, field = "base_price3", title = "批发价3", width = 86, align = "right", halign = "center", formatter = "price", editor = "", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 0, operId = "" };
            t_sys_grid_column_setting tColP4 = new t_sys_grid_column_setting { flag = flag, field = "base_price4", title = "批发价4", width = 86, align = "right", halign = "center", formatter = "price", editor = "", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 0, operId = "" };
            t_sys_grid_column_setting tColP5 = new t_sys_grid_column_setting { flag = flag, field = "base_price5", title = "批发价5", width = 86, align = "right", halign = "center", formatter = "price", editor = "", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 0, operId = "" };
            t_sys_grid_column_setting tColP6 = new t_sys_grid_column_setting { flag = flag, field = "base_price6", title = "批发价6", width = 86, align = "right", halign = "center", formatter = "price", editor = "", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 0, operId = "" };
            t_sys_grid_column_setting tColP7 = new t_sys_grid_column_setting { flag = flag, field = "base_price7", title = "批发价7", width = 86, align = "right", halign = "center", formatter = "price", editor = "", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 0, operId = "" };
            t_sys_grid_column_setting tColP8 = new t_sys_grid_column_setting { flag = flag, field = "base_price8", title = "批发价8", width = 86, align = "right", halign = "center", formatter = "price", editor = "", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 0, operId = "" };
            // Scans for the largest orderIndex, starting from 0. A null orderIndex compares false
            // and is skipped, so a list with only null or non-positive indexes numbers the new
            // columns 1 to 8.
            int? orderIndex = 0;
            foreach (var column in cols)//取下一列的开始列数
            {
                if (column.orderIndex > orderIndex && column.orderIndex != null)
                {
                    orderIndex = column.orderIndex;
                }
            }
            // Pre-increment numbers the eight columns consecutively from max+1. For example, a max
            // of 20 gives base_price1 index 21 and base_price8 index 28.
            tColP1.orderIndex = ++orderIndex;
            tColP2.orderIndex = ++orderIndex;
            tColP3.orderIndex = ++orderIndex;
            tColP4.orderIndex = ++orderIndex;
            tColP5.orderIndex = ++orderIndex;
            tColP6.orderIndex = ++orderIndex;
            tColP7.orderIndex = ++orderIndex;
            tColP8.orderIndex = ++orderIndex;
            // The columns are appended in the same order as their indexes.
            cols.Add(tColP1);
            cols.Add(tColP2);
            cols.Add(tColP3);
            cols.Add(tColP4);
            cols.Add(tColP5);
            cols.Add(tColP6);
            cols.Add(tColP7);
            cols.Add(tColP8);
        }

        //添加供应商列
        private void addSupcustCols(List<t_sys_grid_column_setting> cols)
        {
            // Supplier number and name take the fixed orderIndex values 26 and 27, and are
            // left-aligned with no formatter, unlike the price columns.
            t_sys_grid_column_setting tColP1 = new t_sys_grid_column_setting { flag = "RptItemQuery", field = "supcust_no", title = "供应商编号", width = 90, align = "left", halign = "center", formatter = "", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 26, operId = "" };
            t_sys_grid_column_setting tColP2 = new t_sys_grid_column_setting { flag = "RptItemQuery", field = "supcust_name", title = "供应商名称", width = 120, align = "left", halign = "center", formatter = "", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 27, operId = "" };
            // Each supplier column is added only when List.Contains finds no equal entry in cols,
            // so the result depends on how t_sys_grid_column_setting defines equality.
            if (!cols.Contains(tColP1))
            {
                cols.Add(tColP1);
            }
            if (!cols.Contains(tColP2))
            {
                cols.Add(tColP2);
            }
        }
    }
}
