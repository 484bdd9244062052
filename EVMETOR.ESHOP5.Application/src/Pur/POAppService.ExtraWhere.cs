/*
 * Builds the extra SQL filter for purchase item queries and turns a queried item into a refreshed
 * item row. GetExtraWhereSQL starts from a fixed stock filter. It then adds supplier conditions
 * from the query dictionary, a build-date window from purchase settings, and branch-scope
 * conditions taken from the current operator's branch. While doing so it sets isJiaMengPurchase.
 * GetItemsEx fills attribute names when enabled, converts the item, corrects the weighed quantity
 * and then refreshes the row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ISHOP4.BLL;
using EVMETOR.ISHOP4.MODEL;
using EVMETOR.ISHOP4.DAL;
using EVMETOR.ESHOP5.Domain.Common;
using System.Data.Entity;

namespace EVMETOR.ESHOP5.Application.Pur
{
	/// <summary>采购单据应用层操作</summary>
	public partial class POAppService : PurchaseBusinessAppService<POMasterDTO, PODetailDTO, POOrderDTO, POItemDTO, BaseBarcodeQtyDTO, t_pm_sheet_master, t_pm_sheet_detail>
	{
        public override string GetExtraWhereSQL(Dictionary<string, object> dicQueryParams)
		{
            // Rows with a null sale_flag pass; rows flagged '2' or '3' are dropped, and only
            // stocked or combined items are kept.
            string strSql = " and (bp.sale_flag is null or (bp.sale_flag <> '2' and bp.sale_flag <> '3')) and  (ii.item_stock = '1' or ii.combine_sta = '1') ";
            var trade_type = dicQueryParams.ContainsKey("TradeType") ? SIConverter.TryStr((dicQueryParams["TradeType"])) : "0";     
            // A present IsBranchLeague value must be text that bool.Parse accepts, otherwise the
            // parse throws.
            var isBranchLeague = dicQueryParams.ContainsKey("IsBranchLeague") ? (bool.Parse(SIConverter.TryStr(dicQueryParams["IsBranchLeague"], "false"))) : false;
            var branchHeader = dicQueryParams.ContainsKey("BranchHeader") ? EscapeSql(SIConverter.TryStr(dicQueryParams["BranchHeader"])) : "0000";
            var currentBranchNo = dicQueryParams.ContainsKey("CurrentBranchNo") ? EscapeSql(SIConverter.TryStr(dicQueryParams["CurrentBranchNo"])) : "";
            // A supplier condition is added only when supplyNo is present and non-empty after
            // escaping.
            if (dicQueryParams.ContainsKey("supplyNo"))
			{
                var supplyNo = EscapeSql(SIConverter.TryStr(dicQueryParams["supplyNo"]));
                if (!String.IsNullOrEmpty(supplyNo))
                {
                    if (_poSetSrv.UseMainSupply())
                    {
                        if (isBranchLeague)
                        {
                            // With trade type "1" and CurrentBranchNo "0102", both the item_self
                            // and the branch price checks use branch 0102; any other trade type
                            // uses the header branch.
                            string currBranchNo = trade_type == "1" ? currentBranchNo : branchHeader;
                            strSql += string.Format(@" and (exists(select top 1 1 from t_bd_item_self as item_self where item_self.branch_no = '{0}' and item_self.item_no = ii.item_no and status = '1') and exists(select top 1 1 from t_pc_branch_price as pc where pc.branch_no = '{0}' and pc.item_no = ii.item_no and pc.supcust_no = '{1}') )", currBranchNo, supplyNo);
                        }
                        else
                        {
                            // Without branch league, the main supplier setting narrows items to
                            // those whose main_supcust equals the supplier.
                            strSql += " and (ii.main_supcust = '" + supplyNo + "')";
                        }
                    }
                    else if (isBranchLeague)
                    {
                        string currBranchNo = trade_type == "1" ? currentBranchNo : branchHeader;
                        strSql += string.Format(@" and (exists(select top 1 1 from t_bd_item_self as item_self where item_self.branch_no = '{0}' and item_self.item_no = ii.item_no and status = '1') and exists(select top 1 1 from t_pc_branch_price as pc where pc.branch_no = '{0}' and pc.item_no = ii.item_no and pc.supcust_no = '{1}') )", currBranchNo, supplyNo);
                    }
                }
			}
            int days = _poSetSrv.PurBuildDaysItem();
            if (days > 0)
            {
                // With days = 7, items built before midnight seven days ago are excluded.
                strSql += string.Format(" AND (ii.build_date >= '{0:yyyy-MM-dd 00:00:00}') ", DateTime.Today.AddDays(-days));
            }
            var joinResult = from op in this.Repository.t_sys_operator
                             join br in Repository.t_bd_branch_info on op.branch_no equals br.branch_no
                             select new
                             {
                                 op,
                                 br
                             };

            // Yields null when the operator has no joined branch, and then no branch scope is
            // added.
            var br_trade_type = joinResult.Where(_ => _.op.oper_id == _curOperId).Select(_ => new
                {
                    branch_header = _.br.branch_header,
                    trade_type = _.br.trade_type
                }).FirstOrDefault();
            if (br_trade_type != null)
            {
                // A branch qualifies when its trade type is "1" or it has a header other than
                // "0000" or empty.
                if (br_trade_type.trade_type == "1" || (br_trade_type.branch_header != "0000" && br_trade_type.branch_header != ""))
                {
                    isJiaMengPurchase = true;

                    var currentBranch = EscapeSql(br_trade_type.trade_type == "1" ? this._curBranchNo : br_trade_type.branch_header);

                    strSql += " and ii.item_no in (select item_no from t_bd_item_self bis where bis.branch_no = '" + currentBranch + "' and bis.status = 1)";

                    // 如果使用主供应商进货，则需要剔除主供应商非此供应商采购的商品
                    var usemain = _poSetSrv.UseMainSupply();
                    if (usemain)
                    {
                        // A missing supplyNo becomes an empty string, so the subquery then looks
                        // for rows with an empty supcust_no.
                        var supcus_no = EscapeSql(Convert.ToString(dicQueryParams.ContainsKey("supplyNo") ? dicQueryParams["supplyNo"] : ""));
                        strSql += " and ii.item_no in (select item_no from t_pc_branch_price pbp where pbp.branch_no = '" + currentBranch + "' and supcust_no = '" + supcus_no + "')";
                    }
                }
            }
			// The result always begins with " and", so callers append it to an existing WHERE
			// clause.
			return strSql;
		}

		private void GetItemsEx(ref POItemDTO itemDTO, ref string msg, bool isProCodeOpen,
			bool bFreshItem, bool bFreshWgt, decimal decFreshAmt, decimal decFreshQty, POItemDTO item)
		{
			//补全商品自定义属性名称
			if (isProCodeOpen)
			{
				try
				{
					CompleteProCodeName_new(item);
				}
				catch (Exception e)
				{
					// A failure here is appended to msg instead of thrown, so the item is still
					// converted.
					msg = string.Format("{0};{1}:{2}", msg, "获取商品自定义属性失败", e.Message);
				}
			}
			itemDTO = Convert2ItemDTO_new(item);

			//定价称重后需要修正数量
			if (bFreshItem)
			{
				// Only weighed fresh items take the weighed quantity; others keep the converted
				// real_qty.
				if (bFreshWgt)
				{
					itemDTO.real_qty = decFreshQty;
				}
			}

			//刷新商品行
			FreshItem(itemDTO, bFreshItem, decFreshAmt, bFreshWgt);
			// Runs after FreshItem so it works on the amounts FreshItem has just set.
			RefreshItemDTO(itemDTO);
		}

		/// <summary>转义SQL字符串中的单引号</summary>
		private static string EscapeSql(string value)
		{
			// Doubling single quotes keeps values inside the quoted SQL literals built above; null
			// stays null.
			return value == null ? null : value.Replace("'", "''");
		}
	}
}
