/*
 * Serves state-setting codes to a grid. The keyword filter and the code_type ordering feed the
 * inherited query, and LoadData then re-sorts the returned rows numerically by code_type. Two
 * extra POST endpoints each create their own StateSetAppService, one to return the state tree and
 * one to return an item's barcode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Web.Http;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Cloth.AfterSales;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.WebApi.Cloth.AfterSales
{
    public class StateSetController : BaseInfoController<StateSetListDTO, StateSetDetailDTO, t_bd_base_code>
    {
        public StateSetController()
            : base(new StateSetAppService())
        {

        }

        /// <summary>
        /// 查询dto条件
        /// </summary>
        protected override List<Expression<Func<StateSetListDTO, bool>>> CreateQueryDTOWhereExpression(JObject data)
        {
            // Stays empty when data is null, keyword is absent, or keyword trims to nothing, so no
            // filter is applied in those cases.
            var returnValue = new List<Expression<Func<StateSetListDTO, bool>>>();
            if (data != null)
            {
                if (data["keyword"] != null)
                {
                    // A JSON null keyword becomes an empty string before trimming, so it is
                    // treated like a missing one; "  red " becomes "red".
                    string keyword = (data["keyword"].ToObject<string>() ?? string.Empty).Trim();
                    if (!string.IsNullOrEmpty(keyword))
                    {
                        // A row matches when the keyword appears as a substring of code_id,
                        // code_name or memo.
                        returnValue.Add(t => t.code_id.Contains(keyword) ||
                            t.code_name.Contains(keyword) || t.memo.Contains(keyword));
                    }
                }

            }

            return returnValue;
        }

        /// <summary>
        /// 查询dto排序
        /// </summary>
        protected override Expression<Func<StateSetListDTO, object>> CreateOrderByExpression(JObject data, out bool? asc)
        {
            Expression<Func<StateSetListDTO, object>> returnValue = null;
            // Request data is ignored here: ordering is always ascending by code_type.
            asc = true;
            returnValue = e => e.code_type;

            return returnValue;
        }

        /// <summary>
        /// 状态设置 树
        /// </summary>
        /// <returns></returns>
        [HttpPost()]
        public object GetStateSetTree()
        {

            // Uses a fresh service instance rather than the one handed to the base constructor.
            StateSetAppService ss = new StateSetAppService();
            List<StateSetTree> lstRTree = ss.GetStateSetTree();
            return lstRTree;
        }

        /// <summary>
        /// 根据商品编号获取商品条码
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost()]
        public object GetItembarcodeByItemNo([FromBody]JObject data)
        {
            if (data["itemNO"] == null)
            {
                // A missing itemNO yields an empty string instead of a lookup.
                return "";
            }
            StateSetAppService ss = new StateSetAppService();
            return ss.GetItembarcodeByItemNo(data["itemNO"].ToString().Trim());
        }

        /// <summary>
        /// 重写方法，按照编码排序
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost()]
        public override GridResponseDTO<StateSetListDTO> LoadData([FromBody] JObject data)
        {
            var returnValue = new GridResponseDTO<StateSetListDTO>();
            try
            {
                returnValue = base.LoadData(data);
                // Reorders only the rows the base call returned, comparing code_type as integers:
                // "2", "10", "9" sort to 2, 9, 10, where text order would give "10", "2", "9".
                List<StateSetListDTO> returnValue_new = returnValue.rows.ToList().OrderBy(t => int.Parse(t.code_type)).ToList();
                returnValue.rows = returnValue_new;
            }
            catch (Exception ex)
            {
                // A non-numeric code_type makes int.Parse throw; the response then keeps the base
                // result's rows in their original order but is marked failed.
                returnValue.success = false;
                returnValue.message = ex.Message;
            }

            return returnValue;
        }
    }
}
