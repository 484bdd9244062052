/*
 * Extends the branch filters built by the base service with extra conditions on t_bd_branch_info,
 * driven by the query parameters "type", "loginBranchNo" and "branchHeader". Each override takes
 * the base list, appends expressions to it and returns that same list. Both apply the same rules.
 * An empty or missing "type" adds nothing, "0" narrows by area or by login branch prefix, and any
 * other value narrows by branch header and trade type.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;


using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Security.Cryptography;
using Newtonsoft.Json;

using Quartz;
using EVMETOR.ESHOP5.Domain;
using System.Net.Http;

namespace EVMETOR.ESHOP5.Application.DCM
{
    //大药单业务
    public partial class DYAppService : BaseFSBusinessAppService<DYMasterDTO, DYDetailDTO, DYOrderDTO, DYItemDTO, BaseBarcodeQtyDTO, t_pm_sheet_master, t_pm_sheet_detail>

    {
        public override List<System.Linq.Expressions.Expression<Func<t_bd_branch_info, bool>>> CreateBranchByIdWhereExpression(bool isArea, string areaNo, Dictionary<string, dynamic> queryParams)
        {
            var excs = base.CreateBranchByIdWhereExpression(isArea, areaNo, queryParams);

            // A missing key yields an empty string; "type" goes through ToObject<string>, while
            // the other two values are assigned directly from the dynamic entries.
            string type = queryParams.ContainsKey("type") ? queryParams["type"].ToObject<string>() : "";
            string loginBranchNo = queryParams.ContainsKey("loginBranchNo") ? queryParams["loginBranchNo"] : "";
            string branchHeader = queryParams.ContainsKey("branchHeader") ? queryParams["branchHeader"] : "";
            if(!String.IsNullOrEmpty(type))
            {
                if ("0".Equals(type))
                {
                    if(isArea && !String.IsNullOrEmpty(areaNo.Trim()))
                    {
                        // Keeps branches in the area class whose trade type is not "1", plus any
                        // branch whose header is "0000"; areaNo is only trimmed once isArea is
                        // true.
                        excs.Add(e => (e.branch_clsno.StartsWith(areaNo.Trim()) && e.trade_type != "1")
                        || e.branch_header == ("0000"));
                    }
                    else
                    {
                        if(loginBranchNo.Trim() != "0000")
                        {
                            // Prefix match: login "0101" keeps branch "010105" but not "020105"; a
                            // login of "0000" adds nothing here.
                            excs.Add(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim());
                            
                        }
                    }
                }
                else
                {
                    // Unlike the type "0" path, loginBranchNo is compared here without trimming.
                    if(loginBranchNo != "0000")
                    {
                        if(branchHeader != "0000")
                        {
                            // A specific header restricts the result to exactly that one branch.
                            excs.Add(e => e.branch_no == branchHeader.Trim());
                        }
                        else
                        {
                            excs.Add(e => e.trade_type != "1");
                        }
                    }

                    else
                        excs.Add(e => e.trade_type != "1");

                    // Added for every non-"0" type after either choice above, so trade type "3" is
                    // always excluded there.
                    excs.Add(e => e.trade_type != "3");
                
                // With OnlyShowAreaBranch set, a non-blank area further limits results by class
                // prefix, e.g. area "01" keeps clsno "0102".
                if (OnlyShowAreaBranch && (! String.IsNullOrEmpty(areaNo.Trim())))
                { 
                    excs.Add(e => e.branch_clsno.StartsWith(areaNo.Trim()));
                }
                   }
            }
            return excs;
        }
        public override List<System.Linq.Expressions.Expression<Func<t_bd_branch_info, bool>>> CreateBranchWhereExpression(bool isArea, string areaNo, Dictionary<string, dynamic> queryParams)
        {
            var excs = base.CreateBranchWhereExpression(isArea, areaNo, queryParams);
            string type = queryParams.ContainsKey("type") ? queryParams["type"].ToObject<string>() : "";
            string loginBranchNo = queryParams.ContainsKey("loginBranchNo") ? queryParams["loginBranchNo"] : "";
            string branchHeader = queryParams.ContainsKey("branchHeader") ? queryParams["branchHeader"] : "";
            string loginTradeType = queryParams.ContainsKey("loginTradeType") ? queryParams["loginTradeType"] : "";
            
            if(!String.IsNullOrEmpty(type))
            {
                if ("0".Equals(type))
                {
                    if (isArea && !String.IsNullOrEmpty(areaNo.Trim()))
                    {
                        excs.Add(e => (e.branch_clsno.StartsWith(areaNo.Trim()) && e.trade_type != "1")
                            || e.branch_header == ("0000"));
                    }
                    else
                    {
                        if(loginBranchNo.Trim() != "0000")
                        {
                            excs.Add(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim());
                        }
                    }
                }
                else
                {
                    if(loginBranchNo!="0000")
                    {
                        // Here branchHeader is trimmed before the "0000" test, so a padded "0000 "
                        // takes the trade-type filter instead.
                        if(branchHeader.Trim()!="0000")
                        {
                            excs.Add(e => e.branch_no == branchHeader.Trim());
                        }
                        else
                        {
                            excs.Add(e => e.trade_type != "1");
                        }
                    }

                    else
                        excs.Add(e => e.trade_type != "1");

                    excs.Add(e => e.trade_type != "3");
                

                if (OnlyShowAreaBranch && (!String.IsNullOrEmpty(areaNo.Trim())))
                {
                    excs.Add(e => e.branch_clsno.StartsWith(areaNo.Trim()));
                }
            }
        }
            // With no "type", this is exactly the list the base method returned.
            return excs;
        }
    }
}
