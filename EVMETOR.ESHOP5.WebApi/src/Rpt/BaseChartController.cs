/*
 * A generic base for chart endpoints. It keeps a typed chart service next to the service stored by
 * BaseController, and its Query action forwards the request body together with the caller's
 * operator, branch, trade type, area login flag and area. It also adds a query day range to the
 * system settings. Subclasses choose the chart DTO type and supply the service.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Rpt;
using EVMETOR.ESHOP5.Common;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Rpt
{
    public class BaseChartController<TCharDTO> : BaseController where TCharDTO : BaseChartDTO
    {
        private BaseChartAppService<TCharDTO> _charSrv = null;

        protected BaseChartAppService<TCharDTO> CharSrv
        {
            get
            {
                return this._charSrv;
            }
        }

        /// <summary>
        /// The same service object goes to the base and to _charSrv, so CharSrv and the base's
        /// service are one instance.
        /// </summary>
        public BaseChartController(BaseChartAppService<TCharDTO> charSrv)
            : base(charSrv)
        {
            this._charSrv = charSrv;
        }

        [HttpPost]
        public virtual QueryListResponseDTO<TCharDTO> Query([FromBody]JObject data)
        {
            var response = new QueryListResponseDTO<TCharDTO>();
            try
            {
                if (data == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "data");
                    return response;
                }

                // chartTime stays null on every call from this action, so the service never
                // receives an explicit chart time from here.
                DateTime? chartTime = null;

                var queryParam = CreateDic(data);

                var dtos = this.CharSrv.Query(queryParam, CurrentOperId, CurrentBranchNo, CurrentBranchTradeType, IsAreaLogin, CurrentAreaNo, chartTime);

                if (dtos != null)
                {
                    response.data = dtos;
                }
                return response;
            }
            catch (Exception ex)
            {
                response.success = false;
                response.message = ex.Message;
                return response;
            }
        }

        /// <summary>
        /// Maps each top-level body property to its JToken value; a null body gives an empty
        /// dictionary.
        /// </summary>
        protected Dictionary<string, JToken> CreateDic(JObject data)
        {
            var param = new Dictionary<string, JToken>();
            if (data == null)
            {
                return param;
            }
            foreach (var item in data.Properties())
            {
                param.Add(item.Name, item.Value);
            }
            return param;
        }

        /// <summary>
        /// Adds queryDayRange from a newly created ChartVipSaleRateAnalysisAppService rather than
        /// from CharSrv, so every subclass reports that service's range unless it overrides this
        /// method.
        /// </summary>
        protected override void BuildSystemSetting(JObject setting)
        {
            var _lssrv = new ChartVipSaleRateAnalysisAppService();
            setting.Add(new JProperty("queryDayRange", _lssrv.QueryDayRange));
        }
    }
}
