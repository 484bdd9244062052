/*
 * Adds optional columns to the APQueryGrid: an area approval column driven by an AP setting, and a
 * sheet amount column driven by the operator's price rights. The two checks are independent, so
 * either, both or neither column may be appended to cols.
 */
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.DCM.Implement;
using EVMETOR.ESHOP5.Entity;
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public class APQueryGridColumnCtrl : IGridColumnCtrl
    {
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            //金额
            t_sys_grid_column_setting sheetAmt = new t_sys_grid_column_setting()
            {
                flag = "APQueryGrid",
                field = "sheet_amt",
                title = "单据金额",
                width = 93,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
              orderIndex=5,
                operId = ""
            };

            //区域审批标志
            t_sys_grid_column_setting area_appr_flag = new t_sys_grid_column_setting()
            {
                flag = "APQueryGrid",
                field = "area_appr_flag",
                title = "区域审批",
                width = 68,
                align = "center",
                halign = "center",
                formatter = "hqApproveStatus",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
              orderIndex=4,
                operId = ""
            };

            var service = new OperGrantService();

            List<PriceGrantType> priceRights = service.GetPriceRights(operId);

            var apSetting = new APSetting();

            // This depends only on the AP setting, not on the operator, so every operator sees the
            // area approval column while TransApprArea returns true.
            if (apSetting.TransApprArea())
            {
                cols.Add(area_appr_flag);
            }
            // PriceOperate and PrintBarCode each add the sheet amount column, and the else-if
            // keeps it from being added twice when both are held. For example, rights
            // {PrintBarCode} give sheet_amt, while rights {PriceView} give none.
            if (priceRights.Contains(PriceGrantType.PriceOperate))
            {
                cols.Add(sheetAmt);
            }
            else if (priceRights.Contains(PriceGrantType.PrintBarCode))
            {
                cols.Add(sheetAmt);
            }
        }
    }
}
