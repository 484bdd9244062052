/*
 * Extends the base business service's query hooks for this sheet type. The two branch-condition
 * methods take the base class's list of branch filters and append one more chosen from the area
 * code, the caller's login branch and, for the second method, the trade type. The other overrides
 * turn branch-area rows into tree-style DTOs, load a sheet's detail rows by sheet number, and put
 * a fixed label in front of the base export file name.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ISHOP4.BLL;
using EVMETOR.ISHOP4.MODEL;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class JOAppService : BaseBusinessAppService<JOMasterDTO, JODetailDTO, JOOrderDTO, JOItemDTO, BaseBarcodeQtyDTO, t_im_sheet_master, t_im_sheet_detail>
    {
        #region override method

        /// <summary>
        /// 从基类迁移过来的方法
        /// 创建获取当前商品配送机构的查询条件表达式
        /// </summary>
        /// <param name="isArea">是否是区域</param>
        /// <param name="areaNo">区域(门店)编码</param>
        /// <param name="queryParams">查询参数</param>
        /// <returns>当前商品配送机构查询条件表达式</returns>
        public override List<Expression<Func<t_bd_branch_info, bool>>> CreateBranchByIdWhereExpression(bool isArea, string areaNo, Dictionary<string, dynamic> queryParams)
        {
            // Starts from the conditions the base class builds and adds at most one more, so the
            // base filters are kept.
            List<Expression<Func<t_bd_branch_info, bool>>> whereExpressionList = base.CreateBranchByIdWhereExpression(isArea, areaNo, queryParams);
            // A missing key becomes an empty string, which is not "0000", so the login-branch
            // filter below is used.
            string loginBranchNo = queryParams.ContainsKey("loginBranchNo") ? queryParams["loginBranchNo"] : "";
            // Thanks to the short circuit, areaNo is trimmed only when isArea is true. A blank
            // area code falls through to the login-branch checks.
            if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
            {
                // Exact area class match, limited to branches whose header is "0000".
                whereExpressionList.Add(e => e.branch_clsno == areaNo.Trim() && e.branch_header == "0000");
            }
            else if (loginBranchNo.Trim() != "0000")
            {
                // Compares the first four characters of the branch number, so login "0012" keeps
                // branches such as "0012xx".
                whereExpressionList.Add(e  => e.branch_no.Substring(0, 4) == loginBranchNo.Trim());
            }
            else
            {
                // Login "0000" keeps every branch whose header is "0000".
                whereExpressionList.Add(e => e.branch_header == "0000");
            }
            return whereExpressionList;
        }

        /// <summary>
        /// 从基类迁移过来的方法
        /// 创建加盟企业的查询条件表达式
        /// </summary>
        /// <param name="isArea">是否是区域</param>
        /// <param name="areaNo">区域(门店)编码</param>
        /// <param name="queryParams">查询参数</param>
        /// <returns>加盟企业查询条件表达式</returns>
        public override List<Expression<Func<t_bd_branch_info, bool>>> CreateBranchWhereExpression(bool isArea, string areaNo, Dictionary<string, dynamic> queryParams)
        {
            List<Expression<Func<t_bd_branch_info, bool>>> whereExpressionList = base.CreateBranchWhereExpression(isArea, areaNo, queryParams);
            string loginBranchNo = queryParams.ContainsKey("loginBranchNo") ? queryParams["loginBranchNo"] : "";
            string tradeType = queryParams.ContainsKey("tradeType") ? queryParams["tradeType"] : "";
            if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
            {
                // Unlike the exact match in the method above, the area class is matched by prefix
                // here. Trade type "1" is excluded.
                whereExpressionList.Add(e => (e.branch_clsno.StartsWith(areaNo.Trim()) && e.branch_header == "0000") && e.trade_type != "1");
            }
            else if (loginBranchNo.Trim() != "0000")
            {
                // When tradeType is "1", nothing is added and only the base conditions apply.
                if (tradeType != "1")
                {
                    whereExpressionList.Add(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim());
                }
            }
            else
            {
                // Same header filter as the other method, but trade type "1" is also excluded.
                whereExpressionList.Add(e => e.branch_header == "0000" && e.trade_type != "1");
            }
            return whereExpressionList;
        }

        /// <summary>
        /// 从基类迁移过来的方法
        /// 创建分类一级数据集合
        /// </summary>
        /// <param name="query">查询语句</param>
        /// <param name="queryParams">查询条件集合</param>
        /// <returns>分类一级数据集合</returns>
        public override List<BranchAreaDTO> Convert2BranchAreaDTO(IQueryable<t_bd_branch_area> query, Dictionary<string, dynamic> queryParams)
        {
            IQueryable<BranchAreaDTO> projectionInNineBlock;
            // A missing pid leaves the query unfiltered by parent.
            string pid = queryParams.ContainsKey("pid") ? queryParams["pid"].ToObject<string>() : "";
            if (!string.IsNullOrEmpty(pid))
            {
                query = query.Where(p => p.branch_cls_parent == pid);
            }
            // Duplicate area rows are removed before projection.
            query = query.Distinct();
            // The name shows the trimmed code in brackets before the name, e.g. "[01]" followed by
            // the area name.
            projectionInNineBlock = query.Select(c => new BranchAreaDTO
            {
                id = c.branch_clsno.Trim(),
                name = "[" + c.branch_clsno.Trim() + "]" + c.branch_clsname,
                pid = c.branch_cls_parent.Trim()
            });
            return projectionInNineBlock.ToList();
        }

        /// <summary>
        /// 从基类迁移过来的方法
        /// 由单据编号获取明细实体列表
        /// </summary>
        /// <param name="sheetNo">单据编号</param>
        /// <returns>明细实体列表</returns>
        public override List<t_im_sheet_detail> GetDetailBySheetNo(string sheetNo)
        {
            // Exact sheet number match; no ordering is applied.
            return Repository.t_im_sheet_detail.Where(p => p.sheet_no == sheetNo).ToList();
        }

        /// <summary>
        /// 获取明细导出文件名称
        /// </summary>
        /// <param name="sheetNo">单据编码</param>
        /// <returns>明细导出文件名称</returns>
        public override string GenerateItemDetailsExportFileName(string sheetNo)
        {
            var fileName = base.GenerateItemDetailsExportFileName(sheetNo);
            // The fixed label goes before the base class's file name.
            fileName = "报损单" + fileName;
            return fileName;
        }
        #endregion
    }

}
