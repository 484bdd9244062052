/*
 * Adjusts the MD service's branch and branch-area query filters according to the "type" request
 * parameter. The two branch filter builders add to the base filters only when type is "0",
 * narrowing by area code or by the login branch's four-character prefix. The area filter keeps the
 * base filters only for type "0", and the area converter walks the area tree one parent code at a
 * time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.DCM
{
	public partial class MDAppService : BaseFSBusinessAppService<MDMasterDTO, MDDetailDTO, MDOrderDTO, MDItemDTO, BaseBarcodeQtyDTO, t_im_sheet_master, t_im_sheet_detail>
	{
		public override List<Expression<Func<t_bd_branch_info, bool>>> CreateBranchByIdWhereExpression(bool isArea, string areaNo, Dictionary<string, object> queryParams)
		{
			List<Expression<Func<t_bd_branch_info, bool>>> list = base.CreateBranchByIdWhereExpression(isArea, areaNo, queryParams);
			// An absent "type" becomes an empty string, so only the base filters are returned.
			string type = queryParams.ContainsKey("type") ? ((dynamic)queryParams["type"]).ToObject<string>() : "";
			string loginBranchNo = queryParams.ContainsKey("loginBranchNo") ? (dynamic)queryParams["loginBranchNo"] : "";
			if (!string.IsNullOrEmpty(type) && "0".Equals(type))
			{
				if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
				{
					list.Add((t_bd_branch_info e) => e.branch_clsno == areaNo.Trim());
				}
				else if (loginBranchNo.Trim() != "0000" || !DcmInOut)
				{
					// Reached when not in area mode or areaNo is blank, and skipped only when the
					// login branch is "0000" and DcmInOut is true. It keeps branches whose
					// branch_no starts with the trimmed login branch, e.g. login "0101" keeps
					// "010105".
					list.Add((t_bd_branch_info e) => e.branch_no.Substring(0, 4) == loginBranchNo.Trim());
				}
			}
			return list;
		}

		/// <summary>
		/// Applies the same type "0" narrowing as CreateBranchByIdWhereExpression, on top of the
		/// base branch list filters.
		/// </summary>
		public override List<Expression<Func<t_bd_branch_info, bool>>> CreateBranchWhereExpression(bool isArea, string areaNo, Dictionary<string, object> queryParams)
		{
			List<Expression<Func<t_bd_branch_info, bool>>> list = base.CreateBranchWhereExpression(isArea, areaNo, queryParams);
			string type = queryParams.ContainsKey("type") ? ((dynamic)queryParams["type"]).ToObject<string>() : "";
			string loginBranchNo = queryParams.ContainsKey("loginBranchNo") ? (dynamic)queryParams["loginBranchNo"] : "";
			if (!string.IsNullOrEmpty(type) && "0".Equals(type))
			{
				if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
				{
					list.Add((t_bd_branch_info e) => e.branch_clsno == areaNo.Trim());
				}
				else if (loginBranchNo.Trim() != "0000" || !DcmInOut)
				{
					list.Add((t_bd_branch_info e) => e.branch_no.Substring(0, 4) == loginBranchNo.Trim());
				}
			}
			return list;
		}

		public override List<BranchAreaDTO> Convert2BranchAreaDTO(IQueryable<t_bd_branch_area> query, Dictionary<string, object> queryParams)
		{
			string type = queryParams.ContainsKey("type") ? ((dynamic)queryParams["type"]).ToObject<string>() : "";
			string pid = queryParams.ContainsKey("pid") ? ((dynamic)queryParams["pid"]).ToObject<string>() : "";
			// Type "1" with no pid asks for the top level: areas whose parent is null or empty.
			if (!string.IsNullOrEmpty(type) && "1".Equals(type) && string.IsNullOrEmpty(pid))
			{
				query = query.Where((t_bd_branch_area p) => p.branch_cls_parent == null || p.branch_cls_parent == "");
			}
			// A pid selects its direct children whatever the type, so the tree can be expanded one
			// level per call.
			if (!string.IsNullOrEmpty(pid))
			{
				query = query.Where((t_bd_branch_area p) => p.branch_cls_parent == pid);
			}
			// Names read "[code]name", e.g. code "01 " with name "North" gives "[01]North".
			return query.Distinct().Select((t_bd_branch_area c) => new BranchAreaDTO
			{
				id = c.branch_clsno.Trim(),
				name = "[" + c.branch_clsno.Trim() + "]" + c.branch_clsname,
				pid = c.branch_cls_parent.Trim()
			}).ToList();
		}

		public override List<Expression<Func<t_bd_branch_area, bool>>> CreateBranchAreaWhereExpression(bool isArea, string areaNo, Dictionary<string, object> queryParams)
		{
			List<Expression<Func<t_bd_branch_area, bool>>> list = new List<Expression<Func<t_bd_branch_area, bool>>>();
			string type = queryParams.ContainsKey("type") ? ((dynamic)queryParams["type"]).ToObject<string>() : "";
			// Any other type returns an empty list, so areas are not filtered.
			if ("0".Equals(type))
			{
				list.AddRange(base.CreateBranchAreaWhereExpression(isArea, areaNo, queryParams));
			}
			return list;
		}
	}
}
