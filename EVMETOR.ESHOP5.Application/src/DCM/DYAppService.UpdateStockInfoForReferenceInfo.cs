/*
 * Fills in the stock and recent-sales figures of one reference item. It reads branch numbers from
 * the query parameters and looks up stock at the receiving and source branches. It then trims the
 * other-store stock list and sums daily sales rows from the last 21 days into week_sale.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Domain.Common.Implement;
namespace EVMETOR.ESHOP5.Application.DCM
{
    /// <summary>
    /// 调拨单模块AppService
    /// </summary>
    public partial class DYAppService : BaseFSBusinessAppService<DYMasterDTO, DYDetailDTO, DYOrderDTO, DYItemDTO, BaseBarcodeQtyDTO, t_pm_sheet_master, t_pm_sheet_detail>
    {
        /// <summary>
        /// 更新商品库存信息
        /// </summary>
        /// <param name="obj">单据项与库存输出服务的绑定对象</param>
        /// <param name="loginBranchNo">登陆营业部编号</param>
        /// <param name="queryParams">查询附加参数，不同业务或不同授权系统需要的参数不同
        /// </param>
        public override void UpdateStockInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, dynamic> queryParams)
        {
            // A missing key leaves the branch number empty rather than failing.
            var branchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            var fromBranchNo = queryParams.ContainsKey("fromBranchNo") ? Convert.ToString(queryParams["fromBranchNo"]) : "";

            #region 调入方
            obj.stock_qty = getBranchStockQty(obj.item_no, branchNo);
            // other_stock holds the source branch's quantity, while stock_qty holds the receiving
            // branch's.
            obj.other_stock = getBranchStockQty(obj.item_no, fromBranchNo);
            //判断是否需要查询其它门店库存
            if (!String.IsNullOrWhiteSpace(fromBranchNo) && obj.isOtherStore)
            {
                // Removes the source branch, given both as the reference "FromShop" value and as
                // fromBranchNo, so only other stores remain.
                obj.StoreStock = obj.StoreStock.Where(p =>
                    p.branch_no != obj.ReferenceInfo[MallConstant.StockkeyMap["FromShop"]].ToString()
                    && p.branch_no != fromBranchNo).ToList();
            }
            #endregion
            // daysum rows match on the four-character prefix of branchNo; a shorter value,
            // including the empty default, is used as it is.
            string branchId = branchNo.Length >= 4 ? branchNo.Substring(0, 4) : branchNo;
            // The loop runs from 21 days ago through yesterday inclusive, giving 21 dates; today
            // is excluded.
            var nowDate = DateTime.Now.AddDays(-21);
            var yestordayDate = DateTime.Now.AddDays(-1);
            var listDays = new List<String>();
            //取近21天可销售天数的日期列表
            for (var i = nowDate; i.CompareTo(yestordayDate) <= 0; i = i.AddDays(1))
            {
                // Dates are formatted as text to match oper_date in the daysum rows.
                listDays.Add(i.ToString("yyyy-MM-dd"));
            }
            // Each row's net sale is so_qty + pos_qty + pos_send_qty - pos_ret_qty; for example 5
            // + 3 + 1 - 2 = 7.
            var ret = Repository.t_da_jxc_daysum.Where(p => p.item_no == obj.item_no && p.branch_no == branchId && listDays.Contains(p.oper_date))
                .Select(e => (e.so_qty + e.pos_qty + e.pos_send_qty - e.pos_ret_qty)).Sum();
            // A null or zero sum both give zero.
            if (ret == null || ret == 0)
                obj.week_sale = 0;
            else
                obj.week_sale = (decimal)ret;

        }




    }
}
