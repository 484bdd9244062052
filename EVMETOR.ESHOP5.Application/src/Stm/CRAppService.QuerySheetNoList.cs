/*
 * Looks up sheet numbers of unapproved check records, either for one branch or for several branch
 * prefixes, and loads barcode stock rows for a branch. The two sheet-number queries collect
 * predicate expressions in a list and pass them to Repository.Query, together with an ordering key
 * and paging values. Repository.Query also fills total, and a conversion helper then turns the
 * rows into plain objects. The barcode query instead chains Where clauses onto an IQueryable,
 * counts it, and returns it still deferred, optionally paged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using EVMETOR.ESHOP5.Domain.Stm.Contract;
using EVMETOR.ESHOP5.Domain.Stm.Implement;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Bas.Contract;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public  partial class CRAppService : BaseSheetAppService<CRMasterDTO, CRDetailDTO, CROrderDTO,
        EVMETOR.ESHOP5.Entity.t_im_check_master, EVMETOR.ESHOP5.Entity.t_im_check_detail>

    {




        /// <summary>
        /// 查询单据列表
        /// </summary>
        /// <param name="query"></param>
        /// <param name="sort"></param>
        /// <param name="isASC"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="total"></param>
        /// <returns></returns>
        public List<object> QuerySheetNoList(string branchNo, string query, string sort, bool isASC, int? pageIndex, int? pageSize, out int total)
        {
            List<object> resList = new List<object>();
            List<Expression<Func<t_im_checkrecord_master, bool>>> expression = new List<Expression<Func<t_im_checkrecord_master, bool>>>();

            // The query text is trimmed both for this emptiness test and inside the predicate, so
            // a query made only of spaces adds no sheet-number filter.
            if (!string.IsNullOrEmpty(query.Trim()))
            {
                expression.Add(m => m.sheet_no.Contains(query.Trim()));
            }
            expression.Add(e => e.branch_no == branchNo);
            // Only records whose approve_flag is "0" are listed.
            expression.Add(m => m.approve_flag == "0");

            // When this setting check returns true, a record is left out if its sheet_no already
            // appears as the voucher_no of a check master whose trans_no is "CR".
            if (_crSetSrv.YPOneRef())
            {
                IQueryable<t_im_check_master> subQuery = Repository.t_im_check_master
                    .Where(m => m.trans_no == "CR");
                expression.Add(c => !System.Linq.Queryable.Any(subQuery, m => m.voucher_no == c.sheet_no));
            }
            // The sort value picks the ordering key, and the same value is passed on to the
            // conversion below.
            Expression<Func<t_im_checkrecord_master, string>> orderExpression = CreateOrderByExpressionByVoucher(sort);
            var records = Repository.Query(expression, orderExpression, isASC, pageIndex, pageSize, out total);
            resList = Convert2SheetNoDTOByOrder(records, sort, isASC);
            return resList;
        }
        /// <summary>
        /// 创建单据编号排序表达式
        /// </summary>
        /// <param name="sort"></param>
        /// <returns></returns>
        protected Expression<Func<t_im_checkrecord_master, string>> CreateOrderByExpressionByVoucher(string sort)
        {
            Expression<Func<t_im_checkrecord_master, string>> orderExpression = null;
            // A null or empty sort returns null. Any other value, including an unrecognised column
            // name, orders by sheet_no.
            if (! string.IsNullOrEmpty(sort))
            {
                switch (sort)
                {
                    case "sheet_no":
                        orderExpression = e => e.sheet_no;
                        break;
                    default:
                        orderExpression = e => e.sheet_no;
                        break;
                }
            }
            return orderExpression;
        }

        /// <summary>
        /// 查询单据列表
        /// </summary>
        /// <param name="branchNos"></param>
        /// <param name="query"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="total"></param>
        /// <returns></returns>
        public List<object> QuerySheetNoList(List<string> branchNos, string query, int? pageIndex, int? pageSize, out int total)
        {
            List<object> resList = new List<object>();
            List<Expression<Func<t_im_checkrecord_master, bool>>> expression = new List<Expression<Func<t_im_checkrecord_master, bool>>>();

            if (!string.IsNullOrEmpty(query.Trim()))
            {
                expression.Add(m => m.sheet_no.Contains(query.Trim()));
            }
            // Branches are matched on the first four characters of branch_no. For example, with
            // branchNos ["0101"], a record of branch "010105" matches.
            expression.Add(e => branchNos.Contains(e.branch_no.Substring(0,4)));
            expression.Add(m => m.approve_flag == "0");

            // isASC is fixed to false here, so these results always come sorted by sheet_no in
            // descending order.
            var records = Repository.Query(expression, e => e.sheet_no, false, pageIndex, pageSize, out total);
            resList = Convert2SheetNoDTO(records);
            return resList;
        }


        /// <summary>
        /// 查询条码管理
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public virtual IQueryable<t_im_barcode_stock> LoadBarcodeStock(string branchNo, Dictionary<string, Object> dicQueryParams, int? pageIndex, int? pageSize,out int total)
        {
            IQueryable<t_im_barcode_stock> queryBarcodeStock = 
                Repository.t_im_barcode_stock.Where(p => p.branch_no == branchNo);

            
            // Extra filters are built from dicQueryParams. If that list is null or empty, only the
            // branch filter applies.
            List<System.Linq.Expressions.Expression<Func<EVMETOR.ESHOP5.Entity.t_im_barcode_stock, bool>>> lWhereExpr = CreateLoadBarcodeStockWhereExpr(dicQueryParams);
            if (lWhereExpr!=null && lWhereExpr.Count>0)
            {
                foreach (var item in lWhereExpr)
            {
                queryBarcodeStock = queryBarcodeStock.Where(item);
            }
            }

            // total counts every row that passes the filters, before any paging, so it gives the
            // full result size rather than the page size.
            total = queryBarcodeStock.Count();

            if (pageIndex != null && pageSize != null)
            {
                // pageIndex is 1-based. For example, pageIndex 3 with pageSize 20 skips 40 rows
                // and takes rows 41 to 60, ordered by item_barcode.
                return queryBarcodeStock.OrderBy(i=>i.item_barcode).Skip<t_im_barcode_stock>(pageSize.Value*(pageIndex.Value-1)).Take<t_im_barcode_stock>(pageSize.Value);
            }
            else
            {
                // Unless both paging values are given, every filtered row is returned. The second
                // OrderByDescending replaces the first rather than adding a secondary key, so
                // valid_date decides the order.
                queryBarcodeStock = queryBarcodeStock.OrderByDescending(e => e.produce_date).OrderByDescending(e => e.valid_date);
                return  queryBarcodeStock;
            }

        }

    }

}
