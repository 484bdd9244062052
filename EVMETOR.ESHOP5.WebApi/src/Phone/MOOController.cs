/*
 * Serves the phone endpoints for sheets whose trans_no is "OO". MQueryOrders reads paging values
 * from the JSON body, builds filters with CreateWhereExpression and a sort key with
 * CreateOrderByExpression, then asks the shared _sheetAS service for one page of orders.
 * ApproveSheet loads one master and its details by sheet number and hands them to the OOAppService
 * that the base class holds and OOAS exposes. Each endpoint catches every exception and returns it
 * as a failed response carrying the exception message, so callers get a response object instead of
 * an HTTP error.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Stm;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Phone
{
    /// <summary>
    /// 移动端报价单控制器
    /// </summary>
    public class MOOController : BaseFSBusinessController<OOMasterDTO, OODetailDTO, OOOrderDTO, OOItemDTO, BaseBarcodeQtyDTO, t_im_sheet_master, t_im_sheet_detail>
    {
        /// <summary>
        /// Casts the service given to the base constructor back to OOAppService. The cast holds
        /// because the only constructor passes an OOAppService; any other type in BaseAS would make
        /// this getter throw InvalidCastException.
        /// </summary>
        protected OOAppService OOAS
        {
            get { return (OOAppService)BaseAS; }
        }

        public MOOController() : base(new OOAppService())
        {
        }

        /// <summary>
        /// 移动端特有：查询
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public QueryListResponseDTO<OOOrderDTO> MQueryOrders([FromBody]JObject data)
        {
            // Only the failure paths set success explicitly, so a successful return relies on the
            // DTO's initial success value.
            QueryListResponseDTO<OOOrderDTO> reseponse = new QueryListResponseDTO<OOOrderDTO>();
            try
            {
                if (data == null)
                {
                    reseponse.success = false;
                    reseponse.message = string.Format(Message.ArgNull, "data");
                    return reseponse;
                }

                // Both values stay null when the key is missing or holds only whitespace, and null
                // paging is passed on to GetOrders. Non-numeric text such as "abc" makes int.Parse
                // throw FormatException, which the catch below turns into a failed response.
                int? pageIndex = null;
                int? pageSize = null;
                if (data["pageIndex"] != null && !string.IsNullOrWhiteSpace(data["pageIndex"].ToString()))
                {
                    pageIndex = int.Parse(data["pageIndex"].ToString());
                }
                if (data["pageSize"] != null && !string.IsNullOrWhiteSpace(data["pageSize"].ToString()))
                {
                    pageSize = int.Parse(data["pageSize"].ToString());
                }

                // The base conditions plus the "OO" and approval filters, all expressed against
                // t_im_sheet_master.
                var where = CreateWhereExpression(data);
                bool asc;
                // A null sort key is passed on unchanged when the client sends no sort or an
                // unknown one.
                var orderBy = CreateOrderByExpression(data, out asc);

                int recordCount;
                // GetOrders fills recordCount, but this method returns only the current page's
                // rows in data.
                List<OOOrderDTO> dtos = _sheetAS.GetOrders(where, pageIndex, pageSize, orderBy, asc, out recordCount);
                reseponse.data.AddRange(dtos);
                return reseponse;
            }
            catch (Exception ex)
            {
                reseponse.success = false;
                reseponse.message = ex.Message;
                return reseponse;
            }
        }

        /// <summary>
        /// 查询条件
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        protected override List<Expression<Func<t_im_sheet_master, bool>>> CreateWhereExpression(JObject data)
        {
            // Starts from the base class's conditions and appends to that list, so every base
            // filter still applies.
            var where = base.CreateWhereExpression(data);

            var svr = new EvmetorRepository();
            where.Add(m => m.trans_no == "OO");

            // The value is upper-cased before matching, so "true", "True" and "TRUE" all keep only
            // approve_flag "1". "ALL" and any unmatched value, such as "yes", add no approval
            // filter.
            if (data["approved"] != null)
            {
                var approved = data["approved"].ToObject<string>().ToUpper();
                switch (approved)
                {
                    case "ALL": break;
                    case "TRUE":
                        where.Add(x => x.approve_flag == "1");
                        break;
                    case "FALSE":
                        where.Add(x => x.approve_flag != "1");
                        break;
                }
            }

            // The search text is trimmed before testing and matching. An empty or whitespace-only
            // value adds no filter; "  0012 " keeps sheets whose sheet_no contains "0012".
            if (data["searchVal"] != null)
            {
                var checkNo = data["searchVal"].ToObject<string>();
                if (!string.IsNullOrEmpty(checkNo.Trim()))
                {
                    where.Add(m => m.sheet_no.Contains(checkNo.Trim()));
                }
            }

            return where;
        }

        /// <summary>
        /// 排序条件
        /// </summary>
        /// <param name="data"></param>
        /// <param name="asc"></param>
        /// <returns></returns>
        protected override Expression<Func<OOOrderDTO, object>> CreateOrderByExpression(JObject data, out bool asc)
        {
            Expression<Func<OOOrderDTO, object>> orderBy = null;
            // A missing sort or order becomes an empty string. Only an exact lowercase "asc" gives
            // ascending order, so "ASC" or a missing order sorts descending.
            var sort = data["sort"] != null ? data["sort"].ToObject<string>() : "";
            var order = data["order"] != null ? data["order"].ToObject<string>() : "";
            asc = order == "asc";
            // Only the five listed column names pick a key; an empty or unknown name returns null.
            if (!string.IsNullOrEmpty(sort))
            {
                switch (sort)
                {
                    case "sheet_no":
                        orderBy = e => e.sheet_no;
                        break;
                    case "approved":
                        orderBy = e => e.approved;
                        break;
                    case "branch_name":
                        orderBy = e => e.branch_name;
                        break;
                    case "oper_date":
                        orderBy = e => e.oper_date;
                        break;
                    case "sheet_amt":
                        orderBy = e => e.sheet_amt;
                        break;
                }
            }
            return orderBy;
        }

        /// <summary>
        /// 移动端特有：查询类别的数量
        /// </summary>
        /// <param name="detDTOs"></param>
        /// <param name="isVoucher">true表示获取零售数量，false表示获取包括零售数量在内的所有数量</param>
        /// <returns></returns>
        public override List<object> GetDetailOfBarodesQty(List<OODetailDTO> detDTOs, string isVoucher = "0")
        {
            // Passes the detail rows and flag straight to OOAS; no extra work happens here.
            return OOAS.GetDetailOfBarodesQty(detDTOs, isVoucher);
        }

        /// <summary>
        /// 审核单据
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public override ApproveResponseDTO<OOMasterDTO> ApproveSheet([FromBody]JObject data)
        {
            // Validates the body, loads the sheet, runs approval, and reports either the approved
            // master or the service's message and focus hint.
            ApproveResponseDTO<OOMasterDTO> reseponse = new ApproveResponseDTO<OOMasterDTO>();
            try
            {
                if (data == null)
                {
                    reseponse.success = false;
                    reseponse.message = string.Format(Message.ArgNull, "data");
                    return reseponse;
                }

                // Without sheetno the request fails before any loading, and the message names the
                // missing field.
                if (data["sheetno"] == null)
                {
                    reseponse.success = false;
                    reseponse.message = string.Format(Message.ArgNull, "sheetno");
                    return reseponse;
                }

                string msg = "";
                var sheetNo = data["sheetno"].ToString();
                // The service receives this instance during approval. It is copied to the response
                // only on failure, and only when key is set and field is non-empty.
                FocusHelper focus = new ESHOP5.Domain.Core.FocusHelper();

                // The master and its details are loaded before approval. GetDetails takes a list,
                // so the single number is wrapped in one.
                var master = _sheetAS.GetMaster(sheetNo);
                List<string> sheetNos = new List<string>();
                sheetNos.Add(sheetNo);
                var details = _sheetAS.GetDetails(sheetNos);
                // msg is passed by ref, so the service can supply text for both outcomes; on
                // success it is still returned in message.
                var masterInfo = OOAS.ApproveSheet(master, details, CurrentOperId, CurrentOperName, CurrentBranchNo, CurrentBranchName, ref msg, focus);

                // A null master means approval did not go through, and the service's msg becomes
                // the failure message.
                if (masterInfo == null)
                {
                    if (focus.key != null && !string.IsNullOrEmpty(focus.field))
                    {
                        reseponse.focus = focus;
                    }
                    reseponse.success = false;
                    reseponse.message = msg;
                    return reseponse;
                }

                reseponse.master = masterInfo;
                reseponse.message = msg;
                return reseponse;
            }
            catch (Exception ex)
            {
                reseponse.success = false;
                reseponse.message = ex.Message;
                return reseponse;
            }
        }
    }
}
