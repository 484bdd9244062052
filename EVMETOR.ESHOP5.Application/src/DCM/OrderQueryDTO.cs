/*
 * Defines the row shapes for the transfer-in, transfer-out and delivery order lists, which
 * Json.NET serialises. Amount fields go through EvmetorDecimalConverter and oper_date through
 * EvmetorDateTimeConverter, while other fields use default handling. The three types share their
 * first eleven fields in the same order, from sheet_no through memo.
 */
using System;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.DCM
{
    /// <summary>
    /// Row of the transfer-in order list. sheet_amt is shown only under a price right; see
    /// TIQueryGridColumnCtrl.
    /// </summary>
    public class TIOrderDTO
    {
        public string sheet_no { get; set; }
        public bool approved { get; set; }
        public string branch_name { get; set; }
        public string d_branch_name { get; set; }
        public string sup_name { get; set; }
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sheet_amt { get; set; }
        public String oper_name { get; set; }
        /// <summary>
        /// oper_date uses the full date-time converter, not the EvmetorDateTimeYMDConverter that
        /// the detail lines use for their dates.
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }
        public string order_status { get; set; }
        public String confirm_manName { get; set; }
        public string memo { get; set; }
    }

    /// <summary>
    /// Row of the transfer-out order list. It has every field of TIOrderDTO, plus create_operid and
    /// create_opername at the end.
    /// </summary>
    public class TOOrderDTO
    {
        public string sheet_no { get; set; }
        public bool approved { get; set; }
        public string branch_name { get; set; }
        public string d_branch_name { get; set; }
        public string sup_name { get; set; }
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sheet_amt { get; set; }
        public String oper_name { get; set; }
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }
        public string order_status { get; set; }
        public String confirm_manName { get; set; }
        public string memo { get; set; }
        public string create_operid { get; set; }
        public string create_opername { get; set; }
    }
    /// <summary>
    /// Row of the delivery order list. It adds check_flag, audit_status and the retail sale_amt to
    /// the transfer list fields.
    /// </summary>
    public class DOOrderDTO
    {
        public string sheet_no { get; set; }
        public bool approved { get; set; }
        public string branch_name { get; set; }
        public string d_branch_name { get; set; }
        public string sup_name { get; set; }
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sheet_amt { get; set; }
        public String oper_name { get; set; }
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }
        public string order_status { get; set; }
        public String confirm_manName { get; set; }
        public string memo { get; set; }

        /// <summary>
        /// check_flag and audit_status are plain strings with no converter, so they serialise with
        /// default handling.
        /// </summary>
        public string check_flag { get; set; }
        public string audit_status { get; set; }
        /// <summary>
        /// sale_amt is a second nullable amount beside sheet_amt and uses the same decimal
        /// converter.
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sale_amt { get; set; }
    }
}
