using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;

namespace EVMETOR.ESHOP5.Application.Fim
{
	/// <summary>
	/// Header of a PB sheet. sup_no is stored as supcust_no on t_fm_charge_master.
	/// </summary>
	public class PBMasterDTO : BaseSheetMasterDTO
	{
        /// <summary>
        /// 是否已审核（“手机APP端需要使用”）  True:已审核 false:未审核 
        /// </summary>
        public bool isApproved { get; set; }

        /// <summary>
        /// 审核标志：已审核，未审核，走审批流的时候正在审核中
        /// </summary>
        public string approve_flag { get; set; }

       
        public int? inout_flag { get; set; }
        public string sup_no { get; set; }
		public string sup_name { get; set; }
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string confirm_man { get; set; }
        public string confirm_manName { get; set; }
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? work_date { get; set; }
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? pay_date { get; set; }
        /// <summary>
        /// 审核状态
        /// </summary>
        public string audit_status { get; set; }
        /// <summary>
        /// Copied on create and on edit. It is one of the header fields an edit writes back.
        /// </summary>
        public string file_name { get; set; }
	}
}
