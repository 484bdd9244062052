/*
 * Adds optional columns to the purchase-detail report grid according to what the given operator
 * may see. Six column definitions are built up front, and then the operator's price rights,
 * operator record and branch record are looked up in that order. The supplier code and name
 * columns depend on the operator's branch. The four purchase and return price and amount columns
 * depend on the price rights. Columns are appended to the end of the list the caller passes in, so
 * existing entries are kept.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using EVMETOR.ESHOP5.Domain.Common;
using EVMETOR.ESHOP5.Entity;
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// 采购明细汇总表表格列显示控制
    /// </summary>
    public class RptPurchaseDetailQueryGridColumnCtrl : IGridColumnCtrl
    {
        /// <summary>
        /// Changes cols in place and returns nothing; the caller's list receives whichever of the
        /// six new settings pass the checks. Calling it twice on the same list appends the same
        /// columns again.
        /// </summary>
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // Each setting is a new object with an empty operId, so nothing here is tied to a
            // particular operator. The price and amount columns use the "amount" formatter, while
            // the supplier columns have none.
            var en_supcust_no = new t_sys_grid_column_setting
            {
                flag = "RptPurchaseDetailQuery",
                field = "supcust_no",
                title = "供应商编码",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 16,
                operId = ""
            };
            var en_sup_name = new t_sys_grid_column_setting
            {
                flag = "RptPurchaseDetailQuery",
                field = "sup_name",
                title = "供应商名称",
                width = 120,
                align = "right",
                halign = "center",
                formatter = "",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 17,
                operId = ""
            };
            var en_in_price = new t_sys_grid_column_setting
            {
                flag = "RptPurchaseDetailQuery",
                field = "in_price",
                title = "采购单价",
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
                orderIndex = 20,
                operId = ""
            };
            var en_in_amt = new t_sys_grid_column_setting
            {
                flag = "RptPurchaseDetailQuery",
                field = "in_amt",
                title = "采购金额",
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
                orderIndex = 21,
                operId = ""
            };
            var en_ret_price = new t_sys_grid_column_setting
            {
                flag = "RptPurchaseDetailQuery",
                field = "ret_price",
                title = "退货单价",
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
                orderIndex = 24,
                operId = ""
            };
            var en_ret_amt = new t_sys_grid_column_setting
            {
                flag = "RptPurchaseDetailQuery",
                field = "ret_amt",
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
                orderIndex = 25,
                operId = ""
            };

            // The list of PriceGrantType values returned for operId drives the price and amount
            // column check below.
            OperGrantService og = new OperGrantService();
            List<PriceGrantType> priceGrantTypes = og.GetPriceRights(operId);

            OperService operSrv = new OperService();
            // The operator's branch_no is read both for the branch lookup and for the branch check
            // below.
            t_sys_operator oper = operSrv.GetOperator(operId);

            BranchService branchSrv = new BranchService();
            // The branch record is fetched before the check even though the check may not need it,
            // because its isSupVisible flag is the second condition.
            t_bd_branch_info branch = branchSrv.GetBranchInfo(oper.branch_no);

            // Supplier code and name are shown for operators on branch "0000" or on a branch whose
            // isSupVisible is "1". Because || short-circuits, isSupVisible is not read when the
            // branch number matches.
            if (oper.branch_no == "0000" || branch.isSupVisible == "1")
            {
                cols.Add(en_supcust_no);
                cols.Add(en_sup_name);
            }

            // The purchase price, purchase amount, return price and return amount columns are
            // added as a group of four when the rights list contains PriceGrantType.进价 or
            // PriceGrantType.不显示进价; with neither grant, none of the four is added.
            if (priceGrantTypes.Contains(PriceGrantType.进价))
            {
                cols.Add(en_in_price);
                cols.Add(en_in_amt);
                cols.Add(en_ret_price);
                cols.Add(en_ret_amt);
            }
            else
            {
                if (priceGrantTypes.Contains(PriceGrantType.不显示进价))
                {
                    cols.Add(en_in_price);
                    cols.Add(en_in_amt);
                    cols.Add(en_ret_price);
                    cols.Add(en_ret_amt);
                }
            }
        }
    }
}
