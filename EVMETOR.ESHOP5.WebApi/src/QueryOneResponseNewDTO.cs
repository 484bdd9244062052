/*
 * A single-value response extended with a free-text attachment and an EmobileRecordDTO record. The
 * record is a flat property bag. Its Oper_date is the only member with a custom JSON converter, so
 * every other property uses default serialization.
 */
using System;
using System.Net.Http;
using System.Web.Http;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.WebApi
{
    /// <summary>
    /// 查询通知附加信息响应
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class QueryOneResponseNewDTO<T> : BaseResponseDTO
    {
        public T data { get; set; }
        public int count { get; set; }
        public string AttachInfo { get; set; }
        /// <summary>
        /// Not initialised here, so it stays null unless a caller sets it.
        /// </summary>
        public EmobileRecordDTO emobileRecordDTO { get; set; }
    }

    /// <summary>
    /// A plain record with no constructor or logic. When unset, its int properties are 0, its
    /// strings are null and Oper_date is DateTime.MinValue.
    /// </summary>
    public class EmobileRecordDTO
    {
        //
        // 摘要:
        //     流水到单号
        public int Flow_id { get; set; }

        //
        // 摘要:
        //     iPad操作类型 销售单api（xsapi)，退货单api（thapi），
        public string Product_type { get; set; }

        //
        // 摘要:
        //     Add表示添加； Edit表示编辑； Void表示作废；
        public string Oper_type { get; set; }

        //
        // 摘要:
        //     单号
        public string Lock_key { get; set; }

        //
        // 摘要:
        //     客户ID
        public int ClientNumber { get; set; }

        //
        // 摘要:
        //     店对老客户,单位对老客户--add,赠送老客户--add
        public string Customer { get; set; }

        //
        // 摘要:
        //     区域
        public string Area { get; set; }

        //
        // 摘要:
        //     经手人
        public string Agent { get; set; }

        //
        // 摘要:
        //     门店ID
        public int BranchNumber { get; set; }

        //
        // 摘要:
        //     操作员
        public string Oper_id { get; set; }

        //
        // 摘要:
        //     角色（null:个人销售，branch：门店，enterprise：单位）
        public string Role_id { get; set; }

        //
        // 摘要:
        //     最后一次操作时间
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime Oper_date { get; set; }
    }
}
