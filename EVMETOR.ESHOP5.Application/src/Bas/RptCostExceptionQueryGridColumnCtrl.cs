/*
 * Adds the price and supplier columns of the cost exception report grid according to the
 * operator's rights. After the base handling, it resolves the operator's branch and builds seven
 * column settings. It then appends the supplier pair when the branch may see suppliers, followed
 * by price columns chosen from the rights the grant service returns. The appended columns are new
 * objects on each call, added to the list the caller passed in.
 */
using System.Collections.Generic;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Bas.Contract;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Bas
{
    public class RptCostExceptionQueryGridColumnCtrl : BaseGridColumnCtrl
    {
        /// <summary>
        /// cols is changed in place. Nothing is removed here; columns are only appended after the
        /// base call has dealt with the list.
        /// </summary>
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            base.DealColumnsWithOperRights(operId, cols);
            
            // The three services are created directly on each call rather than received from
            // outside.
            IBranchService branchSrv = new Domain.Bas.Implement.BranchService();
            IOperGrantService operGrantSrv = new Domain.Admin.Implement.OperGrantService();
            IOperService operSrv = new Domain.Admin.Implement.OperService();

            var oper = operSrv.GetOperator(operId);

            // Operator id "1001" is mapped to branch "0000" without reading its record. Any other
            // id must resolve to an operator, since its branch_no is read.
            var branchNo = (operId == "1001" ? "0000" : oper.branch_no);

            // Every column below shares the same flag and an empty operId. orderIndex, width and
            // formatter differ: price fields use the price formatter and stock_amt uses the amount
            // formatter.
            t_sys_grid_column_setting itemCost = new t_sys_grid_column_setting()
            {
                flag = "RptCostExceptionQuery",           
                field = "cost_price",
                title = "成本价",
                width = 130,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 4,
                operId = ""
            };

            t_sys_grid_column_setting salePrice = new t_sys_grid_column_setting()
            {
                flag = "RptCostExceptionQuery",
                field = "sale_price",
                title = "零售价",
                width = 120,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 5,
                operId = ""
            };

            t_sys_grid_column_setting vipPrice = new t_sys_grid_column_setting()
            {
                flag = "RptCostExceptionQuery",
                field = "vip_price",
                title = "会员价",
                width = 120,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 6,
                operId = ""
            };

            t_sys_grid_column_setting itemPrice = new t_sys_grid_column_setting()
            {
                flag = "RptCostExceptionQuery",
                field = "price",
                title = "进价",
                width = 120,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 7,
                operId = ""
            };

            t_sys_grid_column_setting stockAmt = new t_sys_grid_column_setting()
            {
                flag = "RptCostExceptionQuery",
                field = "stock_amt",
                title = "库存金额",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 9,
                operId = ""
            };

            t_sys_grid_column_setting mainSupcust = new t_sys_grid_column_setting()
            {
                flag = "RptCostExceptionQuery",
                field = "main_supcust",
                title = "供应商",
                width = 100,
                align = "left",
                halign = "center",
                formatter = "",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 20,
                operId = ""
            };

            t_sys_grid_column_setting supName = new t_sys_grid_column_setting()
            {
                flag = "RptCostExceptionQuery",
                field = "sup_name",
                title = "供应商名称",
                width = 120,
                align = "left",
                halign = "center",
                formatter = "",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 21,
                operId = ""
            };


            // The rights list is read once and checked with Contains, so several rights can
            // combine.
            var priceRights = operGrantSrv.GetPriceRights(operId);
            // Supplier columns are added for branch "0000", or when the branch service reports "1"
            // for supplier visibility. This does not depend on price rights, so they land ahead of
            // any price column appended here.
            if (branchNo == "0000" || branchSrv.GetIsSupVisible(branchNo) == "1")
            {
                cols.Add(mainSupcust);
                cols.Add(supName);
            }
            // AllPrice grants all five price columns, including sale_price, which no other right
            // adds.
            if (priceRights.Contains(PriceGrantType.AllPrice))
            {
                cols.Add(itemCost);
                cols.Add(salePrice);
                cols.Add(vipPrice);
                cols.Add(itemPrice);
                cols.Add(stockAmt);
                // Returning here keeps the single-right checks below from adding cost_price,
                // vip_price or price a second time when those rights are also present.
                return;
            }
            
            // Cost rights bring stock_amt along with cost_price. Example: rights Cost and Price
            // without AllPrice give cost_price, stock_amt, price, in that append order.
            if (priceRights.Contains(PriceGrantType.Cost))
            {
                cols.Add(itemCost);
                cols.Add(stockAmt);
            }
            // Each single right is tested independently; an operator holding none of them gets no
            // price column.
            if (priceRights.Contains(PriceGrantType.VipPrice))
            {
                cols.Add(vipPrice);           
            }
            if (priceRights.Contains(PriceGrantType.Price))
            {
                cols.Add(itemPrice);               
            }
        }
    }
}
