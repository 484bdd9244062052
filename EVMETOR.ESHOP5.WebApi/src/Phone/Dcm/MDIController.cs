/*
 * Serves phone clients' list queries for transfer-in sheets, which are master rows whose trans_no
 * is "DI", and reports two transfer-in settings. MQueryOrders turns a JSON body into a list of
 * filter expressions and a sort expression, then passes both to the base class's sheet service.
 * The filters narrow results by date, memo, creator, approval state and a free-text search, and
 * then by what the logged-in operator, area or store may see. DIAS exposes the DIAppService that
 * the constructor hands to the base class, and several methods delegate to it.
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
using System.Linq;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Phone.Dcm
{
    #region IM调入单

    /// <summary>
    ///  IM调入单
    /// </summary>
    public class MDIController : BaseBusinessController<DIMasterDTO, DIDetailDTO, DIOrderDTO, DIItemDTO, BaseBarcodeQtyDTO, t_im_sheet_master, t_im_sheet_detail>
    {
        public MDIController()
            : base(new DIAppService())
        {
        }

        protected DIAppService DIAS
        {
            // The cast holds because the constructor passes a DIAppService to the base
            // constructor.
            get { return (DIAppService)BaseAS; }
        }

        /// <summary>创建排序表达式</summary>
        ///<param name="data">Json数据</param>
        ///<param name="asc">是否是升序排序</param>
        ///
        /// 所需要排序的字段:
        ///    1、单号          ---- sheet_no
        ///    2、审核状态      ---- approved:bool
        ///    3、调入店铺      ---- branch_name:string
        ///    4、制单日期      ---- oper_date:DateTime
        ///    5、金额          ---- sheet_amt:decimal
        /// 
        protected override System.Linq.Expressions.Expression<Func<DIOrderDTO, object>> CreateOrderByExpression(JObject data, out bool asc)
        {
            // Stays null when "sort" is missing or names a field not handled below.
            System.Linq.Expressions.Expression<Func<DIOrderDTO, object>> result = null;

            string sortFieldStr = data["sort"] != null ? data["sort"].ToObject<string>() : "";
            string orderStr = data["order"] != null ? data["order"].ToObject<string>() : "";
            // Only the exact lowercase "asc" gives ascending; "ASC", "desc" or a missing "order"
            // all give descending.
            asc = orderStr == "asc";

            if (!string.IsNullOrEmpty(sortFieldStr))
            {
                switch (sortFieldStr)
                {
                    case "sheet_no":      // 单号
                        result = e => e.sheet_no;
                        break;

                    case "approved":      // 审核状态
                        // Value-typed fields are wrapped in an anonymous object, while the string
                        // fields sheet_no and branch_name are returned as they are.
                        result = e => new { e.approved };
                        break;

                    case "branch_name":   // 调入店铺
                        result = e => e.branch_name;
                        break;

                    case "oper_date":     // 制单日期
                        result = e => new { e.oper_date };
                        break;

                    case "sheet_amt": // 金额
                        result = e => new { e.sheet_amt };
                        break;
                }
            }

            return result;
        }

        /// <summary>创建查询条件表达式</summary>
        ///<param name="data">Json数据</param>
        /// <remarks>
        /// 包含以下查询条件:
        ///    1、制单日期     ---- beginDate:DateTime || endDate:DateTime
        ///    2、备注         ---- memo:string
        /// </remarks>
        /// <returns>返回创建的表达式</returns>
        protected override List<System.Linq.Expressions.Expression<Func<t_im_sheet_master, Boolean>>> CreateWhereExpression(JObject data)
        {
            #region 查询条件

            // This repository is used only for the branch-name lookup in the free-text search.
            EvmetorRepository entity = new EvmetorRepository();
            List<System.Linq.Expressions.Expression<Func<t_im_sheet_master, Boolean>>> whereClauseList = new List<System.Linq.Expressions.Expression<Func<t_im_sheet_master, Boolean>>>();

            // --- 制单日期
            if (data["beginDate"] != null)
            {
                var bDate = data["beginDate"].ToObject<DateTime?>();
                if (bDate != null)
                {
                    // A beginDate that is present but JSON null adds no lower bound.
                    whereClauseList.Add(m => m.oper_date >= bDate);
                }
            }
            if (data["endDate"] != null)
            {
                var eDate = data["endDate"].ToObject<DateTime?>();
                if (eDate != null)
                {
                    // Stretches the end date to the last whole second of that day, so an endDate
                    // at midnight includes the whole day; an input carrying 10:00 would end at
                    // 09:59:59 the next day.
                    eDate = eDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    whereClauseList.Add(m => m.oper_date <= eDate);
                }
            }

            // --- 备注
            if (data["memo"] != null &&
                ConfigManager.GetDBConfig("ydgj_MQueryOrders_GetAll", "0") != "1")
            {
                // Reached only when the database setting ydgj_MQueryOrders_GetAll is not "1"
                // (missing counts as "0"); setting it to "1" ignores the memo filter.
                var memo = data["memo"].ToObject<string>();
                if (!string.IsNullOrEmpty(memo))
                {
                    whereClauseList.Add(m => m.memo.Contains(memo));
                }
            }

            // 制单人
            if (data["operId"] != null)
            {
                var operId = data["operId"].ToObject<string>();
                if (!string.IsNullOrEmpty(operId))
                {
                    whereClauseList.Add(m => m.oper_id == operId);
                }
            }

            // 审核状态
            if (data["approved"] != null)
            {
                // Upper-casing makes the match case-insensitive: "all" adds no filter, "true"
                // keeps approve_flag "1", and any other text, "false" included, keeps every other
                // flag.
                string approved = data["approved"].ToObject<string>().ToUpper();

                // 查询全部
                if (approved == "ALL")
                {
                }
                else if (approved == "TRUE")    // 已审核
                {
                    whereClauseList.Add(x => x.approve_flag == "1");
                }
                else
                {
                    whereClauseList.Add(x => x.approve_flag != "1");
                }
            }

            //按单号\店铺名称 模糊查询：
            if ((data["searchVal"] != null) )
            {
                var sheet_no = data["searchVal"].ToObject<string>();
                if (!string.IsNullOrEmpty(sheet_no))
                {
                    // Collects the numbers of branches whose name contains the search text; ToList
                    // runs this query now, and the later Contains works on that in-memory list.
                    var lstBranchNo = (from a in entity.t_bd_branch_info
                                       where a.branch_name.Contains(sheet_no)
                                       select a.branch_no).ToList();
                    // A sheet matches if its number contains the text, its branch_no equals the
                    // text exactly, or its branch's name contained the text.
                    whereClauseList.Add(m => m.sheet_no.Contains(sheet_no) || m.branch_no == sheet_no || lstBranchNo.Contains(m.branch_no));
                }
            }

            #region 2020-10-13 权限控制，只能看到属于自己下属店铺的单据，所以在webapi层加上权限筛选

            // Operator "1001" skips all scope filtering and sees every DI sheet.
            if (CurrentOperId != "1001")
            {
                if (IsAreaLogin)
                {
                    // When AreaDcmInOut is on, an area login sees sheets whose d_branch_no starts
                    // with the current branch number; otherwise it sees sheets whose first four
                    // d_branch_no characters appear in the operator's granted branch list.
                    if (DIAS.AreaDcmInOut)
                    {
                        //限制单据处理权范围
                        whereClauseList.Add(m => m.d_branch_no.Substring(0, 4) == this.CurrentBranchNo);
                    }
                    else
                    {
                        IOperGrantService operGrantService = new OperGrantService();
                        // The grant is looked up per request from the operator, branch, area flag
                        // and area number.
                        var grant = operGrantService.GetGrantBranchForSheet(CurrentOperId, CurrentBranchNo, IsAreaLogin, CurrentAreaNo);
                        var grantBraList = grant.GrantBranchNoList();
                        whereClauseList.Add(m => grantBraList.Contains(m.d_branch_no.Substring(0, 4)));
                    }
                }
                else if (CurrentBranchNo != "0000")// 店铺查看 ，只能看到自己店铺的单据
                {
                    //限制单据处理权范围
                    whereClauseList.Add(m => m.branch_flag.Substring(0, 4) == CurrentBranchNo || (m.d_branch_no.Substring(0, 4) == CurrentBranchNo && m.approve_flag=="1"));
                }
            }
            #endregion
            //DI=临时调入单；
           whereClauseList.Add(m => m.trans_no == "DI");

         
            return whereClauseList;

            #endregion
        }

        public override List<object> GetDetailOfBarodesQty(List<DIDetailDTO> detDTOs, string isVoucher = "0")
        {
            // Delegates to the application service, passing isVoucher through unchanged.
            return DIAS.GetDetailOfBarodesQty(detDTOs, isVoucher);
        }

        public override List<DIDetailDTO> GetDetailDtoForApprove(string sheetNo)
        {
            // Approval loads the sheet's details by sheet number from the service.
            return DIAS.GetDetailDTOBySheetNo(sheetNo);
        }

        [System.Web.Http.HttpPost]
        public QueryListResponseDTO<DIOrderDTO> MQueryOrders([FromBody]JObject data)
        {
            QueryListResponseDTO<DIOrderDTO> resDTO = new QueryListResponseDTO<DIOrderDTO>();

            try
            {
                // A missing body is reported as a failed response rather than thrown.
                if (data == null)
                {
                    resDTO.success = false;
                    resDTO.message = string.Format(Message.ArgNull, "data");
                    return resDTO;
                }

                int totalCount;
                var whereList = this.CreateWhereExpression(data);

                bool asc = false;
                // The initial false is always overwritten by the out parameter.
                var orderExpr = this.CreateOrderByExpression(data, out asc);

                // The filters are built before the sort, and the base class's _sheetAS runs the
                // query; totalCount is filled but not copied into the response.
                List<DIOrderDTO> orders = _sheetAS.GetOrders(whereList, null, null, orderExpr, asc, out totalCount);
                resDTO.data.AddRange(orders);

                return resDTO;
            }
            catch (Exception ex)
            {
                // Any exception, from parsing a JSON value to the query itself, becomes a failed
                // response carrying only its message.
                resDTO.success = false;
                resDTO.message = ex.Message;
                return resDTO;
            }
        }

        /// <summary>
        /// 获取系统配置 调入单
        /// 强派调出单后自动制调入单开关	TransInBySend	int
        /// 允许制单调入                     TransInBySheet	int
        /// </summary>
        [System.Web.Http.HttpPost]
        public JObject SystemSetting()
        {
            JObject resData = new JObject();
            // Both values come from the DIAppService properties and are returned under camel-case
            // keys.
            resData.Add(new JProperty("transInBySend", this.DIAS.TransInBySend));
            resData.Add(new JProperty("transInBySheet", this.DIAS.TransInBySheet));
            return resData;
        }
    }

    #endregion
}
