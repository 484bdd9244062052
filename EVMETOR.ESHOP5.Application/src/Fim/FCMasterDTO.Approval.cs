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
	public partial class FCMasterDTO : BaseSheetMasterDTO
	{
        /// <summary>
        /// 审核标志：已审核，未审核，走审批流的时候正在审核中
        /// </summary>
        public string approve_flag { get; set; }

		/// <summary>
		/// 审核状态
		/// </summary>
		public string audit_status { get; set; }
	}
}
