/*
 * Decides, for one operator, which price and amount columns are appended to a sale analysis grid's
 * column list. Each of the four classes implements IGridColumnCtrl with a single method. That
 * method builds its column settings, asks a new OperGrantService for the operator's price rights,
 * and appends the columns only when those rights include PriceGrantType.Both or
 * PriceGrantType.SaleDepart. In every class both branches add the same set, so either right shows
 * all the columns and neither shows none. The caller owns cols and sees the additions in place;
 * nothing is returned or kept between calls.
 */
using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Contract;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// Serves the RptSaleAnalysisItemNoBranch grid, with that flag fixed in code on all nine
    /// columns. Every column except not_tax_amt and tax_amt is created with sortable "1".
    /// </summary>
    public class RptSaleAnalysisItemNoBranchColumnCtrl : IGridColumnCtrl
    {
        /// <summary>
        /// Only appends to cols; it never removes or replaces entries. It does not check for a
        /// column with the same field already present, so calling it twice on one list adds every
        /// column twice.
        /// </summary>
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // orderIndex values here are 19, 20, 21, 24, 26, 28, 31, 33 and 34, taken as given.
            // They are not compared with the orderIndex of columns already in cols.
            var col9 = new t_sys_grid_column_setting { flag = "RptSaleAnalysisItemNoBranch", field = "sale_branch_price", title = "零售价", width = 100, align = "right", halign = "center", formatter = "price", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 19, operId = "" };
            var col10 = new t_sys_grid_column_setting { flag = "RptSaleAnalysisItemNoBranch", field = "ori_sale_amt", title = "原价金额", width = 100, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 20, operId = "" };
            var col11 = new t_sys_grid_column_setting { flag = "RptSaleAnalysisItemNoBranch", field = "real_sale_price", title = "实际零售价", width = 100, align = "right", halign = "center", formatter = "price", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 21, operId = "" };
            var col12 = new t_sys_grid_column_setting { flag = "RptSaleAnalysisItemNoBranch", field = "sale_amt", title = "销售金额", width = 100, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 24, operId = "" };
            var col13 = new t_sys_grid_column_setting { flag = "RptSaleAnalysisItemNoBranch", field = "ret_amt", title = "退货金额", width = 100, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 26, operId = "" };
            var col14 = new t_sys_grid_column_setting { flag = "RptSaleAnalysisItemNoBranch", field = "giv_amt", title = "赠送金额", width = 100, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 28, operId = "" };
            var col15 = new t_sys_grid_column_setting { flag = "RptSaleAnalysisItemNoBranch", field = "sum_amt", title = "金额小计", width = 80, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 31, operId = "" };
            var col16 = new t_sys_grid_column_setting { flag = "RptSaleAnalysisItemNoBranch", field = "not_tax_amt", title = "不含税金额", width = 80, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 33, operId = "" };
            var col17 = new t_sys_grid_column_setting { flag = "RptSaleAnalysisItemNoBranch", field = "tax_amt", title = "税额", width = 80, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 34, operId = "" };

            // A fresh service is created on each call. The rights it returns are only tested with
            // Contains, so their order and any other grant types in them make no difference here.
            OperGrantService grantService = new OperGrantService();
            var grants = grantService.GetPriceRights(operId);
            // The test is Both first, then SaleDepart. An operator holding neither, for example
            // only StockDepart, gets none of the nine columns, and cols stays exactly as passed
            // in.
            if (grants.Contains(PriceGrantType.Both))
            {
                // With Both, the columns go in creation order col9 to col17, which here is also
                // ascending orderIndex.
                cols.Add(col9);
                cols.Add(col10);
                cols.Add(col11);
                cols.Add(col12);
                cols.Add(col13);
                cols.Add(col14);
                cols.Add(col15);
                cols.Add(col16);
                cols.Add(col17);
            }
            else if (grants.Contains(PriceGrantType.SaleDepart))
            {
                // SaleDepart alone yields exactly the same nine additions as Both. Changing one
                // branch without the other would make the two rights show different columns.
                cols.Add(col9);
                cols.Add(col10);
                cols.Add(col11);
                cols.Add(col12);
                cols.Add(col13);
                cols.Add(col14);
                cols.Add(col15);
                cols.Add(col16);
                cols.Add(col17);
            }
        }
    }


    /// <summary>
    /// Shared by several grids: it hard-codes no flag and instead copies the flag of the first
    /// column already in the list. The six amount columns it adds therefore belong to whichever
    /// grid the list came from.
    /// </summary>
    public class RptSaleAnalysisClassLColumnCtrl : IGridColumnCtrl
    {
        /// <summary>
        /// Same append-only contract as the other controllers: no return value, no duplicate check,
        /// and cols is changed in place.
        /// </summary>
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // Requires cols to hold at least one column. An empty list makes this indexer throw
            // ArgumentOutOfRangeException before any rights are read. This flag also decides
            // sortability further down.
            var flag = cols[0].flag;
            // All six start unsortable. Their orderIndex values 7, 9, 11, 13, 14 and 15 are the
            // same whichever grid's flag they carry.
            var col9 = new t_sys_grid_column_setting { flag = flag, field = "sale_amt", title = "销售金额", width = 100, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 7, operId = "" };
            var col10 = new t_sys_grid_column_setting { flag = flag, field = "ret_amt", title = "退货金额", width = 100, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 9, operId = "" };
            var col11 = new t_sys_grid_column_setting { flag = flag, field = "giv_amt", title = "赠送金额", width = 100, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 11, operId = "" };
            var col12 = new t_sys_grid_column_setting { flag = flag, field = "sum_amt", title = "金额小计", width = 80, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 13, operId = "" };
            var col13 = new t_sys_grid_column_setting { flag = flag, field = "not_tax_amt", title = "不含税金额", width = 80, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 14, operId = "" };
            var col14 = new t_sys_grid_column_setting { flag = flag, field = "tax_amt", title = "税额", width = 80, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 15, operId = "" };

            // Only the three class-group flags switch sorting on, and then for all six columns.
            // For example, a list whose first column has flag RptSaleAnalysisMidClassGroup gets
            // six sortable "1" columns. A list with any other flag keeps all six at "0".
            switch (flag)
            {
                case "RptSaleAnalysisBigClassGroup"://大类
                case "RptSaleAnalysisMidClassGroup"://中类
                case "RptSaleAnalysisSmallClassGroup"://小类
                    col9.sortable = "1";
                    col10.sortable = "1";
                    col11.sortable = "1";
                    col12.sortable = "1";
                    col13.sortable = "1";
                    col14.sortable = "1";
                    break;
            }

            // Rights are looked up only after the columns are fully configured, so the sortable
            // changes above apply in either branch.
            OperGrantService grantService = new OperGrantService();
            var grants = grantService.GetPriceRights(operId);
            // Both or SaleDepart adds the six columns in creation order. With neither, nothing is
            // added, even though the first column was still read for its flag.
            if (grants.Contains(PriceGrantType.Both))
            {
                cols.Add(col9);
                cols.Add(col10);
                cols.Add(col11);
                cols.Add(col12);
                cols.Add(col13);
                cols.Add(col14);
            }
            else if (grants.Contains(PriceGrantType.SaleDepart))
            {
                // Identical to the Both branch; the two must be kept in step when columns are
                // added or removed.
                cols.Add(col9);
                cols.Add(col10);
                cols.Add(col11);
                cols.Add(col12);
                cols.Add(col13);
                cols.Add(col14);
            }
        }
    }

    /// <summary>
    /// Serves the RptSaleAnalysisBrand grid, with the flag fixed in code. All six amount columns
    /// are unsortable, and their orderIndex jumps from 11 for giv_amt to 15 for sum_amt.
    /// </summary>
    public class RptSaleAnalysisBrandColumnCtrl : IGridColumnCtrl
    {
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            var col15 = new t_sys_grid_column_setting { flag = "RptSaleAnalysisBrand", field = "sale_amt", title = "销售金额", width = 100, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 7, operId = "" };
            var col16 = new t_sys_grid_column_setting { flag = "RptSaleAnalysisBrand", field = "ret_amt", title = "退货金额", width = 100, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 9, operId = "" };
            var col17 = new t_sys_grid_column_setting { flag = "RptSaleAnalysisBrand", field = "giv_amt", title = "赠送金额", width = 100, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 11, operId = "" };
            var col18 = new t_sys_grid_column_setting { flag = "RptSaleAnalysisBrand", field = "sum_amt", title = "金额小计", width = 80, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 15, operId = "" };
            var col19 = new t_sys_grid_column_setting { flag = "RptSaleAnalysisBrand", field = "not_tax_amt", title = "不含税金额", width = 80, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 16, operId = "" };
            var col20 = new t_sys_grid_column_setting { flag = "RptSaleAnalysisBrand", field = "tax_amt", title = "税额", width = 80, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 17, operId = "" };

            // The rights lookup and branching follow the same pattern as the other controllers in
            // this file.
            OperGrantService grantService = new OperGrantService();
            var grants = grantService.GetPriceRights(operId);
            // Either right appends col15 to col20 in creation order. With neither, cols keeps only
            // what the caller already put in it.
            if (grants.Contains(PriceGrantType.Both))
            {
                cols.Add(col15);
                cols.Add(col16);
                cols.Add(col17);
                cols.Add(col18);
                cols.Add(col19);
                cols.Add(col20);
            }
            else if (grants.Contains(PriceGrantType.SaleDepart))
            {
                // Same six columns as with Both, so SaleDepart and Both give an identical grid
                // here.
                cols.Add(col15);
                cols.Add(col16);
                cols.Add(col17);
                cols.Add(col18);
                cols.Add(col19);
                cols.Add(col20);
            }
        }
    }

    /// <summary>
    /// Serves the RptSaleAnalysisItem grid, with the flag fixed in code; all nine columns are
    /// created unsortable.
    /// </summary>
    public class RptSaleAnalysisItemColumnCtrl : IGridColumnCtrl
    {
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // col21 (sale_branch_price) has the lowest orderIndex here, 25, but is appended
            // seventh below. Its list position and its orderIndex disagree, so anything reading
            // cols by position sees sale_amt first.
            var col21 = new t_sys_grid_column_setting { flag = "RptSaleAnalysisItem", field = "sale_branch_price", title = "零售价", width = 80, align = "right", halign = "center", formatter = "price", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 25, operId = "" };
            var col22 = new t_sys_grid_column_setting { flag = "RptSaleAnalysisItem", field = "ori_sale_amt", title = "原价金额", width = 100, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 26, operId = "" };
            var col23 = new t_sys_grid_column_setting { flag = "RptSaleAnalysisItem", field = "real_sale_price", title = "实际零售价", width = 100, align = "right", halign = "center", formatter = "price", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 27, operId = "" };
            var col24 = new t_sys_grid_column_setting { flag = "RptSaleAnalysisItem", field = "sale_amt", title = "销售金额", width = 100, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 29, operId = "" };
            var col25 = new t_sys_grid_column_setting { flag = "RptSaleAnalysisItem", field = "ret_amt", title = "退货金额", width = 100, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 32, operId = "" };
            var col26 = new t_sys_grid_column_setting { flag = "RptSaleAnalysisItem", field = "giv_amt", title = "赠送金额", width = 100, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 34, operId = "" };
            var col27 = new t_sys_grid_column_setting { flag = "RptSaleAnalysisItem", field = "sum_amt", title = "金额小计", width = 80, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 37, operId = "" };
            var col28 = new t_sys_grid_column_setting { flag = "RptSaleAnalysisItem", field = "not_tax_amt", title = "不含税金额", width = 80, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 38, operId = "" };
            var col29 = new t_sys_grid_column_setting { flag = "RptSaleAnalysisItem", field = "tax_amt", title = "税额", width = 80, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 39, operId = "" };


            // The rights are fetched once and reused for both tests.
            OperGrantService grantService = new OperGrantService();
            var grants = grantService.GetPriceRights(operId);
            if (grants.Contains(PriceGrantType.Both))
            {
                // Append order is col24, col22, col23, col25, col26, col27, col21, col28, col29.
                // This differs from creation order but is the same in both branches.
                cols.Add(col24);
                cols.Add(col22);
                cols.Add(col23);
                cols.Add(col25);
                cols.Add(col26);
                cols.Add(col27);
                cols.Add(col21);
                cols.Add(col28);
                cols.Add(col29);
            }
            else if (grants.Contains(PriceGrantType.SaleDepart))
            {
                // Mirrors the Both branch exactly, including its order, so an edit to one branch
                // needs the same edit here.
                cols.Add(col24);
                cols.Add(col22);
                cols.Add(col23);
                cols.Add(col25);
                cols.Add(col26);
                cols.Add(col27);
                cols.Add(col21);
                cols.Add(col28);
                cols.Add(col29);
            }
        }
    }
}
