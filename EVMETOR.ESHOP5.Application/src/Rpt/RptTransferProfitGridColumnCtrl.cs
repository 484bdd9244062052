/*
 * Extends the base grid column handling by adding three amount columns, profit_amt, source_amt and
 * sale_amt, to the column list when the operator holds a qualifying price right. The base class
 * processes cols first. The three column settings are then built and appended only if
 * GetPriceRights for operId contains CostPriceShow or JDJShow.
 */
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application;

using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptTransferProfitGridColumnCtrl : BaseGridColumnCtrl
    {
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // The base handling runs before the extra columns are added, so in this call it does
            // not see them.
            base.DealColumnsWithOperRights(operId, cols);
            OperGrantService dealCtrl = new OperGrantService();
            #region 自定义字段：让利金额，原价金额，销售金额
            // Each new column copies flag from cols[0], so cols must hold at least one entry after
            // the base call.
            t_sys_grid_column_setting profitMoneyCol = new t_sys_grid_column_setting()
            {
                flag = cols[0].flag,
                field = "profit_amt",
                title = "让利金额",
                width = 86,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "",
                hidden = "0",//隐藏标识：0:显示；1：隐藏
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 7,
                operId = ""
            };
            // orderIndex ranks these columns as source_amt 5, sale_amt 6 and profit_amt 7, even
            // though they are added in the order profit, source, sale.
            t_sys_grid_column_setting oldMoneyCol = new t_sys_grid_column_setting()
            {
                flag = cols[0].flag,
                field = "source_amt",
                title = "原价金额",
                width = 79,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 5,
                operId = ""
            };
            t_sys_grid_column_setting nowMoneyCol = new t_sys_grid_column_setting()
            {
                flag = cols[0].flag,
                field = "sale_amt",
                title = "销售金额",
                width = 79,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 6,
                operId = ""
            };
            #endregion

            List<PriceGrantType> rights = dealCtrl.GetPriceRights(operId);
            // Both right checks add the same three columns. An operator with neither right gets no
            // amount columns at all.
            if (rights.Contains(PriceGrantType.CostPriceShow))
            {//成本价显示给用户，返回所有
                cols.Add(profitMoneyCol);
                cols.Add(oldMoneyCol);
                cols.Add(nowMoneyCol);
            }
            else
            {
                if (rights.Contains(PriceGrantType.JDJShow))
                {//进价显示给用户，同样返回金额字段
                    cols.Add(profitMoneyCol);
                    cols.Add(oldMoneyCol);
                    cols.Add(nowMoneyCol);
                }
            }
        }
    }
}
