/*
 * Holds the approval hooks and the branch and area query filters for this sheet service.
 * BeforeApprove strips lines with zero real quantity, saves that removal, and then hands off to
 * the base approval. The branch filter builders start from the base predicates and add one more,
 * chosen by the area flag and the login branch. The area code reduces area rows to id/name/pid
 * nodes, and applies the base area filters only when type is "0".
 */
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Entity;
using System.Linq.Expressions;
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Core;
using System.Runtime;
using Newtonsoft.Json;
using EVMETOR.ISHOP4.DAL;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class OOAppService : BaseFSBusinessAppService<OOMasterDTO, OODetailDTO, OOOrderDTO, OOItemDTO, BaseBarcodeQtyDTO, t_im_sheet_master, t_im_sheet_detail>
    {

        /// <summary>
        /// Changes the caller's details list. For example, with three lines where one has real_qty
        /// 0, two lines stay and the removed one is passed to validation and SaveUpdate as a
        /// deleted row before base approval runs.
        /// </summary>
        protected override bool BeforeApprove(t_im_sheet_master master, List<t_im_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            try
            {
                // ToList takes a snapshot, because removing from details while still enumerating
                // the lazy Where query would throw.
                var detaildel = details.Where(x => x.real_qty == 0).ToList();
                if (detaildel != null && detaildel.Count > 0)
                {
                    foreach (var o in detaildel)
                    {
                        details.Remove(o);
                    }
                    // This check runs only when some rows were removed, so a list that arrives
                    // already empty goes straight to the base hook.
                    if (details.Count <= 0)
                    {
                        err = "明细商品数量为0,请录入!";
                        return false;
                    }
                    if (!SheetValidator.ValidateBeforeUpdateSave(master, details, null, null, detaildel, ref err)) return false;
                    if (!this.SaveUpdate(master, details, null, detaildel, null, operId, branchNo, ref err)) return false;
                }
                return base.BeforeApprove(master, details, operId, branchNo, ref err);
            }
            catch (Exception ex)
            {
                // Any exception is turned into err and a false result, so callers see a failed
                // approval rather than a throw.
                err = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Adds nothing beyond the base behaviour.
        /// </summary>
        protected override bool AfterApprove(t_im_sheet_master master, List<t_im_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            return base.AfterApprove(master, details, operId, branchNo, ref err);
        }

        public override List<Expression<Func<t_bd_branch_info, bool>>> CreateBranchByIdWhereExpression(bool isArea, String areaNo, Dictionary<String, Object> queryParams)
        {
            List<Expression<Func<t_bd_branch_info, bool>>> result = base.CreateBranchByIdWhereExpression(isArea, areaNo, queryParams);
            // When the key is absent the value is "", which is not "0000", so the branch-prefix
            // case below is taken.
            string loginBranchNo = queryParams.ContainsKey("loginBranchNo") ? (dynamic)queryParams["loginBranchNo"] : "";

            // areaNo is trimmed only when isArea is true, because && short-circuits.
            if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
            {
                // Needs an exact class match, whereas CreateBranchWhereExpression uses StartsWith
                // and so also takes sub-areas.
                result.Add(e => e.branch_clsno == areaNo.Trim() && e.branch_header == "0000");
            }
            else if (loginBranchNo.Trim() != "0000")
            {
                // Compares the first four characters, so a login of "0102" keeps branches whose
                // branch_no starts with "0102".
                result.Add(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim());
            }
            else
            {
                result.Add(e => e.branch_header == "0000");
            }
            return result;
        }

        public override List<Expression<Func<t_bd_branch_info, bool>>> CreateBranchWhereExpression(bool isArea, String areaNo, Dictionary<String, Object> queryParams)
        {
            List<Expression<Func<t_bd_branch_info, bool>>> result = base.CreateBranchWhereExpression(isArea, areaNo, queryParams);
            string loginBranchNo = queryParams.ContainsKey("loginBranchNo") ? (dynamic)queryParams["loginBranchNo"] : "";
            string tradeType = queryParams.ContainsKey("tradeType") ? (dynamic)queryParams["tradeType"] : "";

            if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
            {
                result.Add(e => e.branch_clsno.StartsWith(areaNo.Trim()) && e.branch_header == "0000" && e.trade_type != "1");
            }
            else if (loginBranchNo.Trim() != "0000")
            {
                // When tradeType is "1" and the login is not "0000", nothing is added and only the
                // base predicates apply.
                if (tradeType != "1")
                {
                    result.Add(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim());
                }
            }
            else
            {
                result.Add(e => e.branch_header == "0000" && e.trade_type != "1");
            }
            return result;
        }

        public override List<BranchAreaDTO> Convert2BranchAreaDTO(IQueryable<t_bd_branch_area> query, Dictionary<String, Object> queryParams)
        {
            // Unlike the cast used for loginBranchNo, this value is read through ToObject, so it
            // must be an object that exposes that method.
            String pid = (queryParams.ContainsKey("pid")) ? ((dynamic)queryParams["pid"]).ToObject<String>() : "";
            if (!string.IsNullOrEmpty(pid))
            {
                query = query.Where(p => p.branch_cls_parent == pid);
            }
            // Distinct runs on whole rows before projection. A row with class "A01" gives the name
            // "[A01]" followed by its class name.
            List<BranchAreaDTO> result = query.Distinct().Select(c => new BranchAreaDTO()
            {
                id = c.branch_clsno.Trim(),
                name = "[" + c.branch_clsno.Trim() + "]" + c.branch_clsname,
                pid = c.branch_cls_parent.Trim()
            }).ToList();

            return result;
        }

        public override List<Expression<Func<t_bd_branch_area, bool>>> CreateBranchAreaWhereExpression(bool isArea, String areaNo, Dictionary<String, Object> queryParams)
        {
            List<Expression<Func<t_bd_branch_area, bool>>> result = new List<Expression<Func<t_bd_branch_area, bool>>>();
            // For any type other than "0", the method returns an empty list, so the area query is
            // left unfiltered.
            string type = queryParams.ContainsKey("type") ? ((dynamic)queryParams["type"]).ToObject<string>() : "";
            if ("0".Equals(type))
            {
                result.AddRange(base.CreateBranchAreaWhereExpression(isArea, areaNo, queryParams));
            }
            return result;
        }

    }
}
