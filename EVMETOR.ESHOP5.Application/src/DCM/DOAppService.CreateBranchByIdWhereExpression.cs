/*
 * Extends the base class's branch filters with extra predicates on t_bd_branch_info, chosen from
 * the "type" query parameter and the login branch number, branch header and trade type. When
 * "type" is "0", the list is narrowed to the branch's own side: the area's class prefix, the login
 * branch's four-character prefix, or header "0000". Any other non-empty type narrows it to
 * candidate counterpart branches, excluding the login branch itself. An empty or missing type
 * returns the base filters unchanged.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.DCM.Contract;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.DCM
{
   public partial class DOAppService :BaseFSBusinessAppService<DOMasterDTO, DODetailDTO, DOOrderDTO,DOItemDTO,BaseBarcodeQtyDTO, t_im_sheet_master,t_im_sheet_detail>
    {
          public override List<System.Linq.Expressions.Expression<Func<t_bd_branch_info, bool>>> CreateBranchByIdWhereExpression(bool isArea, string areaNo,Dictionary<string, object> queryParams)
          { 
 
            List<System.Linq.Expressions.Expression<Func<t_bd_branch_info, bool>>> result= base.CreateBranchByIdWhereExpression(isArea, areaNo, queryParams);
            // Only "type" is read through a dynamic ToObject<string>() call; the other three keys
            // are cast directly, and any missing key becomes an empty string.
            string type = queryParams.ContainsKey("type") ? ((dynamic)queryParams["type"]).ToObject<string>() : "";
            string loginBranchNo=   (dynamic)(queryParams.ContainsKey("loginBranchNo")?queryParams["loginBranchNo"]:"");
            string branchHeader =   (dynamic)(queryParams.ContainsKey("branchHeader")?queryParams["branchHeader"]:"");
            string loginTradeType = (dynamic)(queryParams.ContainsKey("loginTradeType") ? queryParams["loginTradeType"] : "");
           if (!string.IsNullOrEmpty(type))
           {
               if ("0".Equals(type))
               {
                   if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
                    {
                        // Prefix match on the class number: areaNo "01" keeps branches whose
                        // branch_clsno starts with "01".
                        result.Add(e => e.branch_clsno.Substring(0, areaNo.Trim().Length) == areaNo.Trim());
                        var filterBranchNos = Repository.t_bd_branch_info.Where(c => (c.trade_type == "1" || c.branch_header != "0000") && c.IsClose != "1").Select(c => c.branch_no);
                        result.Add(e => !filterBranchNos.Contains(e.branch_no.Substring(0, 4)));
                    }
                   else if (loginBranchNo.Trim() != "0000" || !DcmInOut)
                   {
                       // Keeps the login branch and its sub-branches: login "0012" matches "0012"
                       // and "001201".
                       result.Add(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim());
                   }
                   else
                   {
                       result.Add(e => e.branch_header == "0000");
                   }
               }
               else if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
               {
                   result.Add(e => e.branch_header == "0000");
               }
               else if (loginBranchNo.Trim() != "0000" || !DcmInOut)
               {
                   result.Add(e => e.branch_no != loginBranchNo.Trim());
                   bool result_inOutFlg = _doSetSrv.TransferInChainStores();

                   // Type "8" targets are removed only for a type "8" login when the chain-store
                   // transfer flag is false.
                   if (loginTradeType == "8" && !result_inOutFlg) 
                   {
                       result.Add(e => e.trade_type != "8");
                   }
                   if (loginTradeType == "1")
                   {
                       result.Add(e => e.branch_header == loginBranchNo || e.trade_type == "0" || e.trade_type == "2");
                   }
                   else if (branchHeader != "0000")
                   {
                       result.Add(e => e.branch_header == branchHeader || e.branch_no == branchHeader);
                   }
                   else if (loginTradeType == "2")
                   {
                       result.Add(e => e.branch_header == "0000" );
                   }
                   else if (loginBranchNo.Trim()!= "0000")
                   {
                       result.Add(e=> e.branch_header == "0000" && e.trade_type != "1");
                   }
                   else
                   {
                       result.Add(e => e.branch_header == "0000");
                   }
               }
               else
               {
                   result.Add(e => e.branch_header == "0000");
               }
           }

            return result;
            
          }
    }
}
