/*
 * Exposes HTTP endpoints for counter records on top of the generic info controller, which receives
 * an RmCounterInfoAppService at construction. The two overrides turn a JSON request body into
 * filter expressions. One filters the DTO shape by an exact counter id plus a keyword, which is
 * read either as a sale-status description or as a substring. The other adds the same counter id
 * filter to the base entity filters. GetFeatureSet returns the counter tree built by a fresh app
 * service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Web;
using System.Web.Http;
using Newtonsoft.Json.Linq;

using EVMETOR.ESHOP5.Application.Bas;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common.Extensions;

namespace EVMETOR.ESHOP5.WebApi.Bas
{
    public class RmCounterInfoController : BaseInfoController<RmCounterInfoDTO, RmCounterInfoDetailDTO, t_rm_counter>
    {
        public RmCounterInfoController() : base(new RmCounterInfoAppService()) { }

        protected override List<Expression<Func<RmCounterInfoDTO, bool>>> CreateQueryDTOWhereExpression(JObject data)
        {
            var whereContions = new List<Expression<Func<RmCounterInfoDTO, bool>>>();

            // A missing or blank counter_id adds no condition, so the query is unfiltered on this
            // field.
            if (data != null && data["counter_id"] != null)
            {
                var counterId = data["counter_id"].ToObject<string>().Trim();
                if (!string.IsNullOrEmpty(counterId))
                {
                    whereContions.Add(t => t.counter_id == counterId);
                }
            }

            if (data != null && data["keyword"] != null)
            {
                var keyVal = (data["keyword"].ToObject<string>() ?? string.Empty).Trim();
                // A keyword equal to a sale-status description is swapped for that enum's integer
                // as text, because sale_status is compared as a numeric string; for example, the
                // 允许销售 description becomes its int value.
                if (keyVal == ESaleStatus.允许销售.GetDescription())
                {
                    keyVal = ((int)ESaleStatus.允许销售).ToString();
                    // The lambda captures keyVal after the reassignment above, so it compares
                    // against the numeric text and not the description.
                    whereContions.Add(t => t.sale_status == keyVal);
                }
                else if (keyVal == ESaleStatus.禁止销售.GetDescription())
                {
                    keyVal = ((int)ESaleStatus.禁止销售).ToString();
                    whereContions.Add(t => t.sale_status == keyVal);
                }
                else if (!string.IsNullOrEmpty(keyVal))
                {
                    // Any other non-blank keyword matches as a substring of id, name or status; an
                    // empty keyword adds nothing.
                    whereContions.Add(t => t.counter_id.Contains(keyVal) || t.counter_name.Contains(keyVal) || t.sale_status.Contains(keyVal));
                }
            }

            return whereContions;
        }

        protected override List<Expression<Func<t_rm_counter, bool>>> CreateQueryEntityWhereExpression(JObject data)
        {
            // Starting from the base list keeps any conditions it builds, and the counter id
            // filter is appended to them.
            List<Expression<Func<t_rm_counter, bool>>> whereContions = base.CreateQueryEntityWhereExpression(data);

            if (data != null && data["counter_id"] != null)
            {
                var counterId = data["counter_id"].ToObject<string>().Trim();
                if (!string.IsNullOrEmpty(counterId))
                {
                    whereContions.Add(t => t.counter_id == counterId);
                }
            }
            return whereContions;
        }

        [HttpPost]
        public QueryOneResponseDTO<RmCounterInfoDTO> ValidRmCounterInfo([FromBody]JObject data)
        {
            QueryOneResponseDTO<RmCounterInfoDTO> res = new QueryOneResponseDTO<RmCounterInfoDTO>();
            try
            {
                if (data == null)
                {
                    res.success = false;
                    res.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "data");
                    return res;
                }
             
                return res;
            }
            catch (Exception ex)
            {
                res.success = false;
                res.message = ex.Message;
                return res;
            }
        }

        [HttpPost]
        public object GetFeatureSet()
        {
            // A new service instance is made here instead of reusing the one passed to the base.
            RmCounterInfoAppService appService = new RmCounterInfoAppService();
            List<RmCounterInfoTree> counterTree = appService.GetCounterTree();
            object res = counterTree;
            return res;
        }
    }
}
