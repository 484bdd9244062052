/*
 * Extends the base grid-column handling for the daily sales grids with a sale_card_SAV1 amount
 * column, added only when the TradeVersions system value is anything other than A. The grid flag
 * given to the constructor is written onto the new column and chooses its orderIndex.
 */
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class RptSaleDailyColumnCtrl : BaseGridColumnCtrl
    {
        /// <summary>
        /// Null when the parameterless constructor is used; in that case the switch takes its
        /// default path and the added column's flag is null.
        /// </summary>
        private string gridFlag;

        public RptSaleDailyColumnCtrl()
        {
        }

        public RptSaleDailyColumnCtrl(string gridFlag)
        {
            this.gridFlag = gridFlag;
        }

        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // The base rules run first, so the extra column is added after whatever the base class
            // did to cols.
            base.DealColumnsWithOperRights(operId, cols);

            SysSettingService sysSetService = new SysSettingService();
            string TradeVer = sysSetService.GetSystemValByVarId("TradeVersions", null);
            if (TradeVer != "A")
            {
                int orderIndex = 12;
                // RptSaleDailyCasher maps to 12, RptSaleDailyBranch to 10 and RptSaleDailyDate to
                // 11; any other flag, including null, keeps 12.
                switch (gridFlag)
                {
                    case "RptSaleDailyCasher":
                        orderIndex = 12;
                        break;
                    case "RptSaleDailyBranch":
                        orderIndex = 10;
                        break;
                    case "RptSaleDailyDate":
                       orderIndex = 11;
                        break;
                    default:
                        break;
                }


                t_sys_grid_column_setting saleCardSAV1 = new t_sys_grid_column_setting()
                {
                    flag = gridFlag,
                    field = "sale_card_SAV1",
                    title = "储值卡项目",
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
                    orderIndex = orderIndex,
                    operId = ""
                };
                // Added without checking for an existing sale_card_SAV1 entry, so each call
                // appends one more column.
                cols.Add(saleCardSAV1);
            }
        }
    }
}
