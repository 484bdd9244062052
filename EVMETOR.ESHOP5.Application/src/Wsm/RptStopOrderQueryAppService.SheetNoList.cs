/*
 * Builds a paged dropdown list of posted sheet numbers of one sheet type, filtered by branch and
 * optional search text, with each sheet number paired with a customer name. QuerySheetNoList
 * collects filter expressions, passes them to Repository.Query with paging, and hands the
 * resulting query to Convert2SheetNoDTO, which left-joins customer records. RptStopOrderQueryDTO
 * is the report row type for the service.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class RptStopOrderQueryAppService : BaseReportAppService<RptStopOrderQueryDTO>
    {

        /// <summary>
        /// 查询单据号下拉列表
        /// </summary>
        public List<object> QuerySheetNoList(string sheetType, string loginBranchNo, string tradeType, string query, int? pageIndex, int? pageSize, out int total, bool isArea = false, string areaNo = null)
        {
            List<Expression<Func<t_wm_sheet_master, bool>>> conditions = new List<Expression<Func<t_wm_sheet_master, bool>>>();
            conditions.Add(m => m.trans_no == sheetType);
            // query must not be null, because Trim is called on it; empty or whitespace-only text
            // adds no filter.
            if (!string.IsNullOrEmpty(query.Trim()))
            {
                // Substring match, so "123" matches any sheet number containing 123 anywhere.
                conditions.Add(m => m.sheet_no.Contains(query.Trim()));
            }
            //门店过滤
            if (loginBranchNo == "0000")
            {
                // For login branch "0000" without isArea, no branch condition is added, so sheets
                // from every branch are returned.
                if (isArea)
                {

                    IOperGrantService _operGrantService = new OperGrantService();
                    var branchNoList = _operGrantService.GetGrantBranch(string.Empty, "0000", isArea, areaNo).GrantBranchNoList();
                    // Only sheets whose branch_flag is in the area's granted branch list pass; an
                    // empty list matches no sheet.
                    conditions.Add(m => branchNoList.Contains(m.branch_flag));
                }
            }
            else
            {
                // Any other login sees only sheets of its own branch.
                conditions.Add(m => m.branch_flag == loginBranchNo);
            }
            conditions.Add(m => m.approve_flag == "1");//过账
            // total is filled by Repository.Query; the returned rows are then ordered by
            // oper_date, newest first.
            var sheets = Repository.Query(conditions, p => p.sheet_no, false, pageIndex, pageSize, out total).OrderByDescending(t => t.oper_date);
            return Convert2SheetNoDTO(sheets);


        }

        public List<object> Convert2SheetNoDTO(IQueryable<t_wm_sheet_master> masters)
        {
            // Left join: a sheet with no customer record whose supcust_flag is "C" still appears,
            // with a null name.
            var q = from m in (masters)
                    join t1 in Repository.t_bd_supcust_info.Where(e => e.supcust_flag == "C") on m.supcust_no equals t1.supcust_no into left1
                    from l in left1.DefaultIfEmpty()
                    select new { sheet_no = m.sheet_no, supcust_no = l.sup_name };
            // Each element is an anonymous object whose supcust_no field holds the customer's
            // sup_name, not its code.
            return q.ToList<object>();
        }
    }





    /// <summary>
    /// Row shape of this report; the nullable date fields are serialized to JSON through
    /// EvmetorDateTimeConverter.
    /// </summary>
    public class RptStopOrderQueryDTO : BaseReportDTO
    {
        /// <summary>
        /// 单据号码
        /// </summary>
        public string sheet_no { get; set; }
        /// <summary>
        /// 客户编码
        /// </summary>
        public string supcust_no { get; set; }
        /// <summary>
        /// 客户名称
        /// </summary>
        public string sup_name { get; set; }

        //门店编码
        public string branch_no { get; set; }

        //门店名称
        public string branch_name { get; set; }

        //订货人
        public string order_man { get; set; }
        //订货人姓名
        public string order_manname { get; set; }

        /// <summary>
        /// 有效日期
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? valid_date { get; set; }

        //确认人
        public string confirm_manname { get; set; }

        //制作人
        public string oper_name { get; set; }
        //制作人
        public string oper_id { get; set; }

        //制作日期
        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }
        //订单状态
        public string order_status { get; set; }

        /// <summary>
        /// 订单金额
        /// </summary>
        public decimal? sheet_amt { get; set; }

        /// <summary>
        /// 交货日期
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? work_date { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string memo { get; set; }
    }

}
