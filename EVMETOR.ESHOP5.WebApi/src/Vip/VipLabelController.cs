/*
 * Serves web API endpoints for VIP tag records on top of a generic base controller, which is given
 * a VipLabelAppService when constructed. Export checks the posted JSON, builds filter and sort
 * expressions from it, and passes them to the service's Export, which reports success and fills in
 * a file path or message. CreateQueryDTOWhereExpression overrides the base filter builder and
 * turns the optional "query" text into one keyword filter. GetAllVipLabel returns whatever the
 * service's GetAllVipLabel yields. Failures come back inside the response object rather than as
 * thrown exceptions.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Application.Vip;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Vip
{
    public class VipLabelController : BaseInfoController<VipLabelYDTO, VipLabelTDTO, Entity.t_bd_vip_tag>
    {

        private GridCommonAppService _gridAS;

        private SysSettingService _sys;

        /// <summary>
        /// Export casts BaseAS to VipLabelAppService, so the service given to the base constructor
        /// must stay of that type.
        /// </summary>
        public VipLabelController() : base(new VipLabelAppService())
        {
            _gridAS = new GridCommonAppService();

            this._sys = new SysSettingService();
        }

        /// <summary>
        /// 列表数据导出
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public virtual ExportResponseDTO Export([FromBody] JObject data)
        {
            ExportResponseDTO edto = new ExportResponseDTO();

            try
            {
                // The checks run in order and the first missing value decides the message, so a
                // body lacking both gridFlag and columns reports only gridFlag.
                if (data == null)
                {
                    edto.success = false;
                    edto.message = string.Format(Message.ArgNull, "data");
                    return edto;
                }

                if (data["gridFlag"] == null)
                {
                    edto.success = false;
                    edto.message = string.Format(Message.ArgNull, "gridFlag");
                    return edto;
                }

                if (data["columns"] == null)
                {
                    edto.success = false;
                    edto.message = string.Format(Message.ArgNull, "columns");
                    return edto;
                }

                string filePath = string.Empty;
                string message = string.Empty;
                // The deserialized column list tells the service which columns to write to the
                // export file.
                List<EVMETOR.ESHOP5.Common.ExcelColumn> columns = data["columns"].ToObject<List<EVMETOR.ESHOP5.Common.ExcelColumn>>();
                var query = "";
                if (data["query"] != null)
                    query = data["query"].ToObject<string>();
                Dictionary<string, JToken> paras = new Dictionary<string, JToken>();
                // The report name is optional and is added to the extra parameters only when the
                // body supplies it.
                if (data["reportName"] != null)
                    paras.Add("reportName", data["reportName"].ToObject<string>());

                bool? ascStatus;
                // ascStatus is filled in alongside the sort expression and passed unchanged to the
                // service with it.
                Expression<Func<VipLabelYDTO, object>> orderByExpress = CreateOrderByExpression(data, out ascStatus);
                // filePath and message are passed by reference so the service can return the
                // generated file's path or its reason for failing.
                var result = ((VipLabelAppService)BaseAS).Export(CreateQueryDTOWhereExpression(data),
                                                                    columns, paras, orderByExpress, ascStatus, ref filePath, ref message);
                if (!result)
                {
                    // On failure the path is cleared and the service's own message is returned to
                    // the caller.
                    edto.success = false;
                    edto.filePath = string.Empty;
                    edto.message = message;
                    return edto;
                }
                edto.filePath = filePath;
            }
            catch (Exception ex)
            {
                // Any exception becomes a failed response carrying only the exception message.
                edto.success = false;
                edto.message = ex.Message;
                return edto;
            }

            return edto;
        }

        /// <summary>
        /// 查询模型查询条件
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        protected override List<Expression<Func<VipLabelYDTO, bool>>> CreateQueryDTOWhereExpression(JObject data)
        {
            List<Expression<Func<VipLabelYDTO, bool>>> query = new List<Expression<Func<VipLabelYDTO, bool>>>();

            // Without a "query" key the list stays empty, so no filter is applied.
            if (data != null && data["query"] != null)
            {
                var queryT = data["query"].ToObject<string>().Trim();

                // An empty trimmed term matches every row, so a query of "   " becomes "" and
                // nothing is filtered out. Otherwise a row matches when tag_id, tag_name or memo
                // contains the term.
                query.Add(e => string.IsNullOrEmpty(queryT) || e.tag_id.Contains(queryT) || e.tag_name.Contains(queryT) || e.memo.Contains(queryT));
            }

            return query;
        }

        /// <summary>
        /// 查询会员标签列表
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpGet]
        public virtual QueryListResponseDTO<VipLabelYDTO> GetAllVipLabel([FromBody]JObject data)
        {
            QueryListResponseDTO<VipLabelYDTO> qdto = new QueryListResponseDTO<VipLabelYDTO>();
            try
            {
                // Each call creates a new service instance instead of using BaseAS.
                VipLabelAppService _vipLabelAppService = new VipLabelAppService();
                qdto.data = _vipLabelAppService.GetAllVipLabel();
            }
            catch (Exception ex)
            {
                // On failure data is left unassigned and only the flag and message are set.
                qdto.success = false;
                // As in Export, only the exception message goes into the message.
                qdto.message = ex.Message;
            }
            return qdto;
        }
    }
}
