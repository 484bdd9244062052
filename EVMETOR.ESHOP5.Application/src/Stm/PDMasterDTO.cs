/*
 * Defines a data-transfer object that extends BaseBusinessMasterDTO with flat, settable fields for
 * a branch, an ordering person, two separate approval stages, one item with quantity and price, a
 * validity date and an audit status. It holds no logic. Its JSON form comes from Newtonsoft, with
 * one date handled by a custom converter.
 */
using System;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public class PDMasterDTO : BaseBusinessMasterDTO
    {
        /// <summary>
        /// Nullable, so a missing value stays null rather than becoming false; callers must treat
        /// null separately.
        /// </summary>
        public bool? isStop { get; set; } 
        public string branch_no {get; set; }
        public string branch_name { get; set; } 
        public string order_man {get; set; }
        public string order_manName { get; set; } 
        /// <summary>
        /// The "other" and "area" approval stages follow the same pattern: a flag, a person code,
        /// that person's name and a date.
        /// </summary>
        public string other_appr_flag {get; set; } 
        public string other_appr_man {get; set; }
        public string other_appr_manName { get; set; }
        /// <summary>
        /// These dates carry no converter attribute, so Newtonsoft's default date format applies to
        /// them, unlike start_time.
        /// </summary>
        public Nullable<System.DateTime> other_appr_date {get; set; } 
        public string area_appr_flag {get; set; } 
        public string area_appr_man {get; set; }
        public string area_appr_manName { get; set; }
        public string check_cls { get; set; } 
        public Nullable<System.DateTime> area_appr_date {get; set; } 
        public Nullable<System.DateTime> valid_date {get; set; }  
        public string db_no {get; set; }  
        public string item_no {get; set; } 
        /// <summary>
        /// Both are nullable decimals; nothing here derives one from the other.
        /// </summary>
        public Nullable<decimal> qty {get; set; } 
        public Nullable<decimal> price {get; set; }  
        public string oper_range {get; set; } 
        public string audit_status { get; set; } 
 
        /// <summary>
        /// Serialised through EvmetorDateTimeConverter instead of Newtonsoft's default date
        /// handling, so the JSON date format depends on that converter.
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public Nullable<DateTime> start_time { get; set; } 
    }
}
