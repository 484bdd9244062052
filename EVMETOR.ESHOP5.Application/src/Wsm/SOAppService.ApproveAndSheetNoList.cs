/*
 * Customizes approval and sheet-number lookups for sheets stored in t_wm_sheet_master and
 * t_wm_sheet_detail. Before approval, detail lines whose real and send quantities are both zero
 * are dropped, and the trimmed sheet is re-validated and saved. Component merging and, if enabled,
 * auto-processing then run before the base approval check. The two lookup overloads add a
 * sheet-type filter and an approved-only filter to the caller's expressions, then page through the
 * repository. A raw SQL query lists rows of t_order_bill_weixin that no sheet of the given type
 * references yet, and pages them in memory.
 */
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using System.Collections.Concurrent;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class SOAppService : BaseFSBusinessAppService<SOMasterDTO, SODetailDTO, SOOrderDTO, SOItemDTO, BaseBarcodeQtyDTO, t_wm_sheet_master, t_wm_sheet_detail>
    {
        #region 私有函数

        #endregion 私有函数

        #region 本应用自身的虚方法重写

        /// <summary>
        /// Hands the base approval the three master columns approval_flag, confirm_man and
        /// work_date as its approval properties.
        /// </summary>
        protected override List<Expression<Func<t_wm_sheet_master, Object>>> GetMasterApproveProperties()
        {
            List<Expression<Func<t_wm_sheet_master, Object>>> properties = new List<Expression<Func<t_wm_sheet_master, Object>>>();
            properties.Add(e => e.approve_flag);
            properties.Add(e => e.confirm_man);
            properties.Add(e => e.work_date);
            return properties;
        }

        protected override bool BeforeApprove(t_wm_sheet_master master, List<t_wm_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            try
            {
                // A line counts as empty only when real_qty and send_qty are both zero; a line
                // with either quantity set is kept.
                List<t_wm_sheet_detail> delDetails = details.Where(x => x.real_qty == 0 && x.send_qty == 0)
                    .ToList();
                if (delDetails != null && delDetails.Count > 0)
                {
                    foreach (var d in delDetails)
                    {
                        // Removes lines from the caller's own list, so CombineStaToComponent,
                        // auto-processing and base.BeforeApprove all see the trimmed details.
                        details.Remove(d);
                    }
                    // If every line was empty, approval stops here with an error and nothing is
                    // saved.
                    if (details.Count <= 0)
                    {
                        err = "明细商品数量为0,请录入!";
                        return false;
                    }
                    // Validation and saving run only when at least one line was removed; the
                    // removed lines are passed as deletions so storage matches the trimmed list.
                    if (!SheetValidator.ValidateBeforeUpdateSave(master, details, null, null, delDetails, ref err, null))
                    {
                        return false;
                    }
                    if (!SaveUpdate(master, details, null, delDetails, null, operId, branchNo, ref err))
                    {
                        return false;
                    }
                }
                //合并组件吊牌
                if (!CombineStaToComponent(master, details, ref err))
                {
                    return false;
                }

                //自动加工
                if (sysSetSrv.GetSystemValByVarId("Open_Auto_Process", "0") == "1")
                {
                    // Runs only when the system value Open_Auto_Process is "1"; if it is unset,
                    // the default "0" turns it off.
                    if (!AutoProcessToComponent(master, details, ref err))
                    {
                        return false;
                    }
                }
                // The base check runs last, after the sheet has been trimmed, merged and possibly
                // processed.
                return base.BeforeApprove(master, details, operId, branchNo, ref err);
            }
            catch(Exception ex)
            {
                // Any exception becomes a false result with its message in err, so callers see a
                // failed approval rather than a throw.
                err = ex.Message;
                return false;
            }
        }

        public List<PriceDTO> GetValidBasePrice(string branchNo, Dictionary<string, object> queryParams, List<string> itemNos)
        {
            // queryParams must hold "supplyNo": a missing key throws. Its value is taken as text.
            string supplyNo = Convert.ToString(queryParams["supplyNo"]);
            // Delegates to the base price lookup for the given supplier and items.
            List<PriceDTO> priceList = base.GetBasePrice(branchNo, supplyNo, itemNos);
            return priceList;
        }
        #endregion 本应用自身的虚方法重写

        #region 本应用自身的方法重写
        /// <summary>
        /// 根据查询条件过滤查询出来的单据
        /// </summary>
        public override List<object> QuerySheetNoList(string sheetType, string tradeType, List<Expression<Func<t_wm_sheet_master, bool>>> queryExp,
            int? pageIndex, int? pageSize, out int total)
        {
            // A null list is replaced; a non-null list is appended to, so the caller's list gains
            // the two filters below.
            if (queryExp == null)
            {
                queryExp = new List<Expression<Func<t_wm_sheet_master, bool>>>();
            }
            queryExp.Add(e => e.trans_no == sheetType);//单据类型
            queryExp.Add(e => e.approve_flag == "1");//已经审核的
            // Always sorts by sheet_no, passing false where the other overload passes isASC.
            IQueryable<t_wm_sheet_master> queryResult = this.Repository.Query<t_wm_sheet_master, string>(queryExp, e => e.sheet_no, false, pageIndex, pageSize, out total);
            List<object> list = this.Convert2SheetNoDTO(queryResult);
            return list;
        }

        /// <summary>
        /// 根据查询条件过滤查询出来的单据
        /// </summary>
        public List<object> QuerySheetNoList(string sheetType, string tradeType, List<Expression<Func<t_wm_sheet_master, bool>>> queryExp,
            string sort, bool isASC, int? pageIndex, int? pageSize, out int total)
        {
            if (queryExp == null)
            {
                queryExp = new List<Expression<Func<t_wm_sheet_master, bool>>>();
            }
            queryExp.Add(e => e.trans_no == sheetType);//单据类型
            queryExp.Add(e => e.approve_flag == "1");//已经审核的
            // An empty or null sort yields a null sort expression, which is passed on unchanged.
            Expression<Func<t_wm_sheet_master, object>> sortExpress = this.CreateOrderByExpressionByVoucher(sort);
            IQueryable<t_wm_sheet_master> queryResult = Repository.Query<t_wm_sheet_master, object>(queryExp, sortExpress, isASC, pageIndex, pageSize, out total);
            List<object> list = this.Convert2SheetNoDTOByOrder(queryResult, sort, isASC);
            return list;
        }

        /// <summary>
        /// 可引用的微订单：未下载、状态为 0 或 3、属本机构且尚未生成 transNo 批发单据的微信订单，
        /// query 模糊匹配单号、订货人或电话；按制单日期从近到远，page 从 1 起
        /// </summary>
        public List<object> QuerySheetNoListForWO(string transNo, string tradeType, string query, string branchNo,
            int? pageIndex, int? pageSize, ref int total)
        {
            // NOT EXISTS drops any order whose sheet_no already appears as voucher_no on a sheet
            // with the given trans_no, so each order can be referenced once per sheet type.
            // branch_no is matched as a prefix, so branch "01" also matches "0101".
            var sql = new StringBuilder(@"SELECT a.sheet_no, a.orderman, a.ordertel, a.oper_date, a.send_address, a.memo, a.branch_no, b.branch_name
FROM t_order_bill_weixin a WITH(NOLOCK)
LEFT JOIN t_bd_branch_info b WITH(NOLOCK) ON a.branch_no = b.branch_no
WHERE a.IsDownload = '0' AND ISNULL(a.status, 0) IN (0, 3) AND a.branch_no LIKE @branch_no
AND NOT EXISTS (SELECT 1 FROM t_wm_sheet_master m WITH(NOLOCK) WHERE m.voucher_no = a.sheet_no AND m.trans_no = @trans_no) ");
            // @con is always sent as a parameter but is only used when query is non-empty.
            if (!string.IsNullOrEmpty(query))
            {
                sql.Append("AND (a.sheet_no LIKE @con OR a.orderman LIKE @con OR a.ordertel LIKE @con) ");
            }
            sql.Append("ORDER BY a.oper_date DESC");
            var rows = new List<object>();
            // A null branchNo becomes "%", which matches every branch; query "138" becomes
            // "%138%".
            using (DataTable table = Repository.Database.SqlQueryForDatatable(sql.ToString(), CommandType.Text,
                new SqlParameter("@branch_no", (branchNo ?? string.Empty) + "%"),
                new SqlParameter("@trans_no", transNo ?? string.Empty),
                new SqlParameter("@con", "%" + (query ?? string.Empty) + "%")))
            {
                foreach (DataRow row in table.Rows)
                {
                    rows.Add(new
                    {
                        sheet_no = row["sheet_no"].ToString().Trim(),
                        orderman = row["orderman"].ToString().Trim(),
                        ordertel = row["ordertel"].ToString().Trim(),
                        oper_date = row["oper_date"],
                        send_address = row["send_address"].ToString().Trim(),
                        memo = row["memo"].ToString().Trim(),
                        sheet_type = "引用微订单",
                        branch_no = row["branch_no"].ToString().Trim(),
                        branch_name = row["branch_name"].ToString().Trim()
                    });
                }
            }
            // total counts every matching row before paging.
            total = rows.Count;
            // Pages in memory from page 1: pageIndex 2 with pageSize 20 skips 20 rows and takes
            // 20. If either value is null, all rows are returned.
            return pageIndex.HasValue && pageSize.HasValue ? rows.Skip((pageIndex.Value - 1) * pageSize.Value).Take(pageSize.Value).ToList() : rows;
        }

        protected override Expression<Func<t_wm_sheet_master, object>> CreateOrderByExpressionByVoucher(string sort)
        {
            Expression<Func<t_wm_sheet_master, object>> sortExpress = null;
            if (!string.IsNullOrEmpty(sort))
            {
                // cust_name sorts by supcust_no, and any unlisted name falls back to sheet_no.
                switch (sort)
                {
                    case "sheet_no":
                        sortExpress = e => e.sheet_no;
                        break;
                    case "order_status":
                        sortExpress = e => e.order_status;
                        break;
                    case "work_date":
                        sortExpress = e => new { work_date = e.work_date };
                        break;
                    case "cust_name":
                        sortExpress = e => e.supcust_no;
                        break;
                    case "memo":
                        sortExpress = e => e.memo;
                        break;
                    default:
                        sortExpress = e => e.sheet_no;
                        break;
                }
            }
            return sortExpress;
        }
        #endregion
    }
}
