/*
 * Extends the base column handling for the RptBProfitSummary grid by appending up to four amount
 * columns (sale_amt, cost_amt, pos_amt, so_amt), chosen by the operator's price rights. The base
 * method first works on the same list. OperGrantService then returns the rights list that decides
 * which of the prepared column settings reach cols. Added columns go to the end of the list, with
 * orderIndex 3 to 6 giving their relative order.
 */
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class RptBProfitSummaryGridColumnCtrl : BaseGridColumnCtrl
    {
        /// <summary>
        /// 设置列显示设置
        /// </summary>
        /// <param name="operId"></param>
        /// <param name="cols"></param>
        public override void DealColumnsWithOperRights(string operId, List<Entity.t_sys_grid_column_setting> cols)
        {
            // The base handling runs before any price column is appended, so those columns land
            // after whatever it leaves in the list.
            base.DealColumnsWithOperRights(operId, cols);


            // All four settings are built up front with the same flag and layout; only the rights
            // checks below decide which of them are added.
            var ob = new Entity.t_sys_grid_column_setting() { flag = "RptBProfitSummary", field = "sale_amt", title = "销售金额", width = 80, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 3, operId = "" };
            var oc = new Entity.t_sys_grid_column_setting() { flag = "RptBProfitSummary", field = "cost_amt", title = "销售成本", width = 80, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 4, operId = "" };
            var op = new Entity.t_sys_grid_column_setting() { flag = "RptBProfitSummary", field = "pos_amt", title = "POS销售金额", width = 100, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 5, operId = "" };
            var os = new Entity.t_sys_grid_column_setting() { flag = "RptBProfitSummary", field = "so_amt", title = "批发销售金额", width = 100, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 6, operId = "" };

            OperGrantService adminSrv = new OperGrantService();

            var rightsList = adminSrv.GetPriceRights(operId);

            // InPriceOut on its own grants every column and returns early, so the finer checks
            // below apply only to operators without it.
            if (rightsList.Contains(Domain.Admin.Contract.PriceGrantType.InPriceOut))
            {
                cols.Add(ob);
                cols.Add(oc);
                cols.Add(op);
                cols.Add(os);
                return;
            }
            // Without InPriceOut, sale_amt needs both JInPriceOut and NInPriceOut, while pos_amt
            // and so_amt each need only one of them; an operator holding just JInPriceOut gets
            // pos_amt but not sale_amt.
            if (rightsList.Contains(Domain.Admin.Contract.PriceGrantType.JInPriceOut) && rightsList.Contains(Domain.Admin.Contract.PriceGrantType.NInPriceOut))
            {
                cols.Add(ob);
            }
            //判断成本价是否有权限
            if (rightsList.Contains(Domain.Admin.Contract.PriceGrantType.CInPriceOut))
            {
                cols.Add(oc);
            }
            if (rightsList.Contains(Domain.Admin.Contract.PriceGrantType.JInPriceOut))
            {
                cols.Add(op);
            }
            if (rightsList.Contains(Domain.Admin.Contract.PriceGrantType.NInPriceOut))
            {
                cols.Add(os);
            }
        }
    }
}
