/*
 * Partial DIAppService overrides that tailor branch-area lookups, sheet-detail loading and export
 * file names. Area queries are narrowed by the "type" and "pid" query parameters and then
 * projected to BranchAreaDTO. Base where-conditions are applied only for type "0". Export names
 * reuse the base name with a fixed prefix.
 */
using System;
using EVMETOR.ISHOP4.BLL;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Common;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.DCM;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ISHOP4.MODEL;
using System.Transactions;


namespace EVMETOR.ESHOP5.Application.DCM
{
    public partial class DIAppService : BaseFSBusinessAppService<DIMasterDTO, DIDetailDTO, DIOrderDTO, DIItemDTO,
        BaseBarcodeQtyDTO, t_im_sheet_master, t_im_sheet_detail>
    {
        /// <summary>
        /// 将单据转为对应的往来机构DTO
        /// </summary>
        /// <param name="query"></param>
        /// <param name="queryParams"></param>
        /// <returns></returns>
        public override List<BranchAreaDTO> Convert2BranchAreaDTO(IQueryable<t_bd_branch_area> query, Dictionary<string, object> queryParams)
        {
            // Each parameter value must expose ToObject<string>(), as a JSON token does. A missing
            // key yields an empty string.
            string type = queryParams.ContainsKey("type") ? ((dynamic)queryParams["type"]).ToObject<string>() : "";
            string pid = queryParams.ContainsKey("pid") ? ((dynamic)queryParams["pid"]).ToObject<string>() : "";

            // With type "1" and no pid, only root areas are kept: those whose parent is null or
            // empty.
            if (!string.IsNullOrEmpty(type) && "1".Equals(type) && string.IsNullOrEmpty(pid))
            {
                query = query.Where(p => p.branch_cls_parent == null || p.branch_cls_parent == "");
            }
            // A non-empty pid takes precedence over type and returns the direct children of that
            // area.
            if (!string.IsNullOrEmpty(pid))
            {
                query = query.Where(p => p.branch_cls_parent == pid);
            }
            // Duplicate rows are removed before projection, so each area appears once.
            query = query.Distinct();


            

            // Codes are trimmed, and the name embeds the code. For example, code "01 " with name
            // "North" gives id "01" and name "[01]North".
            IQueryable<BranchAreaDTO> dtoQuery = query.Select(c => new BranchAreaDTO()
            {
                id = c.branch_clsno.Trim(),
                name = "[" + c.branch_clsno.Trim() + "]" + c.branch_clsname,
                pid = c.branch_cls_parent.Trim()
            });

            return dtoQuery.ToList();
        }

        public override List<System.Linq.Expressions.Expression<Func<t_bd_branch_area, bool>>> CreateBranchAreaWhereExpression(bool isArea, string areaNo, Dictionary<string, object> queryParams)
        {
            List<System.Linq.Expressions.Expression<Func<t_bd_branch_area, bool>>> ret = new List<System.Linq.Expressions.Expression<Func<t_bd_branch_area, bool>>>();
            string type = queryParams.ContainsKey("type") ? ((dynamic)queryParams["type"]).ToObject<string>() : "";

            #region 查询往来单位机构的条件

            // Only type "0" gets the base conditions. Any other type, including a missing one,
            // returns an empty list.
            if ("0".Equals(type))
            {
                ret.AddRange(base.CreateBranchAreaWhereExpression(isArea, areaNo, queryParams));
            }
            return ret;
            #endregion
        }
        public override List<t_im_sheet_detail> GetDetailBySheetNo(string sheetNo)
        {
            // Loads every detail row whose sheet_no exactly equals sheetNo.
            return Repository.t_im_sheet_detail.Where(p => p.sheet_no == sheetNo).ToList();
        }


        /// <summary>
        /// 生成单据对应的货品明细导出文件名
        /// </summary>
        /// <param name="sheetNo"></param>
        /// <returns></returns>
        public override string GenerateItemDetailsExportFileName(string sheetNo)
        {
            string ret = base.GenerateItemDetailsExportFileName(sheetNo);
            // The fixed prefix is prepended to the base-generated name.
            ret = "直调入库" + ret;
            return ret;
        }


        /// <summary>
        /// 生成单据对应的货号明细导出文件名
        /// </summary>
        /// <param name="sheetNo"></param>
        /// <returns></returns>
        public override string GenerateItemNoExportFileName(string sheetNo)
        {
            string ret = base.GenerateItemNoExportFileName(sheetNo);
            // Prepends the same prefix as the item-details export name.
            ret = "直调入库" + ret;
            return ret;
        }

    }
}
