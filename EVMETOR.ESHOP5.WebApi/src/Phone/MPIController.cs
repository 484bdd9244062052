/*
 * Serves the mobile endpoints for PI purchase sheets on top of the shared purchase controller.
 * MQueryOrders reads a JSON body and passes it to CreateWhereExpression for master-row filters and
 * to CreateOrderByExpression for a DTO sort key. It then hands both, with optional paging, to
 * _sheetAS.GetOrders. Service calls go through PIAS, which casts the base class's BaseAS back to
 * PIAppService.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Pur;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using EVMETOR.ESHOP5.WebApi;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Web;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Phone
{
    public class MPIController : EVMETOR.ESHOP5.WebApi.Pur.PurchaseBusinessController<PIMasterDTO, PIDetailDTO, PIOrderDTO, PIItemDTO, BaseBarcodeQtyDTO, t_pm_sheet_master, t_pm_sheet_detail>
    {
        public MPIController()
            : base(new PIAppService())
        { }

        /// <summary>
        /// This cast works only because the constructor gives the base a PIAppService; any other
        /// service in BaseAS would make it throw InvalidCastException.
        /// </summary>
        protected PIAppService PIAS
        {
            get { return (PIAppService)BaseAS; }
        }

        protected override Expression<Func<PIOrderDTO, object>> CreateOrderByExpression(Newtonsoft.Json.Linq.JObject data, out bool asc)
        {
            Expression<Func<PIOrderDTO, object>> orderBy = null;
            string sortVal = data["sort"] != null ? data["sort"].ToObject<string>() : "";
            string orderVal = data["order"] != null ? data["order"].ToObject<string>() : "";
            // asc is true only for the exact lowercase text "asc"; "ASC", "desc" or a missing
            // order all give descending.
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
                    // An unknown or empty sort name leaves orderBy null, and that null goes on to
                    // GetOrders unchanged.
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

            // This is added after the base filters, so every query here is limited to rows whose
            // trans_no is "PI", whatever the request says.
            ExpList.Add(m => m.trans_no == "PI");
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
                    // The supplier lookup runs at once. Rows flagged "S" whose sup_name contains
                    // the text give their supcust_no, and ToList turns them into an in-memory list
                    // that the next filter tests with Contains.
                    List<string> lstSupNo = db.t_bd_supcust_info.Where(a => a.sup_name.Contains(searchInfo.sheet_no) && a.supcust_flag == "S").Select(a => a.supcust_no).ToList();
                    // One text matches three ways. For "ABC", a sheet matches if its sheet_no
                    // contains ABC, if its supcust_no is exactly ABC, or if it comes from a
                    // supplier found by name above.
                    ExpList.Add(m => (m.sheet_no.Contains(searchInfo.sheet_no) || m.supcust_no == searchInfo.sheet_no || lstSupNo.Contains(m.supcust_no)));
                }
            }
            return ExpList;
        }

        public override List<object> GetDetailOfBarodesQty(List<PIDetailDTO> detDTOs, string isVoucher = "0")
        {
            return PIAS.GetDetailOfBarodesQty(detDTOs, isVoucher);
        }

        public override List<PIDetailDTO> GetDetailDtoForApprove(string sheetNo)
        {
            return PIAS.GetDetailDTOBySheetNo(sheetNo);
        }

        /// <summary>
        /// PI订单查核
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public QueryListResponseDTO<PIOrderDTO> MQueryOrders([FromBody]Newtonsoft.Json.Linq.JObject data)
        {
            QueryListResponseDTO<PIOrderDTO> ret = new QueryListResponseDTO<PIOrderDTO>();
            try
            {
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
                Expression<Func<PIOrderDTO, object>> orderBy = CreateOrderByExpression(data, out asc);

                int? pageIndex = null;
                int? pageSize = null;

                if (data["pageIndex"] != null && !string.IsNullOrWhiteSpace(data["pageIndex"].ToString()))
                {
                    // int.Parse throws on text like "2a", and the catch below turns that into
                    // success = false with the parse error's message.
                    pageIndex = int.Parse(data["pageIndex"].ToString());
                }

                if (data["pageSize"] != null && !string.IsNullOrWhiteSpace(data["pageSize"].ToString()))
                {
                    pageSize = int.Parse(data["pageSize"].ToString());
                }
                List<PIOrderDTO> retList = _sheetAS.GetOrders(ExpListWhere, pageIndex, pageSize, orderBy, asc, out totalCount);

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

        /// <summary>
        /// 获取是否允收外来容器
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public SupOutCheckDTO GetSupOutCheckFlag(string id)
        {
            SupOutCheckDTO dto = new SupOutCheckDTO();

            dto = PIAS.GetSupOutCheckFlag(id);
            return dto;
        }

        /// <summary>
        /// 覆盖单据名称
        /// </summary>
        /// <param name="sheetNo"></param>
        /// <returns></returns>
        public override string ResetFileName(string sheetNo)
        {
            // A fixed document-title label is put in front of the sheet number; for example,
            // PI0001 becomes that label followed by PI0001.
            sheetNo = "采购收货单" + sheetNo;
            return sheetNo;
        }
    }
}
