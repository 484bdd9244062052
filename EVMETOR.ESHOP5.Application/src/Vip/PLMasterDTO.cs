/*
 * Holds a plan's header data: its name, start and end dates, stop flag and stop date, and an
 * isStop text. The start and end dates are serialised with EvmetorDateTimeYMDConverter, while
 * stop_date uses EvmetorDateTimeConverter.
 */
using System;

using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Vip
{
    [Serializable]
    public class PLMasterDTO : BaseBusinessMasterDTO
    {
        public string plan_name { get; set; }
        [JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
        public DateTime? start_date { get; set; }
        [JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
        public DateTime? end_date { get; set; }
        public string stop_flag { get; set; }
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? stop_date { get; set; }
        public string isStop { get; set; }
    }
}
