using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Fim
{
    /// <summary>
    /// 支公司已核销款项核套明细
    /// </summary>
    public class RptBranchFundsQueryAlreadyCollectionDetailDTO : BaseReportDTO
    {
        /// <summary>
        /// 单位代码
        /// </summary>
        public string branch_no { get; set; }

        /// <summary>
        /// 单位名称
        /// </summary>
        public string branch_name { get; set; }

        /// <summary>
        /// 单据单号
        /// </summary>
        public string sheet_no { get; set; }

        /// <summary>
        /// 单据金额
        /// </summary>
        public decimal? sheet_amt { get; set; }

        /// <summary>
        /// 业务日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? work_date { get; set; }

        /// <summary>
        /// 操作员
        /// </summary>
        public string confirm_man { get; set; }
    }
}
