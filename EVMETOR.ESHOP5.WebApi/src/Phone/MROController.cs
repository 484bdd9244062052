/*
 * Lists and looks up purchase return sheets (trans_no "RO") for phone clients. Filter and sort
 * expressions are built from fields of the posted JSON, and MQueryOrders passes them with optional
 * paging to _sheetAS.GetOrders. Detail and batch lookups are handed to the ROAppService instance
 * given to the base constructor.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Pur;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Phone
{
    /// <summary>
    /// 返厂退货(MRO)单控制器
    /// </summary>
    public class MROController : Pur.PurchaseBusinessController<
           ROMasterDTO, RODetailDTO, ROOrderDTO, ROItemDTO, Application.Core.BaseBarcodeQtyDTO, t_pm_sheet_master, t_pm_sheet_detail>
    {
        public MROController()
            : base(new ROAppService())
        {
        }

        /// <summary>
        /// Casts BaseAS to ROAppService, so it throws InvalidCastException if BaseAS holds any
        /// other type.
        /// </summary>
        protected ROAppService ROAS
        {
            get
            {
                return (ROAppService)BaseAS;
            }
        }

        /// <summary>
        /// 创建排序表达式
        /// </summary>
        /// <param name="data">json数据对象</param>
        /// <param name="asc">是否升序</param>
        /// <returns>排序表达式</returns>
        protected override Expression<Func<ROOrderDTO, object>> CreateOrderByExpression(JObject data, out bool asc)
        {
            Expression<Func<ROOrderDTO, object>> ex = null;

            // A missing "sort" or "order" field becomes an empty string rather than null, so the
            // checks below never see null.
            string propName = data["sort"] != null ? data["sort"].ToObject<string>() : "";
            string type = data["order"] != null ? data["order"].ToObject<string>() : "";
            // Only the exact lowercase value "asc" sets ascending; "ASC", "desc" or a missing
            // field all give false.
            asc = (type == "asc");

            // An empty or unrecognised sort name leaves ex null, and null is returned as the
            // ordering expression.
            if (!string.IsNullOrEmpty(propName))
            {
                switch (propName)
                {
                    case "sheet_no":
                        ex = e => e.sheet_no;
                        break;
                    case "branch_name":
                        ex = e => e.branch_name;
                        break;
                    case "oper_date":
                        ex = e => new { e.oper_date };
                        break;
                }
            }
            return ex;
        }
         
        /// <summary>
        /// 创建查询的条件表达式
        /// </summary>
        /// <param name="data">json数据对象</param>
        /// <returns>条件表达式</returns>
        protected override List<Expression<Func<t_pm_sheet_master, bool>>> CreateWhereExpression(JObject data)
        {
            // Starts from the base conditions and appends to them, so every condition in the list
            // is kept alongside the RO filter.
            List<Expression<Func<t_pm_sheet_master, bool>>> whereExp = base.CreateWhereExpression(data);

            EvmetorRepository evmetorRepository = new EvmetorRepository();

            whereExp.Add(m => m.trans_no == "RO");

            // Without a non-empty "searchVal", only the base conditions and the RO filter apply.
            if (data["searchVal"] != null)
            {
                var sheetNo = data["searchVal"].ToObject<string>();

                if (!string.IsNullOrEmpty(sheetNo))
                {
                    // ToList runs the supplier query at once, limited to rows flagged "S", so the
                    // filter below checks sheets against a list of supplier numbers already in
                    // memory.
                    var lstSupNo = evmetorRepository.t_bd_supcust_info
                        .Where(a => a.sup_name.Contains(sheetNo) && a.supcust_flag == "S")
                        .Select(a => a.supcust_no).ToList();
                    // One search text matches three ways: for "AB", a sheet matches if its
                    // sheet_no contains "AB", its supcust_no equals "AB", or its supplier's
                    // sup_name contains "AB".
                    whereExp.Add(m => m.sheet_no.Contains(sheetNo) || m.supcust_no == sheetNo || lstSupNo.Contains(m.supcust_no));
                } 
            }
            return whereExp;
        }

        /// <summary>
        /// 获取明细商品的批次(退货)
        /// </summary>
        /// <param name="detDTOs">明细</param>
        /// <param name="isVoucher">是否按凭证追溯</param>
        /// <returns>符合退货的批次集合</returns>
        public override List<object> GetDetailOfBarodesQty(List<RODetailDTO> detDTOs, string isVoucher = "0")
        {
            return ROAS.GetDetailOfBarodesQty(detDTOs, isVoucher);
        }

        public override List<RODetailDTO> GetDetailDtoForApprove(string sheetNo)
        {
            return ROAS.GetDetailDTOBySheetNo(sheetNo);
        }

        [System.Web.Http.HttpPost]
        public QueryListResponseDTO<ROOrderDTO> MQueryOrders([FromBody]JObject data)
        {
            // Failures are reported through success and message on the result rather than as HTTP
            // errors.
            QueryListResponseDTO<ROOrderDTO> result = new QueryListResponseDTO<ROOrderDTO>();
            try
            {
                if (data == null)
                {
                    result.success = false;
                    result.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "data");
                    return result;
                }
                int total;

                var whereExp = CreateWhereExpression(data);
                bool isOrderByAscending;
                var orderByExp = CreateOrderByExpression(data, out isOrderByAscending);

                int? pageIndex = null;
                int? pageSize = null;
                // A paging value is parsed only when present and not blank; a non-numeric value
                // makes int.Parse throw, and the catch below turns that into the message.
                if (!(data["pageIndex"] == null || string.IsNullOrWhiteSpace(data["pageIndex"].ToString())))
                    pageIndex = int.Parse(data["pageIndex"].ToString());
                if (!(data["pageSize"] == null || string.IsNullOrWhiteSpace(data["pageSize"].ToString())))
                    pageSize = int.Parse(data["pageSize"].ToString());

                // When pageIndex or pageSize stays null, that null is passed on to GetOrders as it
                // is.
                var dtos = _sheetAS.GetOrders(whereExp, pageIndex, pageSize, orderByExp, isOrderByAscending, out total);

                result.data.AddRange(dtos);

                return result;
            }
            catch (Exception ex)
            {
                result.success = false;
                result.message = ex.Message;
                return result;
            }
        }

        public override string ResetFileName(string sheetNo)
        {
            // Adds a fixed prefix to the sheet number, so "RO0001" becomes "采购退货单RO0001".
            sheetNo = "采购退货单" + sheetNo;
            return sheetNo;
        }

    }
}
