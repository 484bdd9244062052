/*
 * Builds the grid columns of the item-level profit report. It adds the same price-gated sales,
 * cost and profit columns as the class-level grid, then may add a current-stock column depending
 * on a system setting. The operator's rights are looked up fresh on each call. The setting service
 * is created once per instance. The base processing must leave at least one column, because every
 * new column copies the flag of cols[0].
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
    public class RptProfitAnalysisItemGridColumnCtrl : BaseGridColumnCtrl
    {
        /// <summary>
        /// The setting service is created in the constructor and used only to read the stock-column
        /// switch.
        /// </summary>
        private ISysSettingService _sysSetSrv;
        public RptProfitAnalysisItemGridColumnCtrl()
        {
            _sysSetSrv = new SysSettingService();
        }
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // The base call runs before anything is appended, so these columns come after whatever
            // it produced.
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
                sortable = "",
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
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 09,
                operId = ""
            };
            // The profit column is the only one here marked editable.
            t_sys_grid_column_setting avgamtCol = new t_sys_grid_column_setting()
            {
                flag = cols[0].flag,
                field = "avg_profit_amt",
                title = "毛利",
                width = 79,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                editable ="1",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 07,
                operId = ""
            };
            //0-看，1-改，2成本，3售价
            if (rights.Contains(PriceGrantType.看价))
            {
                cols.Add(so_amtCol);
                cols.Add(cost_amtCol);
                cols.Add(avgamtCol);
            }
            else
            {
                if (rights.Contains(PriceGrantType.看售价))
                {
                    cols.Add(so_amtCol);
                }

                // Cost and profit are gated together. A sale-price-only operator therefore gets
                // the sales amount and nothing more.
                if (rights.Contains(PriceGrantType.看进价))
                {
                    cols.Add(cost_amtCol);
                    cols.Add(avgamtCol);
                }
            }
            // "0" is the fallback value passed to the lookup. Only the exact string "1" adds the
            // stock column, so any other stored value leaves it out.
            var setting = _sysSetSrv.GetSystemValByVarId("rptprofit_stockqty", "0");
            if (setting == "1")
            {
                // The stock column uses the quantity formatter rather than the amount formatter.
                // It is not gated by price rights.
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
                    sortable = "",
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
