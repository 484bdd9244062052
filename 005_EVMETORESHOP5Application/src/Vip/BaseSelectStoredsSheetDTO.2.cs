using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.SqlClient;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class BaseSelectStoredsSheetDTO
    {
        public string order_status { get; set; }
        public string sheet_no { get; set; }
        public string branch_no { get; set; }
        /// <summary>
        /// In JSON, oper_date is read and written by EvmetorDateTimeConverter, so its text format
        /// is set there, not by Newtonsoft's default.
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }
        public string oper_id { get; set; }

    }
}
