/*
 * Builds extra filters for branch and area lookups on top of the base service and shapes area rows
 * into tree nodes. Both branch builders read loginBranchNo from queryParams and add one filter for
 * whichever case applies: an area code, a login branch other than "0000", or the "0000" login.
 * Sheet details are loaded by sheet number.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Linq.Expressions;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class DCAppService : BaseBusinessAppService<DCMasterDTO, DCDetailDTO, DCOrderDTO, DCItemDTO, BaseBarcodeQtyDTO, t_im_sheet_master, t_im_sheet_detail>
    {

        /// <summary>
        /// 根据ID门店档案，查询的参数
        /// </summary>
        /// <param name="isArea">是否按片区查询</param>
        /// <param name="queryParams">其它查询参数（如：ID、Type等）</param>
        /// <returns></returns>
        public override List<Expression<Func<t_bd_branch_info, bool>>> CreateBranchByIdWhereExpression(bool isArea, string areaNo, Dictionary<string, dynamic> queryParams)
        {
            List<Expression<Func<t_bd_branch_info, bool>>> wheres = base.CreateBranchByIdWhereExpression(isArea, areaNo, queryParams);
            // A missing key becomes an empty string, which is not "0000", so without an area the
            // login-prefix case is taken.
            string loginBranchNo = queryParams.ContainsKey("loginBranchNo") ? queryParams["loginBranchNo"] : "";

            // areaNo is trimmed only when isArea is true, thanks to short-circuiting, so it must
            // be non-null in that case.
            if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
            {
                // Exact match on the area code, and only rows whose branch_header is "0000".
                wheres.Add(e => e.branch_clsno == areaNo.Trim() && e.branch_header == "0000");
            }
            else if (loginBranchNo.Trim() != "0000")
            {
                // Compares the first four characters of branch_no: login "0012" keeps branch
                // "001205" but not "001305".
                wheres.Add(e =>
                    e.branch_no.Substring(0, 4) == loginBranchNo.Trim()
                    );
            }
            else
            {
                wheres.Add(e => e.branch_header == "0000");
            }

            return wheres;
        }

        /// <summary>
        /// 根据查询条件构建对应的WhereExpression表达式
        /// </summary>
        /// <param name="queryParams"></param>
        /// <returns></returns>
        public override List<Expression<Func<t_bd_branch_info, bool>>> CreateBranchWhereExpression(bool isArea, string areaNo, Dictionary<string, dynamic> queryParams)
        {
            List<Expression<Func<t_bd_branch_info, bool>>> wheres = base.CreateBranchWhereExpression(isArea, areaNo, queryParams);
            string loginBranchNo = queryParams.ContainsKey("loginBranchNo") ? queryParams["loginBranchNo"] : "";
            // Read the same way as loginBranchNo; a missing key is treated as empty, which is not
            // "1".
            string tradeType = queryParams.ContainsKey("tradeType") ? queryParams["tradeType"] : "";

            if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
            {
                // Unlike the by-ID builder, StartsWith also takes sub-areas: area "01" keeps
                // "0103". Rows with trade_type "1" are dropped.
                wheres.Add(e =>
                    e.branch_clsno.StartsWith(areaNo.Trim()) &&
                    e.branch_header == "0000" &&
                    e.trade_type != "1");

            }
            else if (loginBranchNo.Trim() != "0000")
            {
                // When tradeType is "1", nothing is added here, so only the base filters limit the
                // result.
                if (tradeType != "1")
                {
                    wheres.Add(e =>
                        e.branch_no.Substring(0, 4) == loginBranchNo.Trim()
                        );
                }
            }
            else
            {
                wheres.Add(e =>
                    e.branch_header == "0000" && e.trade_type != "1"
                    );
            }

            return wheres;
        }

        /// <summary>
        /// 查询片区的树结构
        /// </summary>
        /// <returns></returns>
        public override List<BranchAreaDTO> Convert2BranchAreaDTO(IQueryable<t_bd_branch_area> query, Dictionary<string, dynamic> queryParams)
        {
            // The value is converted with ToObject, so it is expected to be a token rather than a
            // plain string.
            string pid = queryParams.ContainsKey("pid") ? queryParams["pid"].ToObject<string>() : "";

            if (!string.IsNullOrEmpty(pid))
            {
                // Keeps only the direct children of the requested parent node.
                query = query.Where(p => p.branch_cls_parent== pid);
            }

            // Codes are trimmed before use: code "01 " with name "North" gives id "01" and name
            // "[01]North".
            IQueryable<BranchAreaDTO> dtoQuery = query.Distinct()
                .Select(c => new BranchAreaDTO
                {
                    id = c.branch_clsno.Trim(),
                    name = "[" + c.branch_clsno.Trim() + "]" + c.branch_clsname,
                    pid = c.branch_cls_parent.Trim()
                });

            return dtoQuery.ToList();
        }

        public override List<t_im_sheet_detail> GetDetailBySheetNo(string sheetNo)
        {
            return Repository.t_im_sheet_detail.Where(p => p.sheet_no == sheetNo).ToList();
        }

    }
}
