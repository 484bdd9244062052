/*
 * Narrows the branch filter from the base class with extra predicates chosen by the "type" query
 * parameter, to pick branches for transfers in or out. The value "0" selects the transfer-in rules
 * and any other non-empty value selects the transfer-out rules. Whether a login of "0000" is
 * treated specially depends on DcmInOut. Each added predicate is appended to the base list and is
 * expected to be combined with it.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.DCM;
using EVMETOR.ESHOP5.Domain.DCM.Contract;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public partial class DIAppService : BaseFSBusinessAppService<DIMasterDTO, DIDetailDTO, DIOrderDTO, DIItemDTO,
        BaseBarcodeQtyDTO, t_im_sheet_master, t_im_sheet_detail>
    {
        public override List<System.Linq.Expressions.Expression<Func<t_bd_branch_info, bool>>> CreateBranchWhereExpression(bool isArea, string areaNo, Dictionary<string, object> queryParams)
        {
            // The base predicates are kept, and every rule below only adds to them.
            var whereExp = base.CreateBranchWhereExpression(isArea, areaNo, queryParams);
            //分页加载门店目前增加了参数  用于判断是否加载自家部门的门店
            string type = queryParams.ContainsKey("type") ? ((dynamic)queryParams["type"]).ToObject<string>() : "";
            // Missing keys fall back to "", so later comparisons such as != "0000" count an absent
            // value as a non-head-office login.
            string loginBranchNo = queryParams.ContainsKey("loginBranchNo") ? (dynamic)queryParams["loginBranchNo"] : "";
            string branchHeader = queryParams.ContainsKey("branchHeader") ? (dynamic)queryParams["branchHeader"] : "";
            string loginTradeType = queryParams.ContainsKey("loginTradeType") ? (dynamic)queryParams["loginTradeType"] : "";

            // An empty or missing type leaves the base predicates unchanged.
            if (!string.IsNullOrEmpty(type))
            {
                //调入参数写0
                if ("0".Equals(type.ToString()))
                {
                    //判断门店的3.4位
                    if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
                    {
                        // Area prefix match: areaNo " 03 " trims to "03", so branch_clsno "0315"
                        // passes and "0415" does not.
                        whereExp.Add(e => e.branch_clsno.Substring(0, areaNo.Trim().Length) == areaNo.Trim());
                    }
                    else if (loginBranchNo.Trim() != "0000" || !DcmInOut)
                    {
                        // Keeps branches under the login's four-character code: login "0102" keeps
                        // branch_no "010205".
                        whereExp.Add(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim());
                    }
                    else
                    {
                        //当总仓网点失去管控
                        var branches = Repository.t_bd_branch_info.Where(t => t.trade_type == "1").Select(e => e.branch_no).ToList();
                        // Branch numbers of trade_type "1" are loaded into a list first, so the
                        // predicate tests branch_no prefixes against that in-memory list.
                        whereExp.Add(e => e.branch_header == "0000" || branches.Any(s => e.branch_no.StartsWith(s)));// 门店所属网点的类型为供应中心
                    }
                }
                else
                {
                    // 调出参数随便写点什么，不要写0
                    if (!isArea || string.IsNullOrEmpty(areaNo.Trim()))
                    {
                        // This block runs only when no area is given; with an area, transfer-out
                        // adds nothing here.
                        if (loginBranchNo.Trim() != "0000" || !DcmInOut)
                        {
                            // The login branch is never offered as a target for its own transfer.
                            whereExp.Add(e => e.branch_no != loginBranchNo.Trim());

                            //如果ts_param 开启调拨后直接完成设置，业务生成的调出单，登陆的仓库为0000，不控制门店的加载
                            var chainShare = _doSetSrv.TransferInChainStores();

                            // A login of trade_type "8" hides other type "8" branches unless
                            // TransferInChainStores returns true.
                            if (loginTradeType == "8" && !chainShare)
                            {
                                whereExp.Add(e => e.trade_type != "8");
                            }

                            //当为供应中心时
                            if (loginTradeType == "1")
                            {
                                // A supply-center login sees its own branches plus those of trade
                                // types "0" and "2".
                                whereExp.Add(e => (e.branch_header == loginBranchNo || e.trade_type == "0" || e.trade_type == "2"));
                            }
                            else if (branchHeader != "0000")
                            {
                                whereExp.Add(e => e.branch_header == branchHeader || e.branch_no == branchHeader);
                            }
                            else
                            {
                                whereExp.Add(e => e.branch_header == "0000" && e.trade_type != "1");
                            }
                        }
                        else
                        {
                            // A "0000" login with DcmInOut enabled sees only head-office branches,
                            // excluding supply centers.
                            whereExp.Add(e => e.branch_header == "0000" && e.trade_type != "1");
                        }
                    }
                }
            }

            return whereExp;
        }
    }
}
