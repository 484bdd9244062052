/*
 * Builds paged lists of approved sheet numbers that are still open (order status 0, 1 or null),
 * for PI purchase sheets and for sheets of a caller-given type. Each method gathers filter
 * expressions, passes them to Repository.Query with paging and total count, then converts the rows
 * into plain objects. Branch filtering depends on whether the caller is the "0000" branch, on area
 * mode and on configuration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;

using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using EVMETOR.ESHOP5.Domain.Pur.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public partial class MDAppService : BaseFSBusinessAppService<MDMasterDTO, MDDetailDTO, MDOrderDTO, MDItemDTO, BaseBarcodeQtyDTO, t_im_sheet_master, t_im_sheet_detail>
    {
        public List<object> QuerySheetNoListForPI(string curBranchNo, string doBranchNo, bool isArea, string areaNo, string query, int? pageIndex, int? pageSize, out int total)
        {
            List<object> result = new List<object>();
            List<Expression<Func<t_pm_sheet_master, bool>>> lstWhere = new List<Expression<Func<t_pm_sheet_master, bool>>>();
          
            lstWhere.Add(m1 => m1.trans_no == "PI");
            if (!string.IsNullOrWhiteSpace(query))
            {
                lstWhere.Add(m => m.sheet_no.Contains(query.Trim()));
            }
            IPOSetting poset = new POSetting();
            // The branch filter is skipped only when the current branch is "0000", area mode is
            // off and the purchase setting reports that branch in/out goes through the center.
            if (curBranchNo != "0000" || isArea || !poset.BranchInOutByCenter())
            {
                // Matches only the first four characters of both trimmed branch numbers.
                lstWhere.Add(m => m.branch_no.Trim().Substring(0, 4).Equals(doBranchNo.Trim().Substring(0, 4)));
            }
            lstWhere.Add(m => m.approve_flag == "1" && (m.order_status == "0" || m.order_status == "1" || m.order_status == null));
            IEnumerable<t_pm_sheet_master> ds = Repository.Query(lstWhere, m => m.sheet_no, false, pageIndex, pageSize, out total);
            result = Convert2SheetNoPIDTO(ds);
            return result;
        }

        public List<object> QuerySheetNoListForMD(string sheetType, string loginBranchNo, string tradeType, string query, int? pageIndex, int? pageSize, out int total, bool isArea = false, string areaNo = null)
        {
            var lstWhere = new List<Expression<Func<t_im_sheet_master, bool>>>() {
                                m => m.trans_no == sheetType && m.db_no == "+"
                          };
            if (!string.IsNullOrWhiteSpace(query))
            {
                lstWhere.Add(m => m.sheet_no.Contains(query.Trim()));
            }
            // isArea and areaNo only matter for the "0000" login; any other branch sees just its
            // own sheets.
            if (loginBranchNo == "0000")
            {
                if (isArea)
                {
                    // Area mode limits results to the branches the area grant returns, matched
                    // against the destination branch.
                    var branchNoList = new OperGrantService().GetGrantBranch(string.Empty, "0000", isArea, areaNo).GrantBranchNoList();

                    lstWhere.Add(m => branchNoList.Contains(m.d_branch_no));
                }
                else if (!this.DcmInOut)
                {
                    // Without DcmInOut, "0000" sees only its own sheets; with it, every branch's
                    // sheets pass.
                    lstWhere.Add(m => m.branch_no == loginBranchNo);
                }
            }
            else
            {
                lstWhere.Add(m => m.branch_no == loginBranchNo);
            }

            lstWhere.Add(m => m.approve_flag == "1" && (m.order_status == null || m.order_status == "0" || m.order_status == "1"));
            // Paging orders by sheet_no; the oper_date sort then reorders only the rows of the
            // returned page.
            IEnumerable<t_im_sheet_master> ds = Repository.Query(lstWhere, m => m.sheet_no, false, pageIndex, pageSize, out total).OrderByDescending(t => t.oper_date);
            List<object> result = Convert2SheetNoDTO1(ds);

            return result;
        }
    }
}
