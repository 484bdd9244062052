/*
 * Builds LINQ filter expressions for age-group queries from the JSON request body, on top of the
 * generic base info controller. For list DTO queries, a trimmed age_id gives an exact match and a
 * trimmed keyword matches by substring on id, name or operator name. The entity query keeps the
 * base class's filters and appends the same exact age_id match. Missing, null or blank values add
 * no filter.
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
    /// 年龄段Controller
    /// </summary>
    public class AgeGroupController : BaseInfoController<AgeGroupDTO, AgeGroupDTO, t_bd_age_group>
    {
        public AgeGroupController() : base(new AgeGroupAppService()) { }

        protected override List<Expression<Func<AgeGroupDTO, bool>>> CreateQueryDTOWhereExpression(JObject data)
        {
            var expList = new List<Expression<Func<AgeGroupDTO, bool>>>();
            // A JSON null converts to a null string and the ?? stops Trim from failing, so null
            // and whitespace-only values are both skipped.
            if (data != null && data["age_id"] != null)
            {
                var ageId = (data["age_id"].ToObject<string>() ?? string.Empty).Trim();
                if (!string.IsNullOrEmpty(ageId))
                {
                    expList.Add(t => t.age_id == ageId);
                }
            }

            //空格模糊搜索
            if (data != null && data["keyword"] != null)
            {
                var keyword = (data["keyword"].ToObject<string>() ?? string.Empty).Trim();
                if (!string.IsNullOrEmpty(keyword))
                {
                    expList.Add(t => t.age_id.Contains(keyword) || t.age_name.Contains(keyword) || t.oper_name.Contains(keyword));
                }
            }

            return expList;
        }
        protected override List<Expression<Func<t_bd_age_group, bool>>> CreateQueryEntityWhereExpression(JObject data)
        {
            // Starting from the base list keeps its entity filters in force; the age_id condition
            // is added to them.
            var expList = base.CreateQueryEntityWhereExpression(data);
            if (data != null && data["age_id"] != null)
            {
                var ageId = (data["age_id"].ToObject<string>() ?? string.Empty).Trim();
                if (!string.IsNullOrEmpty(ageId))
                {
                    expList.Add(t => t.age_id == ageId);
                }
            }
            return expList;
        }
    }
}
