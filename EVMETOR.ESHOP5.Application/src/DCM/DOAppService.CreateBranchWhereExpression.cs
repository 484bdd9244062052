/*
 * Builds the list of filter expressions that decides which branch records may be offered on a
 * logistics order, adding rules on top of the base class's filters. The rules depend on the
 * request's type flag, the login branch, its head branch and trade type, whether an area is
 * chosen, the DcmInOut setting and a setting read from _doSetSrv.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.DCM.Contract;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ISHOP4.BLL;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.DCM
{
    /// <summary>
    /// 物流单申请
    /// </summary>
    public partial class DOAppService : BaseFSBusinessAppService<DOMasterDTO, DODetailDTO, DOOrderDTO, DOItemDTO,
         BaseBarcodeQtyDTO, t_im_sheet_master, t_im_sheet_detail>
    {
        public override List<Expression<Func<t_bd_branch_info, bool>>> CreateBranchWhereExpression(bool isArea, string areaNo, Dictionary<string, dynamic> queryParams)
        {
            List<Expression<Func<t_bd_branch_info, bool>>> where = base.CreateBranchWhereExpression(isArea, areaNo, queryParams);
            // Only "type" goes through ToObject<string>; the other keys are assigned straight from
            // the dynamic value. If type is empty, only the base filters are returned.
            string type = queryParams.ContainsKey("type") ? queryParams["type"].ToObject<string>() : "";
            string pcFlag = type;
            string loginBranchNo = queryParams.ContainsKey("loginBranchNo") ? queryParams["loginBranchNo"] : "";
            string branchHeader = queryParams.ContainsKey("branchHeader") ? queryParams["branchHeader"] : "";
            string loginTradeType = queryParams.ContainsKey("loginTradeType") ? queryParams["loginTradeType"] : "";
            if (!String.IsNullOrEmpty(pcFlag))
            {
                if ("0".Equals(pcFlag))
                { //总部显示门店和配送中心
                    // With an area, a branch's branch_clsno must start with the trimmed area code;
                    // for "01" its first two characters must equal "01".
                    if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
                    {
                        where.Add(e => e.branch_clsno.Substring(0, areaNo.Trim().Length) == areaNo.Trim());
                        // This query is not run here; it is built into the filter below. Any
                        // branch whose first four branch_no characters match an open branch with
                        // trade_type "1" or a header other than "0000" is excluded.
                        var filterBranchNos = Repository.t_bd_branch_info.Where(c => (c.trade_type == "1"
                        || c.branch_header != "0000") && c.IsClose != "1")
                            .Select(c => c.branch_no);
                        where.Add(e => !filterBranchNos.Contains(e.branch_no.Substring(0, 4)));
                    }
                    else if (loginBranchNo.Trim() != "0000" || !DcmInOut)
                    { //登录门店不是总部时，总部不允许选择
                        where.Add(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim());
                        // 登录总部时允许选择
                    }
                    else
                    {
                        where.Add(e => e.branch_header == "0000");
                    }
                }
                else if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
                {
                    where.Add(e => e.branch_header == "0000");
                }
                else if (loginBranchNo.Trim() != "0000" || !DcmInOut)
                {
                    where.Add(e => e.branch_no != loginBranchNo.Trim());
                    // The setting is read only on this path, and only matters when the login trade
                    // type is "8".
                    var enable = _doSetSrv.TransferInChainStores();
                    if (loginTradeType == "8" && !enable)
                    {
                        where.Add(e => e.trade_type != "8");
                    }
                    // The order of these checks matters. Trade type "1" wins over the head-branch
                    // rule, so type "2" with a branchHeader of "0005" follows the header rule, not
                    // the "2" rule.
                    if (loginTradeType == "1")
                    {//仓库 允许选择本总店、配送中心,不区分总部和门店
                        where.Add(e => e.branch_header == loginBranchNo || e.trade_type == "0" || e.trade_type == "2");
                    }
                    else if (branchHeader != "0000")
                    {
                        where.Add(e => e.branch_header == branchHeader || e.branch_no == branchHeader);
                    }
                    else if (loginTradeType == "2")
                    {
                        where.Add(e => e.branch_header == "0000");
                    }
                    else if (loginBranchNo.Trim() != "0000")
                    {
                        where.Add(e => e.branch_header == "0000" && e.trade_type != "1");
                    }
                    else
                    {
                        where.Add(e => e.branch_header == "0000");
                    }
                }
                else
                {
                    where.Add(e => e.branch_header == "0000");
                }
            }
            // The returned list includes the base filters plus any added here.
            return where;
        }
    }
}
