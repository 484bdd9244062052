/*
 * Turns a dictionary of query parameters into a list of filter expressions over InnerItemInfo for
 * the purchase-order service. Missing keys fall back to fixed defaults before any expression is
 * built. The sale-flag filter is always the first entry. A supplier condition follows only when
 * main-supplier purchasing is enabled and a non-empty supplyNo is given.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
namespace EVMETOR.ESHOP5.Application.Pur
{
	/// <summary>
	/// 采购单基础服务
	/// </summary>
	public partial class POAppService: PurchaseBusinessAppService<POMasterDTO, PODetailDTO, POOrderDTO, POItemDTO, BaseBarcodeQtyDTO, t_pm_sheet_master, t_pm_sheet_detail>
	{

		/// <summary>
		/// 创建WHERE的表达式集合(不包括供应商条件)
		/// </summary>
		/// <param name="dicQueryParams"></param>
		/// <returns></returns>
		private List<Expression<Func<InnerItemInfo, bool>>> CreateBaseWhereExpr(Dictionary<string, dynamic> dicQueryParams) {
			string tradeType = dicQueryParams.ContainsKey("TradeType") ? SIConverter.TryStr(dicQueryParams["TradeType"]) : "0";
			// A missing key gives false; a present value goes through TryStr with "false" as its
			// fallback, then bool.Parse.
			bool isbranchSelf = dicQueryParams.ContainsKey("IsBranchLeague") ? bool.Parse(SIConverter.TryStr(dicQueryParams["IsBranchLeague"], "false")) : false;
			string branchHeader = dicQueryParams.ContainsKey("BranchHeader") ? SIConverter.TryStr(dicQueryParams["BranchHeader"]) : "0000";
			string currentBranchNo = dicQueryParams.ContainsKey("CurrentBranchNo") ? SIConverter.TryStr(dicQueryParams["CurrentBranchNo"]) : "";
			var exprs = new List<Expression<Func<InnerItemInfo, bool>>>();
			exprs.Add(t => t.sale_flag != "2" && t.sale_flag != "3"); // 停售和停购不予显示

            // 是否优先使用主供应商进货的判定
            if (_poSetSrv.UseMainSupply() && dicQueryParams.ContainsKey("supplyNo"))
			{
                string supplyNo = SIConverter.TryStr(dicQueryParams["supplyNo"]);
                if (!string.IsNullOrEmpty(supplyNo))
                {
                    if (isbranchSelf)
                    {
                        // TradeType "1" picks the current branch; any other value, including the
                        // default "0", picks the branch header, which defaults to "0000".
                        var branchNo = (tradeType == "1" ? currentBranchNo : branchHeader);
                        // 主供应商条件(这里只判定分店商品的情况，首先该商品在此分店启用，这时候分店商品价格生效)
                        exprs.Add(a => Repository.t_bd_item_self.Select(s => s).Where(b => b.branch_no == branchNo && a.item_no == b.item_no && b.status == "1").Any()
						&& Repository.t_pc_branch_price.Select(pc => pc).Where(b => b.branch_no == branchNo && b.item_no == a.item_no && b.supcust_no == supplyNo).Any());
                    }
                    else
                    {
                        // 门店主供条件
                        exprs.Add(t => t.main_supcust.Equals(supplyNo));
                    }
                }
				
			}
			return exprs;
		}
	}
}
