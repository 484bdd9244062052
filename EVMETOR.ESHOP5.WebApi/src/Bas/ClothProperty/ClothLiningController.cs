/*
 * Builds list-query filters for lining codes from the JSON body: a trimmed keyword adds one
 * substring match on lining id, name or operator name, while a missing, null or blank keyword
 * yields an empty list.
 */
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Application.Bas.ClothProperty;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Web.Http;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.WebApi.Bas.ClothProperty
{
    /// <summary>
    /// 里料编码Controller
    /// </summary>
    public class ClothLiningController : BaseInfoController<ClothLiningListDTO, ClothLiningDetailDTO, t_bd_lining_code>
    {
        public ClothLiningController() : base(new ClothLiningAppService()) { }

        protected override List<Expression<Func<ClothLiningListDTO, bool>>> CreateQueryDTOWhereExpression(JObject data)
        {
            // Entity-level filters are not overridden here, so they come from the base controller
            // unchanged.
            var expList = new List<Expression<Func<ClothLiningListDTO, bool>>>();

            //空格模糊搜索
            if (data != null && data["keyword"] != null)
            {
                var keyword = (data["keyword"].ToObject<string>() ?? string.Empty).Trim();
                if (!string.IsNullOrEmpty(keyword))
                {
                    expList.Add(t => t.lining_id.Contains(keyword) || t.lining_name.Contains(keyword) || t.oper_name.Contains(keyword));
                }
            }

            return expList;
        }
    }
}
