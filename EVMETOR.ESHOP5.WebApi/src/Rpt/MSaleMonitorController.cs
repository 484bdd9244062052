/*
 * Returns one sales-monitor record for the current operator, optionally narrowed to a branch given
 * in the body. Validation is lenient: a missing body, an empty body or a body without branch_no
 * simply queries with an empty branch number. Any exception from the service becomes an
 * unsuccessful response carrying its message.
 */
namespace EVMETOR.ESHOP5.WebApi.Rpt
{
    using System;
    using System.Net.Http;
    using System.Web.Http;

    using EVMETOR.ESHOP5.Application.Core;
    using EVMETOR.ESHOP5.Application.Rpt;
    using EVMETOR.ESHOP5.Common;
    using EVMETOR.ESHOP5.WebApi;
    using EVMETOR.ESHOP5.WebApi.Rpt;

    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// 销售监控: /api/MSaleMonitor/
    /// </summary>
    public class MSaleMonitorController : BaseController
    {
        /// <summary>
        /// Typed view of BaseAS, used by Query. The cast matches the service passed in the
        /// constructor.
        /// </summary>
        protected MSaleMonitorAppservice Srv
        {
            get
            {
                return (MSaleMonitorAppservice)this.BaseAS;
            }
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        public MSaleMonitorController() : base(new MSaleMonitorAppservice())
        {
        }

        /// <summary>
        /// 销售监控
        /// </summary>
        /// <param name="data">
        /// branch_no
        /// </param>
        /// <returns>
        /// 单条销售监控记录
        /// </returns>
        /// <remarks>
        /// Web用户端：
        /// 
        /// 销售管理\销售统计\销售监控
        /// URL：
        /// /api/MSaleMonitor/
        /// </remarks>
        [HttpPost]
        public virtual QueryOneResponseDTO<MSaleMonitorDTO> Query([FromBody]JObject data)
        {
            var result = new QueryOneResponseDTO<MSaleMonitorDTO>();

            try
            {
                #region 入参非空验证

                var branchNo = "";
                // HasValues is false for {}, so an empty body, like a null one, leaves branchNo as
                // "".
                if (data != null && data.HasValues)
                {
                    /// 在销售监控首页，会没有传递分店编码
                    if (data["branch_no"] != null)
                        branchNo = data["branch_no"].ToString();
                }             
                #endregion 入参非空验证

                /// 执行查询
                var one = Srv.Query(this.CurrentOperId, branchNo);
                // A null record leaves data unset, and no error message is added.
                if (one != null)
                {
                    ///数据返回
                    result.data = one;
                }
                return result;
            }
            catch (Exception ex)
            {               
                // Service failures are reported in the response rather than rethrown.
                result.success = false;
                result.message = ex.Message;
                return result;
            }
        }        
    }
}
