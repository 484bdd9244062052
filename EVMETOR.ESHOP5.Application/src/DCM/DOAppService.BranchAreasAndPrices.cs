/*
 * Partial DOAppService overrides that shape branch-area lists and filters, pick the branch whose
 * price scheme applies to a transfer, and build the totals footer row. Request parameters arrive
 * as a string-keyed dictionary whose values are read through dynamic ToObject<string>(), as
 * Newtonsoft JSON tokens allow, so non-token values fail at run time. Both GetSchemePrice methods
 * may replace the login branch with the target branch's four-character prefix before calling the
 * base price lookup. The dictionary overload calls the base lookup directly, so its remapping is
 * not applied a second time.
 */
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.DCM;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ISHOP4.BLL;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Domain.Common.Contract;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public partial class DOAppService : BaseFSBusinessAppService<DOMasterDTO, DODetailDTO, DOOrderDTO, DOItemDTO,
        BaseBarcodeQtyDTO, t_im_sheet_master, t_im_sheet_detail>
    {
        public override List<BranchAreaDTO> Convert2BranchAreaDTO(IQueryable<t_bd_branch_area> query, Dictionary<string, object> queryParams)
        {
            // A missing "type" key yields an empty string, which matches neither "0" nor "1" in
            // the checks below.
            string type = queryParams.ContainsKey("type") ? ((dynamic)queryParams["type"]).ToObject<string>() : "";
            // 0直营店 1加盟店
            string pid = queryParams.ContainsKey("pid") ? ((dynamic)queryParams["pid"]).ToObject<string>() : "";
            // Type "1" with no parent id limits the list to top-level areas, meaning those whose
            // parent is null or empty.
            if (!string.IsNullOrEmpty(type) && "1".Equals(type) && string.IsNullOrEmpty(pid))
            {
                query = query.Where(p => p.branch_cls_parent == null || p.branch_cls_parent == "");
            }  
            // A parent id filters to its direct children whatever the type, and overrides the
            // top-level filter because the two cases never both apply.
            if (!string.IsNullOrEmpty(pid))
            {
                query = query.Where(p => p.branch_cls_parent == pid);
            }
            // Distinct runs on the entities before projection; an area "01" named "North" becomes
            // id "01" and name "[01]North".
            return query.Distinct().Select(c => new BranchAreaDTO
            {
                id = c.branch_clsno.Trim(),
                name = "[" + c.branch_clsno.Trim() + "]" + c.branch_clsname,
                pid = c.branch_cls_parent.Trim()
            }).ToList();
        }

        public override List<Expression<Func<t_bd_branch_area, bool>>> CreateBranchAreaWhereExpression(bool isArea, string areaNo, Dictionary<string, object> queryParams)
        {

            List<Expression<Func<t_bd_branch_area, bool>>> exprs=new List<Expression<Func<t_bd_branch_area, bool>>>();


            string type = queryParams.ContainsKey("type") ? ((dynamic)queryParams["type"]).ToObject<string>() : "";
            // Only type "0" gets the base filters; any other type returns an empty list, which
            // adds no restriction.
            if ("0".Equals(type))
            {
                exprs.AddRange(base.CreateBranchAreaWhereExpression(isArea, areaNo, queryParams));
            }
            return exprs;
        }

        public List<PriceDTO> GetSchemePrice(string toBranchNo, string fromBranchNo,Dictionary<string, object> queryParams, List<string> itemNos)
        {
            // Indexing rather than ContainsKey means a missing "loginBranchNo" throws
            // KeyNotFoundException.
            string loginBranchNo = (string)(dynamic)queryParams["loginBranchNo"];
        if (DcmInOut)
            {
                // Substring(0, 4) needs at least four characters after trimming, or it throws.
                // Remapping happens only when the login branch prefix is "0000" and the target's
                // prefix differs from it.
                if (loginBranchNo.Trim().Substring(0,4) == "0000" && toBranchNo.Trim().Substring(0, 4) != loginBranchNo.Trim().Substring(0, 4))
                {
                    // Trade types are looked up by the four-character branch prefix, not the full
                    // branch number.
                    var fromBranchInfo = GetBranchInfo(fromBranchNo.Trim().Substring(0, 4));
                    var toBranchInfo = GetBranchInfo(toBranchNo.Trim().Substring(0, 4));
                    // Same-type transfers between two type-2 branches or two type-3 branches price
                    // as the target.
                    if (
                        (fromBranchInfo.trade_type == "2" && toBranchInfo.trade_type == "2")
                            ||
                        (fromBranchInfo.trade_type == "3" && toBranchInfo.trade_type == "3")
                        )
                        //把总仓和加盟仓换成目标门店
                        loginBranchNo = toBranchNo.Trim().Substring(0, 4);

                    // Example: from a type-0 branch to a type-8 branch "0105..." sets
                    // loginBranchNo to "0105".
                    if (fromBranchInfo.trade_type == "0")
                    {
                        if (toBranchInfo.trade_type == "3" || toBranchInfo.trade_type == "8")
                            //把总仓和加盟仓换成目标门店
                            loginBranchNo = toBranchNo.Trim().Substring(0, 4); 
                    }

                    // Transfers in either direction between types 3 and 8 also take the target's
                    // prefix.
                    if (
                        (fromBranchInfo.trade_type == "3" && toBranchInfo.trade_type == "8")
                            ||
                        (fromBranchInfo.trade_type == "8" && toBranchInfo.trade_type == "3")
                        )
                        //把总仓和加盟仓换成目标门店
                        loginBranchNo = toBranchNo.Trim().Substring(0, 4);
                }
            }

            // The call goes to the base implementation, skipping this class's override, which
            // would repeat the same checks.
            var list = base.GetSchemePrice(itemNos, toBranchNo, fromBranchNo, loginBranchNo);

            return list;
        }

        /// <summary>
        /// Applies the same remapping rules as the dictionary overload for callers that pass the
        /// login branch explicitly.
        /// </summary>
        public override List<PriceDTO> GetSchemePrice(List<string> itemNos, string toBranchNo, string fromBranchNo, string loginBranchNo)
        {
           if (DcmInOut)
            {
                if (loginBranchNo.Trim().Substring(0, 4) == "0000" && toBranchNo.Trim().Substring(0, 4) != loginBranchNo.Trim().Substring(0, 4))
                {
                    var fromBranchInfo = GetBranchInfo(fromBranchNo.Trim().Substring(0, 4));
                    var toBranchInfo = GetBranchInfo(toBranchNo.Trim().Substring(0, 4));
                    if (
                        (fromBranchInfo.trade_type == "2" && toBranchInfo.trade_type == "2")
                            ||
                        (fromBranchInfo.trade_type == "3" && toBranchInfo.trade_type == "3")
                        )
                        //把总仓和加盟仓换成目标门店
                        loginBranchNo = toBranchNo.Trim().Substring(0, 4);

                    if (fromBranchInfo.trade_type == "0")
                    {
                        if (toBranchInfo.trade_type == "3" || toBranchInfo.trade_type == "8")
                            //把总仓和加盟仓换成目标门店
                            loginBranchNo = toBranchNo.Trim().Substring(0, 4);
                    }

                    if (
                        (fromBranchInfo.trade_type == "3" && toBranchInfo.trade_type == "8")
                            ||
                        (fromBranchInfo.trade_type == "8" && toBranchInfo.trade_type == "3")
                        )
                        //把总仓和加盟仓换成目标门店
                        loginBranchNo = toBranchNo.Trim().Substring(0, 4);
                }
            }
            
            // When DcmInOut is false or no rule matches, the login branch is passed through
            // unchanged.
            return base.GetSchemePrice(itemNos, toBranchNo, fromBranchNo, loginBranchNo);
        }

        public override List<DODetailDTO> GetFooterDTO(List<DODetailDTO> details)
        {
            var footerList = new List<DODetailDTO>();
            // Null or empty details skip the summing and fall through to the label-only row below.
            if (details != null && details.Count > 0)
            {
                var qty_sum = 0M;
                var real_qty_sum = 0M;
                var sub_amt_sum = 0M;
                var sale_total_sum = 0M;
                var tax_amt_sum = 0M;
                foreach (var doDetail in details)
                {
                    // Null values count as zero; the large_qty sum is stored back into large_qty,
                    // not into a separate quantity field.
                    qty_sum += doDetail.large_qty ?? 0;
                    real_qty_sum += doDetail.real_qty ?? 0;
                    sub_amt_sum += doDetail.sub_amt ?? 0;
                    sale_total_sum += doDetail.sale_total ?? 0;
                    tax_amt_sum += doDetail.tax_amt ?? 0;
                }
                var footer = new DODetailDTO();
                footer.item_no = "合计";
                footer.large_qty = qty_sum;
                footer.real_qty = real_qty_sum;
                footer.sub_amt = sub_amt_sum;
                footer.sale_total = sale_total_sum;
                footer.tax_amt = tax_amt_sum;
                footerList.Add(footer);
            }
            // The result always holds exactly one footer row, so a grid can show the "合计" line
            // even with no details.
            if (footerList.Count == 0)
            {
                var footer = new DODetailDTO();
                footer.item_no = "合计";
                footerList.Add(footer);
            }
            return footerList;
        }

        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateOnItemEnterWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            // Item entry reuses the general base filter expressions without extra conditions.
            return CreateBaseWhereExpr(dicQueryParams);
        }

    }
}
