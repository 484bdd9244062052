/*
 * Serves the mobile endpoints for PO purchase sheets, on the same pattern as MPIController but
 * bound to POAppService and the PO DTO types. MQueryOrders turns a JSON body into master-row
 * filters through CreateWhereExpression and a sort key through CreateOrderByExpression. It then
 * asks _sheetAS.GetOrders for the matching orders. The filters always include trans_no == "PO",
 * and a non-empty searchVal adds a sheet-number, supplier-number or supplier-name match.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Pur;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using EVMETOR.ESHOP5.Domain.Pur.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Web;
using System.Web.Http;


namespace EVMETOR.ESHOP5.WebApi.Phone
{
    public class MPOController : EVMETOR.ESHOP5.WebApi.Pur.PurchaseBusinessController<POMasterDTO, PODetailDTO, POOrderDTO, POItemDTO, BaseBarcodeQtyDTO, t_pm_sheet_master, t_pm_sheet_detail>
    {
        /// <summary>
        /// This is set only in the parameterless constructor, so an instance built through the
        /// POAppService constructor keeps _poSet null.
        /// </summary>
        private IPOSetting _poSet;

        public MPOController()
            : base(new POAppService())
        {
            _poSet = new POSetting();
        }

        /// <summary>
        /// This takes an existing POAppService instead of creating one; POAS later casts it back
        /// out of BaseAS.
        /// </summary>
        public MPOController(POAppService appSrv)
            : base(appSrv)
        {

        }

        protected POAppService POAS
        {
            get { return (POAppService)BaseAS; }
        }

        public override string ResetFileName(string sheetNo)
        {
            // A fixed purchase-order title label is put in front of the sheet number to form the
            // file name.
            sheetNo = "采购订单" + sheetNo;
            return sheetNo;
        }

        public override List<object> GetDetailOfBarodesQty(List<PODetailDTO> detDTOs, string isVoucher = "0")
        {
            return POAS.GetDetailOfBarodesQty(detDTOs, isVoucher);
        }

        protected override Expression<Func<POOrderDTO, object>> CreateOrderByExpression(Newtonsoft.Json.Linq.JObject data, out bool asc)
        {
            Expression<Func<POOrderDTO, object>> orderBy = null;
            string sortVal = data["sort"] != null ? data["sort"].ToObject<string>() : "";
            string orderVal = data["order"] != null ? data["order"].ToObject<string>() : "";
            // Only the exact text "asc" sorts ascending; any other value, or none, sorts
            // descending.
            asc = orderVal == "asc";

            if (!string.IsNullOrEmpty(sortVal))
            {
                switch (sortVal)
                {
                    case "sheet_no":
                        orderBy = e => e.sheet_no;
                        break;
                    case "branch_name":
                        orderBy = e => e.branch_name;
                        break;
                    case "oper_date":
                        orderBy = e => new { e.oper_date };
                        break;
                    // An unrecognised sort leaves orderBy null, and it is passed to GetOrders as
                    // is.
                    default:
                        break;
                }
            }
            return orderBy;
        }

        protected override List<Expression<Func<t_pm_sheet_master, bool>>> CreateWhereExpression(Newtonsoft.Json.Linq.JObject data)
        {
            var ExpList = base.CreateWhereExpression(data);

            var db = new EvmetorRepository();

            // This pins every query from this controller to PO sheets, on top of whatever the base
            // filters add.
            ExpList.Add(m => m.trans_no == "PO");
            //模糊查找
            if (data["searchVal"] != null)
            {
                string sheet_no = data["searchVal"].ToObject<string>();
                if (!string.IsNullOrEmpty(sheet_no))
                {
                    //查找供应商
                    var searchInfo = new
                    {
                        sheet_no = data["searchVal"].ToObject<string>()
                    };
                    // A new repository is created for each request, and the supplier query runs
                    // here, before the sheet query. It collects supcust_no of "S"-flagged
                    // suppliers whose name contains the text.
                    List<string> lstSupNo = db.t_bd_supcust_info.Where(a => a.sup_name.Contains(searchInfo.sheet_no) && a.supcust_flag == "S").Select(a => a.supcust_no).ToList();
                    // For searchVal "001", a sheet matches if its number contains 001, if its
                    // supplier number is exactly 001, or if its supplier's name contains 001.
                    ExpList.Add(m => (m.sheet_no.Contains(searchInfo.sheet_no) || m.supcust_no == searchInfo.sheet_no || lstSupNo.Contains(m.supcust_no)));
                }
            }
            return ExpList;
        }

        /// <summary>
        /// PO订单查核
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public QueryListResponseDTO<POOrderDTO> MQueryOrders([FromBody]Newtonsoft.Json.Linq.JObject data)
        {
            QueryListResponseDTO<POOrderDTO> ret = new QueryListResponseDTO<POOrderDTO>();
            try
            {
                // A missing body gets a failure message built from Message.ArgNull instead of an
                // exception.
                if (data == null)
                {
                    ret.success = false;
                    ret.message = string.Format(Message.ArgNull, "data");
                    return ret;
                }

                int totalCount;
                //查询参数
                var ExpListWhere = CreateWhereExpression(data);

                bool asc;
                //排序字段
                Expression<Func<POOrderDTO, object>> orderBy = CreateOrderByExpression(data, out asc);

                // Passes pageIndex and pageSize from the request; when they are absent or blank,
                // null is passed and all matching orders are returned.
                int? pageIndex = null;
                int? pageSize = null;
                // int.Parse throws on non-numeric text such as "x", and the catch turns that into
                // a failed response carrying the exception message.
                if (data["pageIndex"] != null && !string.IsNullOrWhiteSpace(data["pageIndex"].ToString()))
                    pageIndex = int.Parse(data["pageIndex"].ToString());
                if (data["pageSize"] != null && !string.IsNullOrWhiteSpace(data["pageSize"].ToString()))
                    pageSize = int.Parse(data["pageSize"].ToString());
                List<POOrderDTO> retList = _sheetAS.GetOrders(ExpListWhere, pageIndex, pageSize, orderBy, asc, out totalCount);

                ret.data.AddRange(retList);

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
