/*
 * Appends the price and amount columns of the "SOGrid" line-item grid to the caller's column list,
 * based on the operator's price rights. First the base handling runs, then ten column settings are
 * built, and OperGrantService.GetPriceRights returns the operator's grant types. The grant type no
 * adds all ten columns. Otherwise each of amt, salePrice, costPrice and vipPrice adds its own
 * group. Columns are only appended and never inserted or removed, and each column carries its own
 * orderIndex.
 */
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Wsm.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    /// <summary>
    /// 销售单单据列表
    /// </summary>
    class SOGridColumnCtrl : BaseGridColumnCtrl
    {
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // The base handling runs before any price column is appended, so it acts on the list
            // as the caller passed it in.
            base.DealColumnsWithOperRights(operId, cols);
            OperGrantService ogSerivce = new OperGrantService();
            SSSetting ssSetting = new SSSetting();

            // col30 and col31 show the original price and amount. Together with col4, col5 and
            // col26 they make up the amt group below.
            t_sys_grid_column_setting col30 = new t_sys_grid_column_setting { flag = "SOGrid", field = "orgi_price", title = "原价", width = 79, align = "right", halign = "center", formatter = "price", editor = "edNumberFormatSpan", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 17, operId = "" };
            t_sys_grid_column_setting col31 = new t_sys_grid_column_setting { flag = "SOGrid", field = "orgi_amt", title = "原价金额", width = 79, align = "right", halign = "center", formatter = "amount", editor = "edNumberFormatSpan", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 18, operId = "" };

            t_sys_grid_column_setting col4 = new t_sys_grid_column_setting { flag = "SOGrid", field = "valid_price", title = "单价", width = 79, align = "right", halign = "center", formatter = "price", editor = "edNumberFormatSpan", editable = "", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 8, operId = "" };
            t_sys_grid_column_setting col5 = new t_sys_grid_column_setting { flag = "SOGrid", field = "sub_amt", title = "金额", width = 86, align = "right", halign = "center", formatter = "amount", editor = "edSubAmtNumber", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 10, operId = "" };
            //零售价
            t_sys_grid_column_setting col6 = new t_sys_grid_column_setting { flag = "SOGrid", field = "sale_price", title = "零售价", width = 79, align = "right", halign = "center", formatter = "price", editor = "edNumberFormatSpan", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 15, operId = "" };
            t_sys_grid_column_setting col23 = new t_sys_grid_column_setting { flag = "SOGrid", field = "sale_amt", title = "零售金额", width = 79, align = "right", halign = "center", formatter = "amount", editor = "edNumberFormatSpan", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 16, operId = "" };
            // cost_price has isPrint "0" while cost_amt has isPrint "1", so a cost-price grant
            // adds one printable and one non-printable column.
            t_sys_grid_column_setting col25 = new t_sys_grid_column_setting { flag = "SOGrid", field = "cost_price", title = "成本价", width = 79, align = "right", halign = "center", formatter = "price", editor = "edNumberFormatSpan", sortable = "", hidden = "0", checkbox = "", isPrint = "0", styler = "", orderIndex = 17, operId = "" };
            // untaxed_income and vip_price (col26, col27) start with hidden "1", so a grant adds
            // them to the list while they stay hidden by default.
            t_sys_grid_column_setting col26 = new t_sys_grid_column_setting { flag = "SOGrid", field = "untaxed_income", title = "不含税金额", width = 67, align = "right", halign = "center", formatter = "amount", editor = "edNumberFormatSpan", sortable = "", hidden = "1", checkbox = "", isPrint = "0", styler = "", orderIndex = 26, operId = "" };
            t_sys_grid_column_setting col24 = new t_sys_grid_column_setting { flag = "SOGrid", field = "cost_amt", title = "成本金额", width = 86, align = "right", halign = "center", formatter = "amount", editor = "edNumberFormatSpan", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 19, operId = "" };
            t_sys_grid_column_setting col27 = new t_sys_grid_column_setting { flag = "SOGrid", field = "vip_price", title = "参考会员价", width = 86, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "", hidden = "1", checkbox = "", isPrint = "1", styler = "", orderIndex = 20, operId = "" };
            //添加查看权限
            List<PriceGrantType> grantTypes = ogSerivce.GetPriceRights(operId);
            // The grant type no takes priority: when present, all ten columns are added and the
            // other grant types are not checked. With rights [amt, costPrice], for example, the
            // else branch adds col30, col31, col4, col5, col26, col25 and col24 (seven columns),
            // but no retail-price or member-price column. An empty rights list adds nothing.
            if (grantTypes.Contains(PriceGrantType.no))
            {
                cols.Add(col30);
                cols.Add(col31);
                cols.Add(col4);
                cols.Add(col5);
                cols.Add(col6);
                cols.Add(col23);
                cols.Add(col24);
                cols.Add(col25);
                cols.Add(col26);
                cols.Add(col27);
            }
            else
            {
                // Each group below is added independently, so any mix of grants adds the union of
                // their groups. No column is added twice within one call.
                if (grantTypes.Contains(PriceGrantType.amt))
                {
                    cols.Add(col30);
                    cols.Add(col31);
                    cols.Add(col4);
                    cols.Add(col5);
                    cols.Add(col26);
                }
                if (grantTypes.Contains(PriceGrantType.salePrice))
                {
                    cols.Add(col6);
                    cols.Add(col23);
                }
                // This branch adds cost price before cost amount, while the no branch adds them
                // the other way round.
                if (grantTypes.Contains(PriceGrantType.costPrice))
                {
                    cols.Add(col25);
                    cols.Add(col24);
                }
                if (grantTypes.Contains(PriceGrantType.vipPrice))
                {
                    cols.Add(col27);
                }
            }
        }

    }
}
