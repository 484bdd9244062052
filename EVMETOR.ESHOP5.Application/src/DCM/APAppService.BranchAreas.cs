/*
 * Filters a branch-area query using request parameters and projects it into id/name/parent DTOs,
 * supplies extra where-expressions only when "type" is "0", and fetches scheme prices through the
 * base service. Convert2BranchAreaDTO applies the root-only, login-area and parent filters one
 * after another, so they combine as AND conditions. "type" and "pid" are read with a dynamic
 * ToObject<string> call, while "CurrentAreaNo" and "loginBranchNo" are cast straight to string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Common;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using System.ComponentModel.DataAnnotations;
using EVMETOR.ESHOP5.Infrastructure;
using System.Data;
using System.Data.Entity;
using Quartz;

namespace EVMETOR.ESHOP5.Application.DCM
{
    /// <summary>
    /// 供应商退货
    /// </summary>
    public partial class APAppService :
        BaseFSBusinessAppService<APMasterDTO, APDetailDTO, APOrderDTO, APItemDTO, BaseBarcodeQtyDTO
        , t_im_sheet_master, t_im_sheet_detail>
    {
        /// <summary>
        /// Convert2BranchAreaDTO
        /// </summary>
        /// <param name="query"></param>
        /// <param name="queryParams"></param>
        /// <returns></returns>
        public override List<BranchAreaDTO> Convert2BranchAreaDTO(IQueryable<t_bd_branch_area> query, Dictionary<string, object> queryParams)
        {
            // A missing "type" becomes "", which turns off the root-only filter below and the base
            // expressions in CreateBranchAreaWhereExpression.
            string type = queryParams.ContainsKey("type") ? ((dynamic)queryParams["type"]).ToObject<string>() : "";
            var paramsIn = new
            {
                pid = queryParams.ContainsKey("pid") ? (string)((dynamic)queryParams["pid"]).ToObject<string>() : "",
            };
            // With type "1" and no pid, only top-level areas are kept, meaning those whose parent
            // is null or empty.
            if (!string.IsNullOrEmpty(type) && "1".Equals(type) && string.IsNullOrEmpty(paramsIn.pid))
            {
                query = query.Where(p => p.branch_cls_parent == null || p.branch_cls_parent == "");
            }

            // Area codes are matched by prefix. For example, areaNo "01" keeps "01" and "0102" but
            // drops "02". A blank or whitespace-only CurrentAreaNo adds no filter.
            if (OnlyShowAreaBranch)
            {
                var dynamicParams = new
                {
                    paramsIn = paramsIn,
                    areaNo = queryParams.ContainsKey("CurrentAreaNo") ? (string)queryParams["CurrentAreaNo"] : ""
                };
                if (!string.IsNullOrEmpty(dynamicParams.areaNo.Trim())) {//只能查当前登录片区
                     query =query.Where(p => p.branch_clsno.StartsWith(dynamicParams.areaNo.Trim()));
                }
            }

            // A non-empty pid keeps only the direct children of that parent code.
            if (!string.IsNullOrEmpty(paramsIn.pid))
            {
                query = query.Where(p => p.branch_cls_parent == paramsIn.pid);
            }

            // The id and pid are trimmed, and the name takes the form "[code]name". For example,
            // code "0102 " with name "East" gives "[0102]East".
            var q = query.Distinct().Select(c => new BranchAreaDTO
            {
                id = c.branch_clsno.Trim(),
                name = "[" + c.branch_clsno.Trim() + "]" + c.branch_clsname,
                pid = c.branch_cls_parent.Trim()
            });

            return q.ToList();
        }

        /// <summary>
        /// OverrideCreateBranchAreaWhereExpression
        /// </summary>
        /// <param name="isArea"></param>
        /// <param name="areaNo"></param>
        /// <param name="queryParams"></param>
        /// <returns></returns>
        public override List<Expression<Func<t_bd_branch_area, bool>>> CreateBranchAreaWhereExpression(bool isArea, string areaNo, Dictionary<string, object> queryParams)
        {
            List<Expression<Func<t_bd_branch_area, bool>>> QueryExprlist = new List<Expression<Func<t_bd_branch_area, bool>>>();
            string type = queryParams.ContainsKey("type") ? ((dynamic)queryParams["type"]).ToObject<string>() : "";
            // Any type other than "0", including a missing one, returns an empty list, so no extra
            // conditions are added.
            if ("0".Equals(type))
            {
                QueryExprlist.AddRange(base.CreateBranchAreaWhereExpression(isArea, areaNo, queryParams));
            }
            return QueryExprlist;
        }

        /// <summary>
        /// GetSchemePrice
        /// </summary>
        /// <param name="toBranchNo"></param>
        /// <param name="fromBranchNo"></param>
        /// <param name="queryParams"></param>
        /// <param name="itemNos"></param>
        /// <returns></returns>
        public List<PriceDTO> GetSchemePrice(string toBranchNo, string fromBranchNo, Dictionary<string, object> queryParams, List<string> itemNos)
        {
            // "loginBranchNo" must be present, because the indexer throws if the key is missing.
            // The base overload takes itemNos first.
            string loginBranchNo = (string)(dynamic)queryParams["loginBranchNo"];
            List<PriceDTO> q = base.GetSchemePrice(itemNos, toBranchNo, fromBranchNo, loginBranchNo);
            return q;
        }

    }
}
