/*
 * Carries header data for a sheet on top of BaseBusinessMasterDTO, with branch identity, a start
 * date and several string flags and lists. Only start_date has custom serialisation, and every
 * other member is a plain auto-property.
 */
using System;
using System.Web;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Infrastructure;
using System.Linq.Expressions;
using Newtonsoft.Json;
using System.Data.Entity;
namespace EVMETOR.ESHOP5.Application.Bas
{
    public class PXMasterDTO : BaseBusinessMasterDTO
    {
        /// <summary>
        /// branch_list is a single string, so any list it holds is encoded in the text rather than
        /// a collection.
        /// </summary>
        public string branch_list
        {
            set;
            get;
        }

        public string branch_no { get; set; }

        public string branch_area { get; set; }

        /// <summary>
        /// Serialised through EvmetorDateTimeYMDConverter rather than the default format, while
        /// PXOrderDTO.oper_date uses EvmetorDateTimeConverter.
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
        public DateTime? start_date { get; set; }

        public string branch_name { get; set; }

        public string price_list { get; set; }

        /// <summary>
        /// show_date is a string separate from start_date, so it does not pass through the date
        /// converter.
        /// </summary>
        public string show_date { get; set; }

        public string import_flag { get; set; }

        public string audit_status { get; set; }
    }
}
