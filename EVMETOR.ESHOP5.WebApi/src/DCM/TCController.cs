/*
 * Web API controller for sheets kept as t_im_sheet_master rows with trans_no "TC", built on the
 * generic business controller. It builds price-completed detail rows for requested item numbers,
 * limits list queries to TC sheets and optionally one branch, and maps a sort column name to an
 * ordering expression. It also adds a query day range and the current try stock to the client
 * settings, and supplies a default grid for detail export.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.DCM;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.DCM
{
    public class TCController : BaseBusinessController<TCMasterDTO, TCDetailDTO, TCOrderDTO, TCItemDTO,
        BaseBarcodeQtyDTO, t_im_sheet_master, t_im_sheet_detail>
    {
        public TCController()
            : base(new TCAppService())
        {

        }
        /// <summary>
        /// The cast relies on BaseAS being the TCAppService handed to the base constructor.
        /// </summary>
        protected TCAppService TCAS
        {
            get
            {
                return (TCAppService)this.BaseAS;
            }
        }

        protected override List<TCDetailDTO> CompleteItemsValidPriceInfo(string branchNo, string curOperId,
            string curBranchNo, Dictionary<string, object> queryParams, List<string> itemNos)
        {
            List<TCDetailDTO> retDTO = new List<TCDetailDTO>();
            // Each item number becomes a detail holding only item_no, so duplicate numbers give
            // duplicate rows; any price data comes from CompletePriceInfo changing these same
            // objects, which are then returned.
            itemNos.ForEach(p => retDTO.Add(new TCDetailDTO { item_no = p }));
            this.TCAS.CompletePriceInfo(retDTO, branchNo, queryParams, curOperId, curBranchNo);
            return retDTO;
        }

        protected override List<Expression<Func<t_im_sheet_master, bool>>> CreateWhereExpression(JObject data)
        {
            List<Expression<Func<t_im_sheet_master, bool>>> whereExpList = base.CreateWhereExpression(data);
            // Base filters are kept and rows with any other trans_no are excluded.
            whereExpList.Add(m => m.trans_no == "TC");
            if (data["branchNo"] != null)
            {
                string branchNo = data["branchNo"].ToObject<string>();
                // A missing or empty branchNo leaves every branch in the result.
                if (!string.IsNullOrEmpty(branchNo))
                {
                    whereExpList.Add(m => m.branch_no == branchNo);
                }
            }
            return whereExpList;
        }

        protected override Expression<Func<TCOrderDTO, object>> CreateOrderByExpression(JObject data, out bool asc)
        {
            Expression<Func<TCOrderDTO, object>> orderbyExp = null;
            string sort = data["sort"] != null ? data["sort"].ToObject<string>() : "";
            string order = data["order"] != null ? data["order"].ToObject<string>() : "";
            // Any order value other than exactly "asc", such as "ASC" or none, sorts descending.
            asc = (order == "asc");
            if (!string.IsNullOrEmpty(sort))
            {
                switch (sort)
                {
                    case "sheet_no":
                        orderbyExp = e => e.sheet_no;
                        break;
                    case "approved":
                        orderbyExp = e => new { e.approved };
                        break;
                    case "branch_no":
                        orderbyExp = e => e.branch_no;
                        break;
                    case "branch_name":
                        orderbyExp = e => e.branch_name;
                        break;
                    case "oper_date":
                        orderbyExp = e => new { e.oper_date };
                        break;
                    case "sheet_amt":
                        orderbyExp = e => new { e.sheet_amt };
                        break;
                    // An unknown sort name, like an empty one, returns null and leaves ordering to
                    // the caller.
                    default:
                        break;
                }
            }
            return orderbyExp;
        }

        protected override void BuildSubOrderSystemSetting(JObject setting)
        {
            // The stock is looked up from the current branch, trade type, area login, area and
            // operator of the session.
            BranchDTO tStock = this.TCAS.GetCurrentTryStock(
                    this.CurrentBranchNo, this.CurrentBranchTradeType, this.IsAreaLogin, this.CurrentAreaNo, this.CurrentOperId);
            base.BuildSubOrderSystemSetting(setting);
            // JObject.Add throws if the base already added a property with the same name, so these
            // keys must differ from the base ones.
            setting.Add(new JProperty("queryDayRange", this.TCAS.QueryDayRange));
            setting.Add(new JProperty("currentTryStockNo", tStock.id));
            setting.Add(new JProperty("currentTryStockName", tStock.name));
        }

        /// <summary>
        /// 下載明細 EXCEL 檔
        /// </summary>
        [HttpPost]
        public override ExportResponseDTO ExportDetail([FromBody]JObject data)
        {
            // Only a missing key gets the TC grid; a value sent by the client, even a JSON null,
            // is kept.
            if (data["gridFlag"] == null)
            {
                data.Add("gridFlag", "TCGrid");
            }
            return base.ExportDetail(data);
        }
    }
}
