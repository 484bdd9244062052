/*
 * Manages system variable records keyed by sys_var_id, along with the page feature settings. The
 * same exact sys_var_id filter is added to both the DTO and entity query lists that the inherited
 * base controller consumes, and the entity list starts from the base's own conditions. Feature
 * settings are read and saved through a separate SysSystemAppService held in a field. Exceptions
 * raised inside each endpoint's try block are reported through the response's success and message
 * instead of propagating.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Web.Http;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Cloth.Feature;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.WebApi.Cloth.Feature
{
    public class SysSystemController : BaseInfoController<SysSystemDTO, SysSystemDTO, t_sys_system>
    {
        /// <summary>
        /// Separate instance from the one passed to the base constructor; only GetFeatureSet and
        /// SaveFeatureSet use it.
        /// </summary>
        SysSystemAppService sysSystemAppService = new SysSystemAppService();
        public SysSystemController() : base(new SysSystemAppService())
        {

        }

        /// <summary>
        /// Dto查询条件表达式树
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        protected override List<Expression<Func<SysSystemDTO, bool>>> CreateQueryDTOWhereExpression(JObject data)
        {
            // Stays empty unless sys_var_id is present and non-blank after trimming; a match must
            // be exact, not a substring.
            var returnValue = new List<Expression<Func<SysSystemDTO, bool>>>();
            if (data != null && data["sys_var_id"] != null)
            {
                string sys_var_id_query = data["sys_var_id"].ToObject<string>().Trim();
                if (!string.IsNullOrEmpty(sys_var_id_query))
                {
                    returnValue.Add(t => t.sys_var_id == sys_var_id_query);
                }
            }
            return returnValue;

        }

        /// <summary>
        /// Entity查询条件表达式树
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        protected override List<Expression<Func<t_sys_system, bool>>> CreateQueryEntityWhereExpression(JObject data)
        {
            // Builds on the base entity conditions rather than replacing them, then appends the
            // same sys_var_id test used for the DTO query.
            var returnValue = base.CreateQueryEntityWhereExpression(data);
            if (data != null && data["sys_var_id"] != null)
            {
                string sys_var_id_query = data["sys_var_id"].ToObject<string>().Trim();
                if (!string.IsNullOrEmpty(sys_var_id_query))
                {
                    returnValue.Add(t => t.sys_var_id == sys_var_id_query);
                }
            }
            return returnValue;
        }


        [HttpPost()]
        public QueryOneResponseDTO<SysSystemDTO> ValidClothPriceFeature([FromBody] JObject data)
        {
            // Checks only that data and sys_var_id are present; each missing one sets success
            // false and a Message.ArgNull message naming it.
            QueryOneResponseDTO<SysSystemDTO> returnValue = new QueryOneResponseDTO<SysSystemDTO>();

            try
            {
                if (data == null)
                {
                    returnValue.success = false;
                    returnValue.message = string.Format(Message.ArgNull, "data");
                    return returnValue;
                }

                if (data["sys_var_id"] == null)
                {
                    returnValue.success = false;
                    returnValue.message = string.Format(Message.ArgNull, "sys_var_id");
                    return returnValue;
                }
                return returnValue;
            }
            catch (Exception ex)
            {
                returnValue.success = false;
                returnValue.message = ex.Message;
                return returnValue;
            }
        }

        [HttpPost()]
        public QueryOneResponseDTO<PageFeatureSetDTO> GetFeatureSet (
            [FromBody]JObject data)
        {
            QueryOneResponseDTO<PageFeatureSetDTO> returnValue = new QueryOneResponseDTO<PageFeatureSetDTO>();
            try
            {
                // Success is set before the service call; if GetPageFeatureDTO throws, the catch
                // resets it to false.
                returnValue.success = true;
                returnValue.data = sysSystemAppService.GetPageFeatureDTO();
            }
            catch (Exception ex)
            {
                returnValue.success = false;
                returnValue.message = ex.Message;
                return returnValue;
            }
            return returnValue;
        }

        [HttpPost()]
        public InsertResponseDTO<SysSystemDTO> SaveFeatureSet(
            [FromBody]JObject data)

        {
            InsertResponseDTO<SysSystemDTO> returnValue = new InsertResponseDTO<SysSystemDTO>();
            // The request body is mapped onto PageFeatureSetDTO by matching property names.
            PageFeatureSetDTO dto = data.ToObject<PageFeatureSetDTO>();
            try
            {
                // A false result from AnalysisPageFeatureSet is turned into an exception, so the
                // single catch block writes the failure message.
                bool r = sysSystemAppService.AnalysisPageFeatureSet(dto);
                if (r == true)
                {
                    returnValue.success = true;
                }
                else
                {
                    throw new Exception("保存出现异常");
                }
                
            }
            catch (Exception ex)
            {
                returnValue.success = false;
                returnValue.message = ex.Message;
            }
            return returnValue;

        }
    }
}
