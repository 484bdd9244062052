using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;

namespace EVMETOR.ESHOP5.Application.Fim
{
	/// <summary>
	/// Header of a PB sheet. sup_no is stored as supcust_no on t_fm_charge_master.
	/// </summary>
	public partial class PBMasterDTO : BaseSheetMasterDTO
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
