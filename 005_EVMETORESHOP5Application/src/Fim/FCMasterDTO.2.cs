using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using System;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Fim
{
	/// <summary>
	/// Header of an FC sheet. isApproved and approve_flag are separate properties, so a caller
	/// setting one must set the other itself.
	/// </summary>
	public class FCMasterDTO : BaseSheetMasterDTO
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
		/// <summary>
		/// Dates use the project's EvmetorDateTimeConverter in JSON, not the default Newtonsoft
		/// format.
		/// </summary>
		[JsonConverter(typeof(EvmetorDateTimeConverter))]
		public DateTime? work_date { get; set; }
		[JsonConverter(typeof(EvmetorDateTimeConverter))]
		public DateTime? pay_date { get; set; }
		/// <summary>
		/// 审核状态
		/// </summary>
		public string audit_status { get; set; }
	}
}
