/*
 * Builds the branch and data-permission filters for purchase reports. GetGrantBranch turns the
 * operator's branch and login mode into a comma-separated list of quoted branch numbers.
 * GetROWhere puts that list into raw SQL text for approved purchase-return (RO) sheets, together
 * with request conditions and the brand or class data grant. GetJiamengSupGrantItemNos collects
 * the item numbers a supplier covers for a branch or its header branch. It queries the supplier's
 * item master and the branch price table.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public abstract partial class BasePurchaseReportAppService<TReportDTO> : BaseReportAppService<TReportDTO>
        where TReportDTO : BaseReportDTO,new()
    {

        /// <summary>
        /// Returns text ready to drop into an SQL IN (...) list, for example branches 0001 and 0002
        /// give "'0001','0002'". Operator "1001" gets an empty string and is not restricted. For
        /// other operators, an empty result means no branches are granted, and GetROWhere turns
        /// that into a false condition.
        /// </summary>
        protected override string GetGrantBranch(string currentOperId, string currentBranchNo, bool isAreaLogin, string currentAreaNo,bool notChild=true)
        {
            string result = string.Empty;
            if (currentOperId != "1001")
            {
                var rep=new EvmetorRepository();
            
                List<string> lstBranch = new List<string>();

                List<string> lstBranchNo = new List<string>();

                // Head office "0000" builds an exclusion set first. Because && binds tighter than
                // ||, it holds every trade_type "1" branch plus trade_type "3" branches whose
                // header is not "0000".
                if (currentBranchNo == "0000" )
                {
                    //返回所有加盟商和加盟 兼营
                    var lstAllBranch =
                        rep.t_bd_branch_info.Where(b=>b.trade_type=="1"||b.trade_type=="3"&&b.branch_header!="0000")
                            .Select(b => b.branch_no).ToList();
                    
                    if (isAreaLogin)
                    {
                        // In area login, the grant service supplies the area's branches, and the
                        // exclusion set is removed from them.
                        var pp = _grantSrv.GetGrantBranchForSheet(currentOperId, currentBranchNo, isAreaLogin,currentAreaNo);
                        lstBranchNo = pp.GrantBranchNoList().FindAll(s => !lstAllBranch.Contains(s));

                    }
                    else
                    {
                        // Without area login, all branches of trade types 0, 2, 3 and 8 are taken,
                        // minus the exclusion set.
                        lstBranchNo =
                        rep.t_bd_branch_info.Where(b => (b.trade_type == "0"||b.trade_type == "2"||b.trade_type == "3"||b.trade_type == "8")&&!lstAllBranch.Contains(b.branch_no))
                            .Select(b => b.branch_no).ToList();
                    }
                        lstBranch = lstBranchNo.Select(e => string.Format("'{0}'", e)).ToList();
                        result = string.Join(",", lstBranch);
                }
                else
                {
                    //还要判断 当前单位是不是加盟商
                    //当前不是加盟商 即为连锁 直营 兼营的自己 
                 

                    if (rep.t_bd_branch_info.Any(t => t.branch_no == currentBranchNo && (t.trade_type == "1")))
                    {
                      
                        //有权限的加盟商
                        
                            lstBranchNo =
                           rep.t_bd_branch_info.Where(
                               b =>
                                  b.branch_no == currentBranchNo ||
                                   (b.trade_type == "3" && b.branch_header == currentBranchNo))
                               .Select(b => b.branch_no).ToList();
                            lstBranch = lstBranchNo.Select(e => string.Format("'{0}'", e)).ToList();
                            result = string.Join(",", lstBranch);
                    }
                    else
                    {
                        // Any other branch is limited to itself, still quoted so the IN list stays
                        // valid SQL.
                        result = string.Format("'{0}'", currentBranchNo);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns a distinct list of item numbers, which is empty when the branch has no header
        /// row to fall back to.
        /// </summary>
        protected virtual List<string> GetJiamengSupGrantItemNos(string sup_id,string currentBranchNo,string currentBranchTradeType)
        {
          var result=new List<string>();
            var b_no=currentBranchNo;
            // Branches that are not trade_type "1" use their branch_header in place of their own
            // number for both lookups.
            if(currentBranchTradeType!="1")
            {
                var header =
                 Repository.t_bd_branch_info
                     .Where(t => t.branch_no==currentBranchNo)
                     .Select(t => t.branch_header).FirstOrDefault();
                // Null covers both a missing branch row and a null header; either case ends with
                // an empty list.
                if (header != null)
                {
                    b_no = header;
                }
                else
                {
                    return result;
                }
            }

           // Items whose main supplier is sup_id, where that supplier is flagged "S" and granted
           // to b_no.
           var ss=  (from i in Repository.t_bd_item_info
                 join s in Repository.t_bd_supcust_info on i.main_supcust equals s.supcust_no
               where s.supcust_flag == "S" && s.branch_grant == b_no  && i.main_supcust == sup_id
               select i.item_no).ToList();

         // Items that have a branch price row for this supplier at b_no, even if their main
         // supplier differs.
         var mm= (from p in Repository.t_pc_branch_price
             where p.supcust_no == sup_id && p.branch_no==b_no
             select p.item_no).ToList();

         // Duplicates from the two sources are removed, so an item found by both queries appears
         // once.
         result= ss.Concat(mm).Distinct().ToList();
         return result;
        }

        /// <summary>
        /// 采购退货（RO）报表的 WHERE 子句：已审核退货单、请求的条件（参数见 GetParams）、机构授权与进价数据授权
        /// </summary>
        protected string GetROWhere(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, string currentOperId, string currentBranchNo, bool isAreaLogin, string currentAreaNo)
        {
            // The text is a bare WHERE clause with implicit joins between sheet master, sheet
            // detail and item info. The caller's FROM list must name all three tables.
            var strWhere = new System.Text.StringBuilder(@" WHERE t_pm_sheet_detail.sheet_no = t_pm_sheet_master.sheet_no AND t_bd_item_info.item_no = t_pm_sheet_detail.item_no
                AND t_pm_sheet_master.trans_no = 'RO' AND t_pm_sheet_master.approve_flag='1'");
            // A condition counts only when its key exists and its value is non-blank after
            // trimming. Blank values add no filter, and the matching @parameter is never
            // referenced.
            Func<string, bool> has = key => conditions.ContainsKey(key) && !string.IsNullOrEmpty(conditions[key].ToObject<string>().Trim());
            if (has("beginDate")) strWhere.Append(" AND t_pm_sheet_master.work_date >= @beginDate");
            if (has("endDate")) strWhere.Append(" AND t_pm_sheet_master.work_date <= @endDate");
            if (has("branch_no")) strWhere.Append(" AND t_pm_sheet_master.branch_no LIKE @branch_no");
            if (has("item_no")) strWhere.Append(" AND t_bd_item_info.item_no LIKE @item_no");
            if (has("item_clsno")) strWhere.Append(" AND t_bd_item_info.item_clsno LIKE @item_clsno");
            if (has("item_brand")) strWhere.Append(" AND t_bd_item_info.item_brand LIKE @item_brand");
            if (has("supcust_no")) strWhere.Append(" AND t_pm_sheet_master.supcust_no LIKE @supcust_no");
            // Only the first four characters of the sheet's branch_no are compared with branch
            // numbers in the chosen branch class. The branch grant below uses the same
            // four-character match.
            if (has("branch_area")) strWhere.Append(" AND LEFT(t_pm_sheet_master.branch_no,4) IN(SELECT branch_no FROM t_bd_branch_info WHERE branch_clsno like @branch_area)");
            if (currentOperId != "1001")
            {
                string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
                // An empty grant list gives "1=2", so the query returns no rows rather than
                // producing "IN()".
                strWhere.Append(string.IsNullOrEmpty(grantBranch) ? " AND 1=2" : " AND left(t_pm_sheet_master.branch_no,4) IN(" + grantBranch + ")");
            }
            DataRightType dataRightType;
            string grantValue;
            // CheckDataGrant runs for every operator, but its result affects the SQL only when
            // price data authorization is on.
            bool grant = CheckDataGrant(currentOperId, out dataRightType, out grantValue);
            if (UsePriceDataAuthorization())
            {
                // grantValue is placed into IN(...) as it stands, so it must already be a
                // comma-separated list of quoted codes. Without a grant, nothing is returned. Any
                // right type other than Brand or Class adds no item restriction.
                if (!grant)
                    strWhere.Append(" AND 1=2");
                else if (dataRightType == DataRightType.Brand && _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0") == "1")
                    strWhere.AppendFormat(" AND (t_bd_item_info.item_brand IN({0})) ", grantValue);
                else if (dataRightType == DataRightType.Brand)
                    strWhere.AppendFormat(" AND (left(t_bd_item_info.item_brand,2) IN({0}) OR left(t_bd_item_info.item_brand,1) IN({0})) ", grantValue);
                else if (dataRightType == DataRightType.Class)
                    strWhere.AppendFormat(" AND (left(t_bd_item_info.item_clsno,2) IN({0}) OR left(t_bd_item_info.item_clsno,1) IN({0})) ", grantValue);
            }
            return strWhere.ToString();
        }
    }
}
