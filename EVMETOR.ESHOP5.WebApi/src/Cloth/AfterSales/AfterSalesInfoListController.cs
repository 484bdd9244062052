/*
 * Serves the after-sales record list on top of the generic info controller, typed with its list
 * DTO, detail DTO and entity. It overrides two filter builders: one over the DTO that uses
 * substring matches, and one over the entity that extends the base conditions with an exact flow
 * number match. A separate action returns sale flow rows for a given flow number.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Cloth.AfterSales;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Web.Http;
using EVMETOR.ESHOP5.Entity;


namespace EVMETOR.ESHOP5.WebApi.Cloth.AfterSales
{
    public class AfterSalesInfoListController : BaseInfoController<AfterSalesInfoListDTO, AfterSalesInfoListDetailDTO, t_rm_as_info>
    {
        /// <summary>
        /// A static instance shared by all requests and used only by QuerySaleflowByNo; the base
        /// class gets its own new service from the constructor.
        /// </summary>
        private static readonly AfterSalesInfoListAppService _service = new AfterSalesInfoListAppService();

        public AfterSalesInfoListController():base(new AfterSalesInfoListAppService()) { }

        #region 查询
        /// <summary>
        /// Three optional keys, each trimmed and, if non-empty, matched as a substring on the DTO.
        /// </summary>
        protected override List<Expression<Func<AfterSalesInfoListDTO, bool>>> CreateQueryDTOWhereExpression(JObject data)
        {
            var whereExpression = new List<Expression<Func<AfterSalesInfoListDTO, bool>>>();
            if (data != null && data["flow_no"] != null)
            {
                var flow_no = data["flow_no"].ToObject<string>().Trim();
                if (!string.IsNullOrEmpty(flow_no))
                {
                    whereExpression.Add(t => t.flow_no.Contains(flow_no));
                }
            }

            if (data != null && data["code_id"] != null)
            {
                var code_id = data["code_id"].ToObject<string>().Trim();
                // A code_id of "-1" is treated like a blank value and adds no filter.
                if (!string.IsNullOrEmpty(code_id) && code_id!="-1")
                {
                    whereExpression.Add(t => t.code_id.Contains(code_id));
                }
            }

            if (data != null && data["item_no"] != null)
            {
                var item_no = data["item_no"].ToObject<string>().Trim();
                if (!string.IsNullOrEmpty(item_no))
                {
                    whereExpression.Add(t => t.item_no.Contains(item_no));
                }
            }

             

            return whereExpression;
        }
        protected override List<Expression<Func<t_rm_as_info, bool>>> CreateQueryEntityWhereExpression(JObject data)
        {
            // Starts from the base conditions and appends to them. flow_no must match exactly
            // here, unlike the substring match in the DTO builder, so "A1" finds A1 but not A10.
            var whereExpression = base.CreateQueryEntityWhereExpression(data);

            if (data != null && data["flow_no"] != null)
            {
                var flow_no = data["flow_no"].ToObject<string>().Trim();
                if (!string.IsNullOrEmpty(flow_no))
                {
                    whereExpression.Add(t => t.flow_no == flow_no);
                }
            }

            return whereExpression;
        }
        #endregion


        [HttpPost]
        public List<Object> QuerySaleflowByNo([FromBody]JObject data)
        {
            // flow_no is taken as the token's text, and the result is returned as a plain object
            // list, so Web API serialises each row by its runtime type.
            var flow_no = data["flow_no"].ToString();
            var list = _service.QuerySaleflowByNo(flow_no);
            return list.ToList<Object>();
        }
    }
}
