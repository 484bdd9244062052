/*
 * Overrides the storage-location lookups and item-entry filtering for this sheet service.
 * Convert2BranchAreaDTO narrows a location query using the "type", "pid" and "CurrentAreaNo"
 * parameters, then projects the rows to id/name/pid DTOs. CreateBranchAreaWhereExpression adds the
 * base class's filters only when type is "0". Item entry reuses CreateBaseWhereExpr.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System.Linq.Expressions;
using System.Data;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.Common;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public partial class DYAppService : BaseFSBusinessAppService<DYMasterDTO, DYDetailDTO, DYOrderDTO, DYItemDTO, BaseBarcodeQtyDTO, t_pm_sheet_master, t_pm_sheet_detail>
    {

        public override List<BranchAreaDTO> Convert2BranchAreaDTO(IQueryable<t_bd_branch_area> query, Dictionary<string, object> queryParams)
        {
            // Values are read through a dynamic ToObject<string>() call, so each present entry
            // must support that call at runtime; a missing key gives "".
            string type = queryParams.ContainsKey("type") ? ((dynamic)queryParams["type"]).ToObject<string>() : "";

            string pid = queryParams.ContainsKey("pid") ? ((dynamic)queryParams["pid"]).ToObject<string>() : "";
            if (!string.IsNullOrEmpty(type) && "1".Equals(type) && string.IsNullOrEmpty(pid))
            {
                // 仓位层级为1时过滤父id为空的数据
                query = query.Where(p => p.branch_cls_parent == null || p.branch_cls_parent == "");
            }
            if (this.OnlyShowAreaBranch)
            {
                // Unlike the other keys, CurrentAreaNo is converted straight to string without
                // ToObject.
                string areaNo = queryParams.ContainsKey("CurrentAreaNo") ? (dynamic)queryParams["CurrentAreaNo"] : "";
                if (!string.IsNullOrEmpty(areaNo.Trim()))
                {
                    // A prefix match, e.g. area "01" keeps locations "01", "0101" and "0102".
                    query = query.Where(p => p.branch_clsno.StartsWith(areaNo.Trim()));
                }
            }
            // A non-empty pid keeps only the direct children of that parent. With type "1" and no
            // pid, only top-level rows are kept.
            if (!string.IsNullOrEmpty(pid))
            {
                query = query.Where(p => p.branch_cls_parent == pid);
            }
            // Distinct runs on the entity rows before the projection. The name puts the trimmed
            // code in brackets, e.g. "[A01]Shelf".
            var t = query.Distinct().Select(c => new BranchAreaDTO()
            {
                id = c.branch_clsno.Trim(),
                name = "[" + c.branch_clsno.Trim() + "]" + c.branch_clsname,
                pid = c.branch_cls_parent.Trim(),
            });

            return t.ToList();
        }

        public override List<Expression<Func<t_bd_branch_area, bool>>>
            CreateBranchAreaWhereExpression(bool isArea, string areaNo, Dictionary<string, object> queryParams)
        {
            var result = new List<Expression<Func<t_bd_branch_area, bool>>>();
            string type = queryParams.ContainsKey("type") ? ((dynamic)queryParams["type"]).ToObject<string>() : "";

            // For any other type, including empty, the list stays empty and no location filter is
            // added.
            if ("0".Equals(type))
            {
                //整单拣货的时候，只过滤当前机构下面的仓位
                result.AddRange(base.CreateBranchAreaWhereExpression(isArea, areaNo, queryParams));
            }

            return result;
        }


        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateOnItemEnterWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return this.CreateBaseWhereExpr(dicQueryParams);
        }
    }
}
