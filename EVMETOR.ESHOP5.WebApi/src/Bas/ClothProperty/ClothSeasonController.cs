/*
 * Serves season-code records through the generic base info controller, which is built with a
 * ClothSeasonAppService and uses the two filter-building overrides here. Both overrides read a
 * JSON request body and turn season_id into LINQ expressions. The DTO override also turns keyword
 * into a filter. Each filter is added only when its trimmed value is non-empty. ValidClothSeason
 * checks only that the body and its season_id field are present, and returns an error response
 * when either is missing.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Application.Bas;
using EVMETOR.ESHOP5.Application.Bas.ClothProperty;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System.Data.Entity;
using EVMETOR.ISHOP4;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ISHOP4.WEBSERVICE;


namespace EVMETOR.ESHOP5.WebApi.Bas.ClothProperty
{
    public class ClothSeasonController : BaseInfoController<ClothSeasonDTO, ClothSeasonDetailDTO, t_bd_season_code>
    {
        private GridCommonAppService _gridAS;
        private SysSettingService _sys;
        public ClothSeasonController()
            : base(new EVMETOR.ESHOP5.Application.Bas.ClothProperty.ClothSeasonAppService())
        {
            _gridAS = new GridCommonAppService();
            _sys = new SysSettingService();
        }

        /// <summary>
        /// Starts from an empty list rather than the base list, so only the filters built here
        /// apply to DTO queries; a null body returns an empty list.
        /// </summary>
        protected override List<Expression<Func<ClothSeasonDTO, bool>>> CreateQueryDTOWhereExpression(JObject data)
        {
            List<Expression<Func<ClothSeasonDTO, bool>>> whereExpressionList = new List<Expression<Func<ClothSeasonDTO, bool>>>();
            if (data != null && data["season_id"] != null)
            {
                string season_id = data["season_id"].ToObject<string>().Trim();
                if (!string.IsNullOrEmpty(season_id))
                {
                    whereExpressionList.Add(t => t.season_id == season_id);
                }
            }

            if (data !=null && data["keyword"] != null)
            {
                // The null-coalesce turns a JSON null keyword into an empty string, which then
                // adds no filter; {"keyword":"  "} likewise trims to "" and is ignored.
                string keyword = (data["keyword"].ToObject<string>() ?? string.Empty).Trim();
                if (!string.IsNullOrEmpty(keyword))
                {
                    // A single expression covers three columns, so a row matches when the keyword
                    // appears in its season id, season name or operator name; "spr" matches a row
                    // whose season_name is "spring".
                    whereExpressionList.Add(t => t.season_id.Contains(keyword) || t.season_name.Contains(keyword) || t.oper_name.Contains(keyword));
                }
            }
            return whereExpressionList;
        }

        protected override List<Expression<Func<t_bd_season_code, bool>>> CreateQueryEntityWhereExpression(JObject data)
        {
            // Unlike the DTO override, this one extends the filters the base controller already
            // builds for entities, then appends the exact season_id match.
            List<Expression<Func<t_bd_season_code, bool>>> whereExpressionList = base.CreateQueryEntityWhereExpression(data);
            if (data != null && data["season_id"] != null)
            {
                string season_id = data["season_id"].ToObject<string>().Trim();
                if (!string.IsNullOrEmpty(season_id))
                {
                    whereExpressionList.Add(t => t.season_id == season_id);
                }
            }
            return whereExpressionList;
        }


        [HttpPost]
        public QueryOneResponseDTO<ClothSeasonDTO> ValidClothSeason([FromBody]JObject data)
        {
            var response = new QueryOneResponseDTO<ClothSeasonDTO>();
            try
            {
                // Each missing-input case returns early with success false and a message from
                // Message.ArgNull naming the absent field.
                if (data == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "data");
                    return response;
                }
                if (data["season_id"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "season_id");
                    return response;
                }

                return response;
            }
            catch (Exception ex)
            {
                // Any exception becomes a failed response that carries the exception text instead
                // of propagating to the caller.
                response.success = false;
                response.message = ex.Message;
                return response;
            }
        }

    }
}
