/*
 * Holds one row of the daily count per salesman: the salesman's id and name, the day as yyyy-mm-dd
 * text, and the nullable number of flow rows counted for that day.
 */
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptVipSaleManQueryCntDTO : BaseReportDTO
    {

        public string sale_id { get; set; }

        public string sale_name { get; set; }

		public string oper_date { get; set; }

        public int? vip_cnt { get; set; }

    }
}
