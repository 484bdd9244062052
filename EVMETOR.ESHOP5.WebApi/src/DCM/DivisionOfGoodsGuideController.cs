/*
 * Serves the goods-transfer guide screen by forwarding order queries and transfer-sheet
 * regeneration to DivisionOfGoodsGuideAppService, reached through the AppService property.
 * QueryOrders turns the request body into a dictionary and returns whatever the service builds.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.DCM;
using EVMETOR.ESHOP5.Common;
using System;
using System.Collections.Generic;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.DCM
{
    /// <summary>
    /// 调货指导
    /// </summary>
    public class DivisionOfGoodsGuideController : BaseController
    {
        public DivisionOfGoodsGuideController()
            : base(new DivisionOfGoodsGuideAppService())
        { }


        /// <summary>
        /// Recovers the service passed to the base constructor; the cast yields null if BaseAS
        /// holds another type.
        /// </summary>
        DivisionOfGoodsGuideAppService AppService
        {
            get
            {
                return this.BaseAS as DivisionOfGoodsGuideAppService;
            }

        }

        /// <summary>
        /// Copies the top-level properties of the body into a dictionary keyed by name. A null body
        /// gives an empty dictionary, and JObject property names are unique, so Add meets no
        /// duplicates.
        /// </summary>
        protected Dictionary<string, JToken> CreateDic(JObject data)
        {
            Dictionary<string, JToken> ods = new Dictionary<string, JToken>();

            if (data == null)
            {
                return ods;
            }

            foreach (JProperty jo in data.Properties())
            {
                ods.Add(jo.Name, jo.Value);
            }

            return ods;
        }

        /// <summary>
        /// 查询订货单
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public virtual object QueryOrders([FromBody]JObject data)
        {

            try
            {
                int? rows = data["rows"] == null ? default(int?) : data["rows"].ToObject<int?>();
                int? page = data["page"] == null ? default(int?) : data["page"].ToObject<int?>();
                bool loadAll = data["loadAll"] != null ? data["loadAll"].ToObject<bool>() : false;


                rows = loadAll ? default(int?) : rows;
                page = loadAll ? default(int?) : page;

                Dictionary<string, JToken> ods = CreateDic(data);



                // The service gets the full property dictionary together with the current
                // operator, branch and branch trade type. Errors are logged and returned as
                // success false with the message.
                object obj = this.AppService.QueryOrderDetails(ods, CurrentOperId, CurrentBranchNo, CurrentBranchTradeType);

                return obj;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);

                return new { success = false, message = ex.Message };
            }
        }

        /// <summary>
        /// 重新生成调货单
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public object TransferSheet([FromBody]JObject data)
        {
            // The "data" property is read as the list of orders. The current branch, stock and
            // operator go with it, and the service result is returned as is.
            List<DivisionOfGoodsOrderDTO> orders = data["data"].ToObject<List<DivisionOfGoodsOrderDTO>>();

            var obj = this.AppService.TransferSheet(CurrentBranchNo, CurrentStockNo, CurrentOperId, orders);

            return obj;
        }
    }
}
