/*
 * Builds extra SQL filter text for an item query by appending clauses that reference the item
 * alias ii. It reads trade type, branch-league flag, branch header and current branch from the
 * query parameters. It then adds supplier filters, a build-date window from purchase settings, and
 * own-item filters based on the logged-in operator's branch. Every fragment begins with "and", so
 * callers must append the result after an existing WHERE condition; an empty string means no extra
 * filtering.
 */
using System;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using EVMETOR.ESHOP5.Domain.Pur;
using System.Linq;
using EVMETOR.ESHOP5.PublicComponent;
using System.Data.SqlClient;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class RTAppService : PurchaseBusinessAppService<RTMasterDTO, RTDetailDTO, RTOrderDTO, RTItemDTO, BaseBarcodeQtyDTO, t_pm_sheet_master, t_pm_sheet_detail>
    {
        public override string GetExtraWhereSQL(Dictionary<string, object> dicQueryParams)
        {
            // Defaults apply when a key is missing: trade type "0", not a league branch, header
            // "0000" and an empty current branch.
            string trade_type = "0";
            if (dicQueryParams.ContainsKey("TradeType"))
                trade_type = SIConverter.TryStr(dicQueryParams["TradeType"]);
            bool IsBranchLeague = false;
            if (dicQueryParams.ContainsKey("IsBranchLeague"))
                IsBranchLeague = bool.Parse(SIConverter.TryStr(dicQueryParams["IsBranchLeague"], "false"));
            string m_sBranchHeader = "0000";
            if (dicQueryParams.ContainsKey("BranchHeader"))
                m_sBranchHeader = SIConverter.TryStr(dicQueryParams["BranchHeader"]);
            string m_sBranchNo = "";
            if (dicQueryParams.ContainsKey("CurrentBranchNo"))
                m_sBranchNo = SIConverter.TryStr(dicQueryParams["CurrentBranchNo"]);

            string strExWhere = "";
            // Supplier filtering happens only when purchase settings use a main supplier and a
            // non-empty supplyNo was passed.
            if (_poSetSrv.UseMainSupply() && dicQueryParams.ContainsKey("supplyNo"))
            {
                string supply_no = SIConverter.TryStr(dicQueryParams["supplyNo"]);
                if (!String.IsNullOrEmpty(supply_no))
                {
                    if (_poSetSrv.UseMainSupply())
                    {
                        if (IsBranchLeague)
                        {
                            // Trade type "1" filters on the current branch; any other trade type
                            // filters on the branch header.
                            string strSelfBranchNo = trade_type == "1" ? m_sBranchNo : m_sBranchHeader;
                            // Both EXISTS checks must hold: the item is active in the branch's
                            // own-item table and the branch has a price row for this supplier.
                            strExWhere +=
                            string.Format(@" and (exists(select top 1 1 from t_bd_item_self as item_self where item_self.branch_no = '{0}' and item_self.item_no = ii.item_no and status = '1') and exists(select top 1 1 from t_pc_branch_price as pc where pc.branch_no = '{0}' and pc.item_no = ii.item_no and pc.supcust_no = '{1}') )", EscapeSqlValue(strSelfBranchNo), EscapeSqlValue(supply_no));
                        }
                        else
                        {
                            // Outside a league, the filter is simply the item's main supplier
                            // column.
                            strExWhere += @" and (ii.main_supcust = '" + EscapeSqlValue(supply_no) + "')";
                        }
                    }
                    else if (IsBranchLeague)
                    {
                        string strSelfBranchNo = trade_type == "1" ? m_sBranchNo : m_sBranchHeader;
                        strExWhere += string.Format(@" and (exists(select top 1 1 from t_bd_item_self as item_self where item_self.branch_no = '{0}' and item_self.item_no = ii.item_no and status = '1') and exists(select top 1 1 from t_pc_branch_price as pc where pc.branch_no = '{0}' and pc.item_no = ii.item_no and pc.supcust_no = '{1}') )", EscapeSqlValue(strSelfBranchNo), EscapeSqlValue(supply_no));
                    }
                }
            }


            int iBuildDays = _poSetSrv.PurBuildDaysItem();
            if (iBuildDays > 0)
            {
                // With a setting of 30, only items whose build_date is at or after midnight 30
                // days before today remain; zero or less adds no date filter.
                strExWhere += string.Format(@" AND (ii.build_date >= '{0:yyyy-MM-dd 00:00:00}') ", DateTime.Today.AddDays(-iBuildDays));
            }

            // Looks up the logged-in operator's branch; when no operator matches, FirstOrDefault
            // yields null and the branch filters below are skipped.
            var result_branch = (from op in Repository.t_sys_operator
                                 join br in Repository.t_bd_branch_info on op.branch_no equals br.branch_no
                                 where op.oper_id == GlobalContext.Gvar.OperId
                                 select new
                                 {
                                     branch_header = br.branch_header,
                                     trade_type = br.trade_type
                                 }
           ).FirstOrDefault();
            if (result_branch != null)
            {
                // Applies to trade type "1" branches or to branches with a real header, meaning
                // neither "0000" nor empty.
                if (result_branch.trade_type == "1" || (result_branch.branch_header != "0000" && result_branch.branch_header != ""))
                {
                    string strSelfBranchNo = result_branch.trade_type == "1" ? m_sBranchNo : result_branch.branch_header;
                    strExWhere += @" and ii.item_no in (select item_no from t_bd_item_self bis where bis.branch_no = '" + EscapeSqlValue(strSelfBranchNo) + @"' and bis.status = 1)";
                    if (_poSetSrv.UseMainSupply())
                    {
                        // A missing supplyNo becomes an empty string, so the price filter then
                        // matches rows whose supcust_no is ''.
                        string strsupplyNo = dicQueryParams.ContainsKey("supplyNo") ? Convert.ToString(dicQueryParams["supplyNo"]) : "";
                        strExWhere += @" and ii.item_no in (select item_no from t_pc_branch_price pbp where pbp.branch_no = '" + EscapeSqlValue(strSelfBranchNo) + @"' and supcust_no = '" + EscapeSqlValue(strsupplyNo) + @"')";
                    }
                }
            }
            return strExWhere;
        }

        private static string EscapeSqlValue(string value)
        {
            // Doubles each single quote, turning a'b into a''b, so the value stays inside its
            // quoted SQL literal; null passes through and concatenates as empty text.
            return value == null ? null : value.Replace("'", "''");
        }


    }
}
