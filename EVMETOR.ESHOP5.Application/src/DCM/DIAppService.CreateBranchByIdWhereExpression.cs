/*
 * Builds the list of branch filters for this service's branch lookup by taking the base filters
 * and appending extra predicates chosen from the query parameters. The "type" entry picks the
 * path: "0" narrows to an area prefix, the login branch's prefix, or, for head office "0000" with
 * DcmInOut on, head-office branches plus branches prefixed by any trade_type "1" branch number.
 * Any other non-empty type excludes the login branch and narrows by trade type and branch header.
 * An empty type returns the base filters unchanged.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Domain.DCM.Contract;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public partial class DIAppService : BaseFSBusinessAppService<DIMasterDTO, DIDetailDTO, DIOrderDTO, DIItemDTO, BaseBarcodeQtyDTO, t_im_sheet_master, t_im_sheet_detail>
    {
        public override List<Expression<Func<t_bd_branch_info, bool>>> CreateBranchByIdWhereExpression(bool isArea, string areaNo, Dictionary<string, object> queryParams)
        {
            // Predicates below are only appended, so base filters always stay in the list.
            List<Expression<Func<t_bd_branch_info, bool>>> whereExps = base.CreateBranchByIdWhereExpression(isArea, areaNo, queryParams);

            // "type" is converted with ToObject, so its value must support that call, while the
            // other three are cast straight to string; a missing key yields "".
            string type = queryParams.ContainsKey("type") ? ((dynamic)queryParams["type"]).ToObject<string>() : "";
            string loginBranchNo = (dynamic)(queryParams.ContainsKey("loginBranchNo") ? queryParams["loginBranchNo"] : "");
            string branchHeader = (dynamic)(queryParams.ContainsKey("branchHeader") ? queryParams["branchHeader"] : "");
            string tradeType = (dynamic)(queryParams.ContainsKey("loginTradeType") ? queryParams["loginTradeType"] : "");

            if (!string.IsNullOrEmpty(type))
            {
                if ("0".Equals(type))//调入
                {
                    if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
                    {
                        // Example: areaNo "01" keeps branches whose branch_clsno starts with "01".
                        whereExps.Add(e => e.branch_clsno.Substring(0, areaNo.Trim().Length) == areaNo.Trim());
                    }
                    else if (loginBranchNo.Trim() != "0000" || !this.DcmInOut)
                    {
                        // Keeps branches whose first four characters equal the login branch, e.g.
                        // "0001" matches "000105".
                        whereExps.Add(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim());
                    }
                    else
                    {
                        // Branch numbers are loaded into memory here, then matched by prefix
                        // inside the predicate.
                        var branches = Repository.t_bd_branch_info.Where(t => t.trade_type == "1").Select(e => e.branch_no).ToList();
                        whereExps.Add(e => e.branch_header == "0000" || branches.Any(s => e.branch_no.StartsWith(s)));
                    }
                }
                else
                {
                    // Area-scoped requests with a non-blank areaNo get no extra filter on this
                    // path.
                    if (!isArea || string.IsNullOrEmpty(areaNo.Trim()))
                    {
                        if (loginBranchNo.Trim() != "0000" || !this.DcmInOut)
                        {
                            whereExps.Add(e => e.branch_no != loginBranchNo.Trim());

                            var isTransferInDc = _doSetSrv.TransferInChainStores();
                            if (tradeType == "8" && !isTransferInDc)//连锁配送独立委托：如果没有配置调入连锁门店则只显示发货仓库
                            {
                                whereExps.Add(e => e.trade_type != "8");
                            }
                            if (tradeType == "1")
                            {
                                // Uses loginBranchNo untrimmed, unlike the exclusion above.
                                whereExps.Add(e => e.branch_header == loginBranchNo || e.trade_type == "0" || e.trade_type == "2");
                            }
                            else
                            {
                                if (branchHeader != "0000")
                                    whereExps.Add(e => e.branch_header == branchHeader || (e.branch_no == branchHeader));
                                else
                                    whereExps.Add(e => e.branch_header == "0000" && e.trade_type != "1");
                            }
                        }
                        else
                        {
                            whereExps.Add(e => e.branch_header == "0000" && e.trade_type != "1");
                        }
                    }
                }
            }

            // When type is empty, this is exactly the base list.
            return whereExps;
        }
    }
}
