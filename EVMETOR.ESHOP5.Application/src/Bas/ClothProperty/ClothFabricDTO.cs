/*
 * Carries fabric-code data for the service: a detail DTO for one record and a list DTO for rows.
 * Both have the same fields, including the operator's id, the joined operator name and the time of
 * the last operation.
 */
using System;
using EVMETOR.ESHOP5.Application.Core;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Bas.ClothProperty
{
    /// <summary>
    /// 面料编号详情DTO对象
    /// </summary>
    public class ClothFabricDetailDTO : BaseEntityDTO
    {
        public string fabric_id { get; set; }
        public string fabric_name { get; set; }
        public string memo { get; set; }
        public string oper_id { get; set; }
        public string oper_name { get; set; }
        public DateTime oper_date { get; set; }
    }

    /// <summary>
    /// 面料编号列表DTO对象
    /// </summary>
    public class ClothFabricListDTO : BaseEntityDTO
    {
        public string fabric_id { get; set; }
        public string fabric_name { get; set; }
        public string memo { get; set; }
        public string oper_id { get; set; }
        public string oper_name { get; set; }
        /// <summary>
        /// Only the list DTO formats oper_date through EvmetorDateTimeConverter. The detail DTO's
        /// oper_date has no such attribute.
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime oper_date { get; set; }
    }
}
