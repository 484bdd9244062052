/*
 * Finds sheet numbers of type "DY" or "PI" by building a list of filter expressions (sheet type,
 * optional text search, branch restriction, approval and order status). It hands them to a paged
 * repository query ordered by sheet_no and converts the rows through a type-specific helper. Any
 * other sheet type yields an empty list and a total of zero. A second method maps a sort column
 * name to an ordering expression for these sheet rows.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using EVMETOR.ESHOP5.Infrastructure;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public partial class DOAppService : BaseFSBusinessAppService<DOMasterDTO, DODetailDTO, DOOrderDTO, DOItemDTO, BaseBarcodeQtyDTO, t_im_sheet_master, t_im_sheet_detail>
    {
        /// <summary>
        /// The out total comes from the repository query for "DY" and "PI", and is set to zero for
        /// every other sheet type.
        /// </summary>
        public List<object> QuerySheetNoList(string sheetType, string tradeType, string curBranchNo, string query, int? pageIndex, int? pageSize, out int total)
        {
            var tmpList = new List<object>();
            switch (sheetType)
            {
                case "DY":
                    {
                        var where = new List<Expression<Func<t_pm_sheet_master, bool>>>();

                        where.Add(m => m.trans_no == sheetType);

                        // query must not be null, because Trim is called before the emptiness
                        // check; whitespace-only text adds no search filter.
                        if (!string.IsNullOrEmpty(query.Trim()))
                        {
                            where.Add(m => m.sheet_no.Contains(query.Trim()));
                        }
                        // The branch filter is skipped only when tradeType is "0" and DcmInOut is
                        // true. For example, tradeType "1" always keeps only sheets whose
                        // d_branch_no starts with the four characters of curBranchNo.
                        if (!("0".Equals(tradeType) && DcmInOut))
                        {
                            where.Add(m => m.d_branch_no.Substring(0, 4) == curBranchNo);
                        }
                        where.Add(m => m.approve_flag == "1" && (m.order_status == "0" || m.order_status == "1" || m.order_status == "3" || m.order_status == null));

                        var pm_list1 = Repository.Query<t_pm_sheet_master, string>(where, m => m.sheet_no, false, pageIndex, pageSize, out total);

                        tmpList = Convert2SheetNoDYDTO(pm_list1);

                        return tmpList;

                    };
                case "PI":
                    {
                        var where = new List<Expression<Func<t_pm_sheet_master, bool>>>();

                        where.Add(m => m.trans_no == sheetType);

                        if (!string.IsNullOrEmpty(query.Trim()))
                        {
                            where.Add(m => m.sheet_no.Contains(query.Trim()));
                        }
                        // This is the reverse of the "DY" condition: the branch_flag "0000" filter
                        // is added only when tradeType is "0" and DcmInOut is false.
                        if ("0".Equals(tradeType) && !DcmInOut)
                        {
                            where.Add(m => m.branch_flag == "0000");
                        }
                        where.Add(m => m.approve_flag == "1" && (m.order_status == "0" || m.order_status == "1" || m.order_status == "3" || m.order_status == null));

                        var pm_list1 = Repository.Query<t_pm_sheet_master, string>(where, m => m.sheet_no, false, pageIndex, pageSize, out total);
                        tmpList = Convert2SheetNoPIDTO(pm_list1);
                        return tmpList;

                    };

                default:
                    {
                        // Needed because total is an out parameter and must be assigned on every
                        // return path.
                        total = 0;
                        return tmpList;

                    };
            }

        }

        protected Expression<Func<t_pm_sheet_master, object>> CreateOrderByExpressionByPIVoucher(string sort)
        {
            Expression<Func<t_pm_sheet_master, object>> orderByExpression = null;

            // A null sort becomes empty, so it falls through to the default sheet_no ordering.
            sort = sort ?? "";

            switch (sort)
            {
                case "sheet_no": orderByExpression = (e => e.sheet_no); break;
                case "order_status": orderByExpression = (e => e.order_status); break;
                case "work_date": orderByExpression = (e => new { e.work_date }); break;
                // The "supply_name" column sorts by supcust_no.
                case "supply_name": orderByExpression = (e => e.supcust_no); break;
                case "memo": orderByExpression = (e => e.memo); break;

                default: orderByExpression = (e => e.sheet_no); break;
            }

            return orderByExpression;
        }

    }
}
