/*
 * Adds two return-amount columns, return_amt and send_amt, to a purchase-return query grid's
 * column list when the operator's price rights allow it. The grid flag given to the constructor
 * decides each column's orderIndex. The price rights fetched through OperGrantService for operId
 * decide whether the columns are appended at all. The list passed in is changed in place and
 * nothing is returned.
 */
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public class RptPurchaseROQueryItemGridColumnCtrl : IGridColumnCtrl
    {
        private string gridFlag;

        public RptPurchaseROQueryItemGridColumnCtrl()
        {

        }

        public RptPurchaseROQueryItemGridColumnCtrl(string gridFlag)
        {
            this.gridFlag = gridFlag;
        }

        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // These defaults hold when gridFlag matches no case, including when the parameterless
            // constructor left it null. The item grid uses the same 6 and 8, while the class,
            // brand and supply grids move both columns to 3 and 5.
            int amt = 6;
            int sendAmt = 8;

            switch (gridFlag)
            {
                case "RptPurchaseROItemQueryItem":
                    //退货按物料查询
                    amt = 6;
                    sendAmt = 8;
                    break;
                case "RptPurchaseROItemQueryClass":
                    //退货按分类查询
                    amt = 3;
                    sendAmt = 5;
                    break;
                case "RptPurchaseROItemQueryBrand":
                    //退货按品牌查询
                    amt = 3;
                    sendAmt = 5;
                    break;
                case "RptPurchaseROItemQuerySupply":
                    //退货按供应商查询
                    amt = 3;
                    sendAmt = 5;
                    break;
            }
            // Both columns copy gridFlag as their flag, so a null flag from the parameterless
            // constructor is carried into the settings.
            var colAmt = new t_sys_grid_column_setting
            {
                flag = gridFlag,
                field = "return_amt",
                title = "退货金额",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = amt,
                operId = ""
            };
            var colSendAmt = new t_sys_grid_column_setting
            {
                flag = gridFlag,
                field = "send_amt",
                title = "退货赠品金额",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = sendAmt,
                operId = ""
            };

            var grantService = new OperGrantService();
            // Either All or NatPriceSellRights appends both columns in the same order at the end
            // of cols. An operator holding neither right gets the list back unchanged.
            List<PriceGrantType> priceRightsLimit = grantService.GetPriceRights(operId);
            //如果具有成本权限和销售权限（高级权限） 增加退货金额、退货赠品金额
            if (priceRightsLimit.Contains(PriceGrantType.All))
            {
                cols.Add(colAmt);
                cols.Add(colSendAmt);
            }//如果只具有成本权限（中级权限） 增加退货金额、退货赠品金额
            else if (priceRightsLimit.Contains(PriceGrantType.NatPriceSellRights))
            {
                cols.Add(colAmt);
                cols.Add(colSendAmt);
            }
        }
    }
}
