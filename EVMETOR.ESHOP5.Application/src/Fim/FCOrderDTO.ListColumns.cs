using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using System;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Fim
{
	/// <summary>
	/// One row per sheet in a sheet list. It carries display names (branch, operator, approver,
	/// supplier) instead of codes; sheet_amt and oper_date go through the project's own JSON
	/// converters.
	/// </summary>
	public partial class FCOrderDTO
	{
		/// <summary>
		/// 单据号
		/// </summary>
		public string sheet_no { get; set; }
		/// <summary>
		/// 审批标记
		/// </summary>
		public bool approved { get; set; }
		/// <summary>
		/// 店铺名称
		/// </summary>
		public string branch_name { get; set; }
		/// <summary>
		/// 操作员姓名
		/// </summary>
		public string oper_name { get; set; }
		/// <summary>
		/// 操作日期
		/// </summary>
		[JsonConverter(typeof(EvmetorDateTimeConverter))]
		public DateTime? oper_date { get; set; }
		/// <summary>
		/// 审核员姓名
		/// </summary>
		public string confirm_manName { get; set; }
		/// <summary>
		/// 备注
		/// </summary>
		public string memo { get; set; }
        /// <summary>
        /// 供应商名称
        /// </summary>
        public string sup_name { get; set; }
	}
}
