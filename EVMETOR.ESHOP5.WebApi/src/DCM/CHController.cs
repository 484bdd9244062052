/*
 * Web API controller for reviewing wholesale shipments sent from headquarters, built on a generic
 * sheet controller base that is given a CHAppService at construction. It customises the base's
 * item pricing, sorting and filtering hooks so that lists only hold master records with trans_no
 * "CH", optionally narrowed by sending branch. It also adds a paged lookup of source sheets and an
 * endpoint that compares a review sheet with its source sheet. Approval runs the same comparison
 * first and hands over to the base approval only when the quantities match.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.DCM;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.DCM
{
    /// <summary>总部批发发货复核
    /// </summary>
    public class CHController : BaseFSBusinessController<CHMasterDTO, CHDetailDTO, CHOrderDTO, CHItemDTO, BaseBarcodeQtyDTO, t_im_sheet_master, t_im_sheet_detail>
    {
        /// <summary>
        /// The base stores this service as BaseAS, which the CHAS property below casts back to its
        /// concrete type.
        /// </summary>
        public CHController() : base(new CHAppService())
        {

        }

        protected CHAppService CHAS
        {
            get
            {
                // The cast holds only because the constructor always passes a CHAppService.
                return (CHAppService)this.BaseAS;
            }
        }
        /// <summary>
        /// The service fills in price information on the DTOs it is given. One DTO is built per
        /// item number, in input order, so duplicate item numbers give duplicate rows.
        /// </summary>
        protected override List<CHDetailDTO> CompleteItemsValidPriceInfo(string branchNo, string curOperId, string curBranchNo, Dictionary<string, object> queryParams, List<string> itemNos)
        {
            // With an empty itemNos list the service is still called and an empty list comes back.
            var retDTO = new List<CHDetailDTO>();
            itemNos.ForEach(p => { retDTO.Add(new CHDetailDTO { item_no = p }); });
            CHAS.CompletePriceInfo(retDTO, branchNo, queryParams, curOperId, curBranchNo);
            return retDTO;
        }

        protected override Expression<Func<CHOrderDTO, object>> CreateOrderByExpression(JObject data, out bool asc)
        {
            Expression<Func<CHOrderDTO, object>> orderField = null;
            var order_fld = data["sort"] != null ? data["sort"].ToObject<string>() : "";
            var order_type = data["order"] != null ? data["order"].ToObject<string>() : "";
            // Sorting is ascending only when "order" is exactly "asc". A missing, empty or any
            // other value sorts descending.
            asc = order_type == "asc";
            // A missing or empty "sort" leaves orderField null.
            if (!string.IsNullOrEmpty(order_fld))
            {
                // Any sort key not listed here also returns null. String fields are returned
                // directly, while approved, oper_date and sheet_amt are wrapped in an anonymous
                // object.
                switch (order_fld as string)
                {
                    case "sheet_no":
                        orderField = e => e.sheet_no;
                        break;
                    case "approved":
                        orderField = e => new { e.approved };
                        break;
                    case "branch_name":
                        orderField = e => e.branch_name;
                        break;
                    case "oper_date":
                        orderField = e => new { e.oper_date };
                        break;
                    case "sheet_amt":
                        orderField = e => new { e.sheet_amt };
                        break;
                }

            }

            return orderField;
        }

        protected override List<Expression<Func<t_im_sheet_master, bool>>> CreateWhereExpression(JObject data)
        {
            // Starts from the base class's conditions, then adds the sheet type and an optional
            // sending-branch filter.
            List<Expression<Func<t_im_sheet_master, bool>>> exps = base.CreateWhereExpression(data);
            //单据类型
            exps.Add(e => e.trans_no == "CH");

            // The branch filter is added only when sendBranchNo is present and non-empty.
            if (data["sendBranchNo"] != null)
            {
                var branchNo = data["sendBranchNo"].ToObject<string>();
                if (!string.IsNullOrEmpty(branchNo))
                {
                    if (branchNo.Length > 4)
                    {
                        // Branch numbers longer than four characters are trimmed, then matched
                        // against the start of the stored branch_no. Only shorter input reaches
                        // the else branch.
                        exps.Add(e => e.branch_no.StartsWith(branchNo.Trim()));
                    }
                    else
                    {
                        // This branch only runs for input of one to four characters, which is
                        // matched against the start of the stored branch_no.
                        exps.Add(e => e.branch_no.StartsWith(branchNo));
                    }

                }
            }
            return exps;
        }
        /// <summary>根据关键字分页查询配货单 分页
        /// </summary> 
        /// <param name="data">rows, page, query 关键字(单号/日期/机构名称)</param>
        /// <returns></returns>
        [HttpPost]
        public GridResponseDTO<object> QuerySheetNoList([FromBody]JObject data)
        {
            var ret = new GridResponseDTO<object>();
            try
            {
                // The data, "rows" and "page" checks only test whether a key is missing. A key
                // that is present but holds JSON null passes the check, and rows or page then
                // becomes a null int? that is handed on to the service.
                if (data == null)
                {
                    ret.success = false;
                    ret.message = string.Format(Message.ArgNull, "data");
                    return ret;
                }
                if (data["rows"] == null)
                {
                    ret.success = false;
                    ret.message = string.Format(Message.ArgNull, "rows");
                    return ret;
                }
                if (data["page"] == null)
                {
                    ret.success = false;
                    ret.message = string.Format(Message.ArgNull, "page");
                    return ret;
                }
                int? rows = data["rows"].ToObject<int?>();
                int? page = data["page"].ToObject<int?>();
                string query = data["query"] == null ? "" : data["query"].ToObject<string>();
                // Dashes are removed from the keyword before searching, so "A-B" is searched as
                // "AB".
                query = query.Replace("-", "");
                string sheetType = data["sheetType"] == null ? "" : data["sheetType"].ToObject<string>();
                int total;
                // Source sheets are always looked up with the fixed type "DO". The current branch,
                // trade type and area-login state come from the base controller.
                var ds = CHAS.QuerySheetNoList("DO", CurrentBranchNo, CurrentBranchTradeType, query, page, rows, out total, IsAreaLogin, CurrentAreaNo);

                // When the service returns null or no rows, rows stays empty, but total is still
                // copied from the service.
                if (ds != null && ds.Count > 0)
                {
                    ret.rows.AddRange(ds);
                }
                ret.total = total;
                return ret;
            }
            catch (Exception ex)
            {
                ret.success = false;
                ret.message = ex.Message;
                return ret;
            }

        }

        /// <summary>审核
        /// </summary>
        public override ApproveResponseDTO<CHMasterDTO> ApproveSheet(JObject data)
        {
           
            string msg = string.Empty;
            
            var retDto = new ApproveResponseDTO<CHMasterDTO>();
            if (data == null)
            {
                retDto.success = false;
                retDto.message = string.Format(Message.ArgNull, "data");
                return retDto;
            }
            if (data["master"] == null)
            {
                retDto.success = false;
                retDto.message = string.Format(Message.ArgNull, "master");
                return retDto;
            }
            if (data["details"] == null)
            {
                retDto.success = false;
                retDto.message = string.Format(Message.ArgNull, "details");
                return retDto;
            }
            var sheetNo = string.Empty;
            var dto = data["master"].ToObject<CHMasterDTO>();
            var dtl = data["details"].ToObject<List<CHDetailDTO>>();
            retDto.master = dto;
            sheetNo = dto.sheet_no;
            
            // The two-argument ContrastSheet checks the stored quantities of this review sheet
            // against its source sheet before anything is approved.
            bool boolRet = CHAS.ContrastSheet(sheetNo, ref msg);
            if (!boolRet)
            {
                // Any message from the comparison is replaced. Placeholder {0} is the review sheet
                // number and {1} is the source (voucher) number.
                msg = string.Format("原单号{1}中的商品出库数量与复核单{0}中的数量存在差异，不能审核！<br/><br/>具体信息请点击单据页面\"<b>差异对比</b>\"按钮查看。", sheetNo, dto.voucher_no);
                retDto.success = false;
                retDto.message = msg;
                return retDto;
            }
            // The unchanged request is passed to the base approval only after the comparison
            // succeeds.
            return base.ApproveSheet(data);
        }

        /// <summary>复核单对比
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public CHContrastResponseDTO ContrastSheet([FromBody]JObject data)
        {
            var ret = new CHContrastResponseDTO();
            try
            {
                if (data == null)
                {
                    ret.success = false;
                    ret.message = string.Format(Message.ArgNull, "data");
                    return ret;
                }
                if (data["voucher_no"] == null)
                {
                    ret.success = false;
                    ret.message = string.Format(Message.ArgNull, "voucher_no");
                    return ret;
                }
                if (data["sheet_no"] == null)
                {
                    ret.success = false;
                    ret.message = string.Format(Message.ArgNull, "sheet_no");
                    return ret;
                }
                string msg = "";
                FocusHelper myFocus = new FocusHelper();

                // Both numbers are read with ToString on the JSON token after the presence checks
                // above.
                string sheetNo = data["sheet_no"].ToString();
                string vouchelr_no = data["voucher_no"].ToString();

                // The service reports failure by returning null and fills msg and myFocus by
                // reference.
                var reponseRet = CHAS.ContrastSheet(sheetNo, vouchelr_no, CurrentOperId, CurrentOperName, CurrentBranchNo, CurrentBranchName, ref msg, myFocus);
                if (reponseRet == null)
                {
                    // Focus information goes back to the client only when the service set both a
                    // key and a non-empty field.
                    if (myFocus.key != null && !string.IsNullOrEmpty(myFocus.field))
                    {
                        ret.focus = myFocus;
                    }
                    ret.success = false;
                    ret.message = msg;

                    return ret;
                }
                // On success the service's response object replaces the one built here, and the
                // service message is copied onto it.
                ret = reponseRet;
                ret.message = msg;
                return ret;
            }
            catch (Exception ex)
            {
                ret.success = false;
                ret.message = ex.Message;
                return ret;
            }
        }
    }
}
