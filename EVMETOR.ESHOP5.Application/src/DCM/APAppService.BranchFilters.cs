/*
 * Adds extra branch predicates on t_bd_branch_info to the lists built by the base class, driven by
 * the query parameters "type", "loginBranchNo", "branchHeader" and "loginTradeType". Both
 * overrides run the same rules. When type is "0", they keep either an area's branches under header
 * "0000" or the branches whose number starts with the login branch number. Any other non-empty
 * type filters by trade type, by the sheet's header branch and, optionally, by area prefix. A
 * missing or empty type returns the base list unchanged.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.DCM.Contract;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Transactions;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public partial class APAppService : BaseFSBusinessAppService<APMasterDTO, APDetailDTO, APOrderDTO, APItemDTO, BaseBarcodeQtyDTO,
                                                        t_im_sheet_master, t_im_sheet_detail>
    {
        public override List<Expression<Func<t_bd_branch_info, bool>>> CreateBranchByIdWhereExpression(bool isArea, string areaNo, Dictionary<string, object> queryParams)
        {
            List<Expression<Func<t_bd_branch_info, bool>>> list = base.CreateBranchByIdWhereExpression(isArea, areaNo, queryParams);
            // "type" is read through a dynamic ToObject<string>() call, so its stored value must
            // expose that method; the other three keys are cast straight to string, and each
            // missing key becomes an empty string.
            string str = queryParams.ContainsKey("type") ? ((dynamic)queryParams["type"]).ToObject<string>() : "";
            string loginBranchNo = queryParams.ContainsKey("loginBranchNo") ? (dynamic)queryParams["loginBranchNo"] : "";
            string sheetBranchNo = queryParams.ContainsKey("branchHeader") ? (dynamic)queryParams["branchHeader"] : "";
            string loginTradeType = queryParams.ContainsKey("loginTradeType") ? (dynamic)queryParams["loginTradeType"] : "";

            if (!string.IsNullOrEmpty(str))
            {
                if ("0".Equals(str))
                {
                    // A blank areaNo falls through to the login-branch rule, even when isArea is
                    // true.
                    if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
                    {
                        // Example: areaNo " 01 " trims to "01" and keeps branches with
                        // branch_clsno "01", trade_type not "1" and branch_header "0000".
                        list.Add(e => e.branch_clsno == areaNo.Trim() && e.trade_type != "1" && e.branch_header == "0000");
                    }
                    else
                    {
                        // Login branch "0000" adds no restriction; for "0102", only branches whose
                        // branch_no begins with "0102" remain.
                        if (loginBranchNo.Trim() != "0000")
                            list.Add(e => e.branch_no.Substring(0, 4)== loginBranchNo.Trim());
                    }
                        
                }
                else
                {
                    // The TransferInChainStores setting decides whether a login trade type "8" is
                    // narrowed to trade-type "3" branches.
                    var chainTransferInBranchHeader = _apSetSrv.TransferInChainStores();
                    if (loginTradeType == "8" && !chainTransferInBranchHeader)
                    {
                        list.Add(e => e.trade_type == "3");
                    }

                    // The "0000" test uses the untrimmed value, while the predicate compares
                    // against the trimmed one.
                    if (sheetBranchNo != "0000")
                        list.Add(e => e.branch_header == sheetBranchNo.Trim());
                    else
                        list.Add(e => e.trade_type != "1" && e.branch_header == "0000");


                    // The prefix match means areaNo "01" also keeps branch_clsno "0103".
                    if (OnlyShowAreaBranch && !string.IsNullOrEmpty(areaNo.Trim()))
                    {
                        list.Add(e => e.branch_clsno.StartsWith(areaNo.Trim()));
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// Applies the same rules as CreateBranchByIdWhereExpression, but starts from
        /// base.CreateBranchWhereExpression, so an edit to either method's rules must be copied to
        /// the other.
        /// </summary>
        public override List<Expression<Func<t_bd_branch_info, bool>>> CreateBranchWhereExpression(bool isArea, string areaNo, Dictionary<string, object> queryParams)
        {
            List<Expression<Func<t_bd_branch_info, bool>>> list = base.CreateBranchWhereExpression(isArea, areaNo, queryParams);
            string str = queryParams.ContainsKey("type") ? ((dynamic)queryParams["type"]).ToObject<string>() : "";
            string loginBranchNo = queryParams.ContainsKey("loginBranchNo") ? (dynamic)queryParams["loginBranchNo"] : "";
            string sheetBranchNo = queryParams.ContainsKey("branchHeader") ? (dynamic)queryParams["branchHeader"] : "";
            string loginTradeType = queryParams.ContainsKey("loginTradeType") ? (dynamic)queryParams["loginTradeType"] : "";

            if (!string.IsNullOrEmpty(str))
            {
                if ("0".Equals(str))
                {
                    if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
                    {
                        list.Add(e => e.branch_clsno == areaNo.Trim() && e.trade_type != "1" && e.branch_header == "0000");
                    }
                    else
                    {
                        if (loginBranchNo.Trim() != "0000")
                            list.Add(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim());
                    }

                }
                else
                {
                    var chainTransferInBranchHeader = _apSetSrv.TransferInChainStores();
                    if (loginTradeType == "8" && !chainTransferInBranchHeader)
                    {
                        list.Add(e => e.trade_type == "3");
                    }

                    if (sheetBranchNo != "0000")
                        list.Add(e => e.branch_header == sheetBranchNo.Trim());
                    else
                        list.Add(e => e.trade_type != "1" && e.branch_header == "0000");


                    if (OnlyShowAreaBranch && !string.IsNullOrEmpty(areaNo.Trim()))
                    {
                        list.Add(e => e.branch_clsno.StartsWith(areaNo.Trim()));
                    }
                }
            }

            return list;
        }
    }
}
