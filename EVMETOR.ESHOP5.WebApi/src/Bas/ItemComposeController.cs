/*
 * Serves item-composition lookups over HTTP: one action passes an item number to a shared service,
 * the other reuses the purchase-order item grid and filters it by that service.
 */
using EVMETOR.ESHOP5.Application.Bas;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Pur;
using EVMETOR.ESHOP5.WebApi.Pur;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.WebApi.Bas {
    public class ItemComposeController : ApiController {
        private static readonly ItemComposeAppService _service = new ItemComposeAppService();

        [HttpPost, HttpGet]
        public List<object> QueryOrders(string item_no) {
            return _service.QueryOrders(item_no).ToList();
        }

        public virtual GridResponseDTO<POItemDTO> LoadSelectItems([FromBody]JObject data) {
            // Overwrites any branchNo the caller sent before delegating.
            data["branchNo"] = "0000";

            GridResponseDTO<POItemDTO> response = new POController().LoadSelectItems(data);
            IEnumerable<string> item_nos = _service.QueryItems(response.rows.Select(x => x.item_no).ToArray());
            // Drops grid rows whose item number the service did not return.
            response.rows = response.rows.Where(x => item_nos.Contains(x.item_no)).ToList();
            return response;
        }
    }
}
