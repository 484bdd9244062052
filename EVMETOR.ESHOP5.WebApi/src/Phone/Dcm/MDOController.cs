/*
 * A phone-facing Web API controller for sheets whose trans_no is "DO", built on a generic business
 * base controller. MQueryOrders takes a JSON query body, builds a list of filter expressions with
 * CreateWhereExpression and a sort key with CreateOrderByExpression, then passes both with the
 * paging values to _sheetAS.GetOrders. Filtering depends on the logged-in operator, branch and
 * area login state that the base class supplies. The remaining overrides trim detail rows or hand
 * detail lookups to the DOAppService given to the base constructor.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.DCM;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Phone.Dcm
{
    /// <summary>
    /// MDO
    /// </summary>
    public class MDOController : BaseBusinessController<DOMasterDTO, DODetailDTO, DOOrderDTO, DOItemDTO, BaseBarcodeQtyDTO,
        t_im_sheet_master, t_im_sheet_detail>
    {
        /// <summary>
        /// 初始化一个<see cref="MDOController"/>类型的新实例
        /// </summary>
        public MDOController() : base(new DOAppService()) { }

        /// <summary>
        /// Casts the base BaseAS back to DOAppService; the cast holds because the constructor
        /// always passes a new DOAppService to the base.
        /// </summary>
        protected DOAppService DOAS
        {
            get { return (DOAppService)BaseAS; }
        }

        #region 方法

        /// <summary>
        /// 处理单据明细数据
        /// </summary>
        /// <param name="detDTOs"></param>
        /// <returns></returns>
        public override List<DODetailDTO> handleDetail(List<DODetailDTO> detDTOs)
        {
            // Keeps only rows with more real quantity than ordered quantity, reading a missing
            // value as 0. For example, real 5 and order 3 gives 2 and is kept, real 3 and order 3
            // gives 0 and is dropped, and real null with order 2 gives -2 and is dropped.
            return detDTOs.Where(t => (t.real_qty.HasValue ? t.real_qty.Value : 0) - (t.order_qty.HasValue ? t.order_qty.Value : 0) > 0).ToList();
        }

        /// <summary>
        /// 创建排序字段
        /// </summary>
        /// <param name="data"></param>
        /// <param name="asc"></param>
        /// <returns></returns>
        protected override Expression<Func<DOOrderDTO, object>> CreateOrderByExpression(JObject data, out bool asc)
        {
            Expression<Func<DOOrderDTO, object>> orderExp = null;
            // A missing sort or order key becomes an empty string.
            var sort = data["sort"] != null ? data["sort"].ToObject<string>() : ""; //排序字段
            var order = data["order"] != null ? data["order"].ToObject<string>() : "";//排序方式
            // Only the exact lowercase "asc" sorts ascending, so "ASC", "desc" or a missing key
            // all give descending.
            asc = order == "asc" ? true : false; //是否正序
            // An empty or unrecognized sort name leaves orderExp null, so the caller gets no sort
            // expression.
            if (!string.IsNullOrEmpty(sort))
            {
                switch (sort)
                {
                    case "sheet_no":
                        orderExp = e => e.sheet_no;
                        break;
                    case "approved":
                        // approved, oper_date and sheet_amt are wrapped in an anonymous object,
                        // while the string fields are returned directly.
                        orderExp = e => new { e.approved };
                        break;
                    case "branch_name":
                        orderExp = e => e.branch_name;
                        break;
                    case "oper_date":
                        orderExp = e => new { e.oper_date };
                        break;
                    case "sheet_amt":
                        orderExp = e => new { e.sheet_amt };
                        break;
                }
            }

            return orderExp;
        }

        /// <summary>
        /// 构造查询条件
        /// </summary>
        /// <param name="data">查询条件数据</param>
        /// <returns>表达式集</returns>
        protected override List<Expression<Func<t_im_sheet_master, bool>>> CreateWhereExpression(JObject data)
        {
            #region 变量
            // Used only to look up branch numbers by branch name for searchVal.
            EvmetorRepository db2 = new EvmetorRepository();
            //查询日期起
            var beginDate = data["beginDate"] != null ? data["beginDate"].ToObject<DateTime?>() : null;
            //查询日期止
            var endDate = data["endDate"] != null ? data["endDate"].ToObject<DateTime?>() : null;
            //摘要
            var memo = data["memo"] != null ? data["memo"].ToObject<string>() : string.Empty;
            //操作员
            var operId = data["operId"] != null ? data["operId"].ToObject<string>() : string.Empty;
            //审核状态
            var approved = data["approved"] != null ? data["approved"].ToObject<string>().ToUpper() : string.Empty;
            #endregion

            List<Expression<Func<t_im_sheet_master, bool>>> lstExps = new List<Expression<Func<t_im_sheet_master, bool>>>();

            if (beginDate != null)
                lstExps.Add(m => m.oper_date >= beginDate);
            if (endDate != null)
            {
                // Moves the end value to 23:59:59 of the same day, so a midnight value still
                // includes every sheet from that whole day.
                endDate = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                lstExps.Add(m => m.oper_date <= endDate);
            }

            if (data["memo"] != null)
            {
                memo = data["memo"].ToObject<string>();
                // The memo filter is added only when memo is non-empty and the database setting
                // ydgj_MQueryOrders_GetAll, defaulting to "0", is not "1".
                if (!string.IsNullOrEmpty(memo) && ConfigManager.GetDBConfig<string>("ydgj_MQueryOrders_GetAll", "0") != "1")
                    lstExps.Add(m => m.memo.Contains(memo));
            }
            if (!string.IsNullOrEmpty(operId))
                lstExps.Add(m => m.oper_id == operId);

            // A missing key or "ALL" in any case adds no approval filter. "TRUE" keeps
            // approve_flag "1", and any other value keeps every other flag, including null.
            if (data["approved"] != null && approved.ToUpper() != "ALL")
            {
                if (approved.ToUpper() == "TRUE")
                    lstExps.Add(x => x.approve_flag == "1");
                else
                    lstExps.Add(x => x.approve_flag != "1");
            }

            if (data["searchVal"] != null)
            {
                string sheet_no = data["searchVal"].ToObject<string>(); //单号
                if (!string.IsNullOrEmpty(sheet_no))
                {
                    // This runs at once against the branch table, and the resulting list is
                    // captured in the filter. A searchVal then matches a sheet number substring,
                    // an exact branch number, or any branch whose name contains the text.
                    var lstBranchNo = db2.t_bd_branch_info.Where(a => a.branch_name.Contains(sheet_no)).Select(a => a.branch_no).ToList();
                    lstExps.Add(m => m.sheet_no.Contains(sheet_no) || m.branch_no == sheet_no || lstBranchNo.Contains(m.branch_no));
                }
            }

            #region 权限控制 组织机构限制
            // Operator "1001" skips the organization restriction completely.
            if (CurrentOperId != "1001")
            {
                if (IsAreaLogin)
                {
                    IOperGrantService operGrantService = new OperGrantService();
                    GrantBranch lstGraBran = operGrantService.GetGrantBranchForSheet(CurrentOperId, CurrentBranchNo, IsAreaLogin, CurrentAreaNo);
                    List<string> grantBraList = lstGraBran.GrantBranchNoList();
                    // For area login, a sheet qualifies when the first four characters of
                    // d_branch_no are in the granted branch list.
                    lstExps.Add(m => grantBraList.Contains(m.d_branch_no.Substring(0, 4)));
                }
                else
                {
                    // Branch "0000" gets no restriction. Other branches see sheets whose
                    // branch_flag starts with their branch number, and approved sheets whose
                    // d_branch_no starts with it.
                    if (CurrentBranchNo != "0000")
                    {

                        lstExps.Add(m => (m.branch_flag.Substring(0, 4) == CurrentBranchNo) || (m.d_branch_no.Substring(0, 4) == CurrentBranchNo && m.approve_flag == "1"));
                    }
                }
            }
            #endregion

            // Always added last, so every query is limited to trans_no "DO" whatever else was
            // given.
            lstExps.Add(m => m.trans_no == "DO");//不要领用单 2013-11-29正确
            return lstExps;
        }


        /// <summary>
        /// 终端获取可回调数据
        /// </summary>
        /// <param name="detDTOs"></param>
        /// <returns></returns>
        public override List<object> GetDetailOfBarodesQty(List<DODetailDTO> detDTOs, string isVoucher = "0")
        {
            // Delegates to DOAppService, passing isVoucher through unchanged.
            return DOAS.GetDetailOfBarodesQty(detDTOs, isVoucher);
        }


        /// <summary>
        /// 保存前,获取已保存记录数据
        /// </summary>
        /// <param name="sheetNo"></param>
        /// <returns></returns>
        public override List<DODetailDTO> GetDetailDtoForApprove(string sheetNo)
        {
            // Delegates the lookup of stored details for the sheet number to DOAppService.
            return DOAS.GetDetailDTOBySheetNo(sheetNo);
        }
        #endregion



        /// <summary>
        /// 条码式DO的单据列表查询
        /// 职责：提供条码式DO的单据列表查询
        /// 输出：条码式DO的单据列表信息
        /// </summary>
        /// <param name="data">查询条件</param>
        /// <returns>条码式DO的单据列表信息</returns>
        [HttpPost]
        public QueryListResponseDTO<DOOrderDTO> MQueryOrders([FromBody] JObject data)
        {
            QueryListResponseDTO<DOOrderDTO> dto = new QueryListResponseDTO<DOOrderDTO>();
            try
            {
                // A null body returns a failure with the ArgNull message, and no query is built.
                if (data == null)
                {
                    dto.success = false;
                    dto.message = string.Format(Message.ArgNull, "data");
                    return dto;
                }

                //起始页码
                int? pageIndex = null;
                //页大小
                int? pageSize = null;
                //起始页码
                if (data["pageIndex"] != null && !string.IsNullOrWhiteSpace(data["pageIndex"].ToString()))
                {
                    // int.Parse throws on non-numeric text, and the catch below turns that into a
                    // failed response carrying the exception message. A missing or blank value
                    // stays null.
                    pageIndex = int.Parse(data["pageIndex"].ToString());
                }
                //页大小
                if (data["pageSize"] != null && !string.IsNullOrWhiteSpace(data["pageSize"].ToString()))
                {
                    pageSize = int.Parse(data["pageSize"].ToString());
                }

                int totalRecords;
                List<Expression<Func<t_im_sheet_master, bool>>> whereExpList = CreateWhereExpression(data);  //构造查询条件
                bool isAscSort;
                Expression<Func<DOOrderDTO, object>> orderByExp = CreateOrderByExpression(data, out isAscSort);  //创建排序字段

                // The where list is applied to t_im_sheet_master, and the sort expression is
                // applied to DOOrderDTO.
                List<DOOrderDTO> orders = _sheetAS.GetOrders(whereExpList, pageIndex, pageSize, orderByExp, isAscSort, out totalRecords);

                // Appends the page of orders to the response list that the new DTO already holds.
                dto.data.AddRange(orders);//单据列表
                return dto;
            }
            catch (Exception ex)
            {
                // Any exception from parsing, filter building or the query becomes success false
                // with the exception text.
                dto.success = false;
                dto.message = ex.Message;
                return dto;
            }
        }
    }
}
