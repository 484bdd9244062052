/*
 * Exposes t_vip_init_member_type records through BaseInfoController and replaces the export
 * action. The replacement builds a sort order and a free-text filter from the request and hands
 * both to OLVipInitMemberTypeAppService.Export. Export reads the sort through the base
 * CreateOrderByExpression, then the filter from the override below, then asks the service to write
 * the file. It returns the file path or the service's error text, and any exception becomes an
 * unsuccessful response carrying the exception message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Web.Http;
using System.Web.Http.Controllers;
using Newtonsoft.Json.Linq;

using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Vip;
namespace EVMETOR.ESHOP5.WebApi.Vip
{
    /// <summary>
    /// 各门店折扣积分政策回写
    /// </summary>
    public class OLVipInitMemberTypeController : BaseInfoController<OLVipInitMemberTypeListDTO, OLVipInitMemberTypeDTO, t_vip_init_member_type>
    {
        /// <summary>
        /// Casts the base BaseAS to the service type passed in the constructor, so Export can reach
        /// the typed Export method with its ref outputs.
        /// </summary>
        protected OLVipInitMemberTypeAppService _currentSrrv { get { return (OLVipInitMemberTypeAppService)this.BaseAS; } }
        private EVMETOR.ESHOP5.Application.GridCommonAppService _gridAS;
        private EVMETOR.ESHOP5.Domain.Admin.Implement.SysSettingService _sys;
        public OLVipInitMemberTypeController() : base(new OLVipInitMemberTypeAppService())
        {
            _gridAS = new GridCommonAppService();
            _sys = new EVMETOR.ESHOP5.Domain.Admin.Implement.SysSettingService();
        }

        #region " Export/导出数据 "
        /// <summary>
        /// 导出数据（按照指定条件）
        /// </summary>
        /// <param name="data">指定条件（data.query）</param>
        /// <returns>数据响应结果</returns>
        /// <see cref="ExportResponseDTO"/>
        [System.Web.Http.HttpPost]
        public virtual ExportResponseDTO Export([FromBody]JObject data)
        {
            ExportResponseDTO responseSrv = new ExportResponseDTO();
            try
            {
                #region " 参数验证 "

                // The checks run in the order data, gridFlag, columns, and the first missing key
                // is named in the ArgNull message.
                if (data == null)
                {
                    responseSrv.success = false;
                    responseSrv.message = string.Format(Message.ArgNull, "data");
                    return responseSrv;
                }
                if (data["gridFlag"] == null)
                {
                    responseSrv.success = false;
                    responseSrv.message = string.Format(Message.ArgNull, "gridFlag");
                    return responseSrv;
                }
                if (data["columns"] == null)
                {
                    responseSrv.success = false;
                    responseSrv.message = string.Format(Message.ArgNull, "columns");
                    return responseSrv;
                }

                #endregion

                string tempFileUrl = string.Empty;
                string errorMsg = string.Empty;
                // columns is converted to the ExcelColumn list that describes the exported sheet;
                // a value of the wrong shape throws and is reported by the catch below.
                List<ExcelColumn> columns = data["columns"].ToObject<List<ExcelColumn>>();
                string queryCondition = data["query"] != null ? data["query"].ToObject<string>() : string.Empty;//当前查询结果条件的名称
                Dictionary<string, JToken> parms = new Dictionary<string, JToken>();//导出参数条件
                // reportName goes to the service through parms only when the request contains it;
                // otherwise parms is empty.
                if (data["reportName"] != null)
                {
                    parms.Add("reportName", data["reportName"].ToObject<string>());
                }
                bool? isDesc;
                // Sort field and direction come from the base helper. isDesc may stay null, and
                // the sort, its direction and the filter list go to the service together.
                Expression<Func<OLVipInitMemberTypeListDTO, object>> orderByExpress = this.CreateOrderByExpression(data, out isDesc);
                var lstExpress = this.CreateQueryDTOWhereExpression(data);
                // The service reports through its ref arguments, filling tempFileUrl when it
                // succeeds or errorMsg when it fails.
                var success = this._currentSrrv.Export(lstExpress, columns, parms, orderByExpress, isDesc, ref tempFileUrl, ref errorMsg);

                // On failure filePath is cleared and the service's errorMsg becomes the message.
                if (!success)
                {
                    responseSrv.success = false;
                    responseSrv.filePath = string.Empty;
                    responseSrv.message = errorMsg;
                    return responseSrv;
                }
                responseSrv.filePath = tempFileUrl;

                return responseSrv;
            }
            catch (Exception e)
            {
                // Any exception from conversion or from the service is turned into an unsuccessful
                // response with its message instead of propagating.
                responseSrv.success = false;
                responseSrv.message = e.Message;
                return responseSrv;
            }
        }
        #endregion

        /// <summary>
        /// 创建查询条件(非"与数据库无关"的部分)
        /// </summary>
        /// <param name="data">查询条件数据</param>
        /// <returns>查询条件集合</returns>
        ///  需要继承的业务方法有：LoadData、Query、Export、PrintData
        protected override List<Expression<Func<OLVipInitMemberTypeListDTO, bool>>> CreateQueryDTOWhereExpression(JObject data)
        {
            List<Expression<Func<OLVipInitMemberTypeListDTO, bool>>> queryDtoWhereExpressions = new List<Expression<Func<OLVipInitMemberTypeListDTO, bool>>>();
            // Without a query key no condition is added, so nothing is filtered at the DTO level.
            if (data != null && data["query"] != null)
            {
                // The trimmed text is captured by the lambda, and an empty string makes the
                // condition pass every row. For example, " 01 " becomes "01" and keeps rows whose
                // branch_no, branch_name, type_id, type_name or memo contains 01.
                string queryT = (data["query"].ToObject<string>() ?? string.Empty).Trim();
                queryDtoWhereExpressions.Add(
                    t => string.IsNullOrEmpty(queryT) || t.branch_no.Contains(queryT) || t.branch_name.Contains(queryT) || 
                    t.type_id.Contains(queryT) || t.type_name.Contains(queryT) || t.memo.Contains(queryT)
                    );
            }
            return queryDtoWhereExpressions;
        }
    }
}
