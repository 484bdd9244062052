/*
 * Serves member analysis for one branch and date type. It requires a body, fills defaults for
 * missing fields, and passes the current operator with both values to the app service. The single
 * record the service produces is returned. Exceptions are caught and reported as an unsuccessful
 * response with the exception's message. CreateDic offers derived controllers the same
 * property-to-dictionary conversion used by the sales-analysis controller.
 */
namespace EVMETOR.ESHOP5.WebApi.Rpt
{
    using System;
    using System.Collections.Generic;
    using System.Net.Http;
    using System.Web.Http;

    using EVMETOR.ESHOP5.Application.Core;
    using EVMETOR.ESHOP5.Application.Rpt;
    using EVMETOR.ESHOP5.Common;
    using EVMETOR.ESHOP5.WebApi;

    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// 会员分析: /api/mVipAnalysis/Query
    /// </summary>
    public class MVipAnalysisController : BaseController
    {
        /// <summary>
        /// Typed view of BaseAS. It holds because the constructor passes an MVipAnalysisAppservice.
        /// </summary>
        protected MVipAnalysisAppservice Srv
        {
            get
            {
                return (MVipAnalysisAppservice)this.BaseAS;
            }
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        public MVipAnalysisController() : base(new MVipAnalysisAppservice())
        {
        }

        /// <summary>
        /// 会员分析
        /// </summary>
        /// <param name="data">
        /// 
        /// branch_no: 分店            
        /// dateType: 日期类型            
        /// </param>
        /// <returns>
        /// 会员分析
        /// </returns>
        /// <remarks>
        /// Web用户端：
        /// 
        /// 统计报表\会员统计\会员分析
        /// URL：
        /// /api/mVipAnalysis/Query
        /// </remarks>
        [HttpPost]
        public virtual QueryOneResponseDTO<MVipAnalysisDTO> Query([FromBody]JObject data)
        {
            var result = new QueryOneResponseDTO<MVipAnalysisDTO>();

            try
            {
                #region 入参非空验证

                // A null body is rejected with an ArgNull message naming data. An empty object
                // passes and falls back to the defaults below.
                if (data == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "data");
                    return result;
                }

                #endregion 入参非空验证
                
                // A missing branch_no becomes an empty string and a missing dateType becomes "1";
                // only absent keys get these defaults.
                var branchNo = data["branch_no"] != null ? data["branch_no"].ToObject<string>() : string.Empty;
                var dateType = data["dateType"] != null ? data["dateType"].ToObject<string>() : "1";

                /// 执行查询
                var one = Srv.Query(this.CurrentOperId, branchNo, dateType);
                // A null record from the service leaves data unset while the response is still
                // returned normally.
                if (one != null)
                {
                    ///数据返回
                    result.data = one;
                }

                return result;
            }
            catch (Exception ex)
            {
                ///返回错误消息
                result.success = false;
                // The exception text goes back to the client as the response message.
                result.message = ex.Message;
                return result;
            }
        }

        #region 其他业务方法

        /// <summary>
        /// 分解JSON格式的查询条件，并创建一个字典
        /// </summary>
        /// <param name="data">JSON格式的查询条件</param>
        /// <returns>字典</returns>
        protected Dictionary<string, JToken> CreateDic(JObject data)
        {
            // A null body gives an empty dictionary. Otherwise there is one entry per top-level
            // property, keyed by property name, with the token left unconverted.
            var result = new Dictionary<string, JToken>();

            if (data == null)
                return result;

            foreach (var item in data.Properties())
            {
                result.Add(item.Name, item.Value);
            }

            return result;
        }

        #endregion
    }
}
