/*
 * Builds the grid columns of the ungrouped item-level profit report. Price rights decide whether
 * the sales and cost amount columns appear, and a system setting decides whether a current-stock
 * column is added. There is no profit column here. Unlike the grouped grid, every added column is
 * sortable.
 */
using System.Collections.Generic;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 门店系统-报表管理的表格列控制类
    /// </summary>
    public class RptProfitAnalysisItemNoGroupGridColumnCtrl : BaseGridColumnCtrl
    {
        /// <summary>
        /// The setting service comes from the constructor and is read on every call for the
        /// stock-column switch.
        /// </summary>
        private ISysSettingService _sysSetSrv;
        public RptProfitAnalysisItemNoGroupGridColumnCtrl()
        {
            _sysSetSrv = new SysSettingService();
        }
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // The list must be non-empty after the base call, because each new column copies
            // cols[0].flag.
            base.DealColumnsWithOperRights(operId, cols);
            //取得当前操作员的看/改价权限
            OperGrantService bll = new OperGrantService();
            var rights = bll.GetPriceRights(operId);

            t_sys_grid_column_setting so_amtCol = new t_sys_grid_column_setting()
            {
                flag = cols[0].flag,
                field = "so_amt",
                title = "销售金额",
                width = 79,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 08,
                operId = ""
            };
            t_sys_grid_column_setting cost_amtCol = new t_sys_grid_column_setting()
            {
                flag = cols[0].flag,
                field = "avg_cost_amt",
                title = "销售成本",
                width = 79,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 09,
                operId = ""
            };

            //0-看，1-改，2成本，3售价
            if (rights.Contains(PriceGrantType.看价))
            {
                cols.Add(so_amtCol);
                cols.Add(cost_amtCol);
            }
            else
            {
                if (rights.Contains(PriceGrantType.看售价))
                {
                    cols.Add(so_amtCol);
                }

                // The purchase-price right adds only the cost column. With no profit column in
                // this grid, it has no partner here.
                if (rights.Contains(PriceGrantType.看进价))
                {
                    cols.Add(cost_amtCol);
                }
            }
            // Only the exact value "1" turns on the stock column. A missing setting reads as "0",
            // which leaves it off.
            var setting = _sysSetSrv.GetSystemValByVarId("rptprofit_stockqty", "0");
            if (setting == "1")
            {
                t_sys_grid_column_setting stockCol = new t_sys_grid_column_setting()
                {
                    flag = cols[0].flag,
                    field = "stock_qty",
                    title = "当前库存",
                    width = 79,
                    align = "right",
                    halign = "center",
                    formatter = "qty",
                    editor = "",
                    sortable = "1",
                    hidden = "0",
                    checkbox = "",
                    isPrint = "1",
                    styler = "",
                    orderIndex = 17,
                    operId = ""
                };
                cols.Add(stockCol);
            }
        }
    }
}
