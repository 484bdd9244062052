/*
 * Lists approved, still-open sheet master records of one sheet type for a sheet-number lookup,
 * filtered, sorted and paged. QuerySheetNoList collects filter predicates and gets a sort key from
 * CreateOrderByExpressionByDOVoucher. It hands both, with paging values, to Repository.Query,
 * which sets the total count. It then passes the result to Convert2SheetNoDTOByOrder, which builds
 * the returned list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.PublicComponent;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public partial class DIAppService : BaseFSBusinessAppService<DIMasterDTO, DIDetailDTO, DIOrderDTO, DIItemDTO, BaseBarcodeQtyDTO, t_im_sheet_master, t_im_sheet_detail>
    {
        /// <summary>
        /// Maps a sort name to a key selector. A null or empty sort returns null, and any
        /// unrecognised name falls back to sheet_no.
        /// </summary>
        protected Expression<Func<t_im_sheet_master, object>> CreateOrderByExpressionByDOVoucher(string sort)
        {
            Expression<Func<t_im_sheet_master, object>> result = null;

            if (!string.IsNullOrEmpty(sort))
            {
                switch (sort)
                {
                    case "sheet_no":
                        result = x => x.sheet_no;
                        break;
                    case "order_status":
                        result = x => x.order_status;
                        break;
                    case "work_date":
                        result = x => new { x.work_date };
                        break;
                    default:
                        result = x => x.sheet_no;
                        break;
                }
            }

            return result;
        }

        public List<object> QuerySheetNoList(string sheetType, string loginBranchNo, string tradeType, string query, string sort, bool isASC, int? pageIndex, int? pageSize, out int total, bool isArea = false, string areaNo = null)
        {
            List<Expression<Func<t_im_sheet_master, bool>>> whereLambdaStruct = new List<Expression<Func<t_im_sheet_master, bool>>>();
            whereLambdaStruct.Add(m => m.trans_no == sheetType);
            // query must not be null, since Trim is called on it. A blank or whitespace-only query
            // adds no sheet_no filter.
            if (!string.IsNullOrEmpty(query.Trim()))
            {
                whereLambdaStruct.Add(m => m.sheet_no.Contains(query.Trim()));
            }
            // Branch "0000" with isArea sees every branch granted for areaNo. Without isArea, it
            // sees only its own branch unless DcmInOut is set, which leaves branches unfiltered.
            // Every other branch sees only its own sheets.
            if (loginBranchNo == "0000")
            {
                if (isArea)
                {
                    IOperGrantService service = new OperGrantService();
                    List<string> branchNoList = service.GetGrantBranch(string.Empty, "0000", isArea, areaNo).GrantBranchNoList();
                    whereLambdaStruct.Add(m => branchNoList.Contains(m.d_branch_no));
                }
                else if (!DcmInOut)
                {
                    whereLambdaStruct.Add(m => m.d_branch_no == loginBranchNo);
                }
            }
            else
            {
                whereLambdaStruct.Add(m => m.d_branch_no == loginBranchNo);
            }
            // Keeps approved sheets whose order_status is null, "0", "1" or "3", and whose md_flag
            // is anything but "1", including null.
            whereLambdaStruct.Add(m => m.approve_flag == "1");
            whereLambdaStruct.Add(m => m.order_status == null || m.order_status == "0" || m.order_status == "1" || m.order_status == "3");
            whereLambdaStruct.Add(m => (m.md_flag != null && m.md_flag != "1") || m.md_flag == null);

            int days = QueryDayRange;
            // With QueryDayRange 7, the window runs from midnight seven days ago up to the current
            // moment, so later sheets today are still included.
            DateTime beginDate = DateTime.Today.AddDays(-days);
            DateTime endDate = DateTime.Now;
            whereLambdaStruct.Add(m => m.work_date >= beginDate && m.work_date <= endDate);

            Expression<Func<t_im_sheet_master, object>> orderByLambda = CreateOrderByExpressionByDOVoucher(sort);

            // The out parameter means total is always assigned once this call returns.
            IQueryable<t_im_sheet_master> query2 = Repository.Query<t_im_sheet_master, object>(whereLambdaStruct, orderByLambda, isASC, pageIndex, pageSize, out total);


            // The sort name and direction are passed again so the conversion can order its output
            // to match.
            List<object> list = Convert2SheetNoDTOByOrder(query2, sort, isASC);

            return list;
        }
    }
}
