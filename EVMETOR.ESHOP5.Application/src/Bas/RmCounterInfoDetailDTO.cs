/*
 * Holds the editable counter fields, which CreateEntity in RmCounterInfoAppService copies one to
 * one into a t_rm_counter entity.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Common.Extensions;
using EVMETOR.ESHOP5.Entity;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.Bas
{
    public class RmCounterInfoDetailDTO : BaseEntityDTO
    {
        public string counter_id { get; set; }

        public string counter_name { get; set; }

        /// <summary>
        /// Kept as text; RmCounterInfoDTO parses the same kind of value as an ESaleStatus name or
        /// number.
        /// </summary>
        public string sale_status { get; set; }

        public string memo { get; set; }

    }
}
