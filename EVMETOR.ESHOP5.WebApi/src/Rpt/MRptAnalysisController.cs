/*
 * Answers the sales-analysis chart request. It checks that a body and an RptType are present, then
 * picks one of three chart services by RptType: 1 for stores, 2 for categories, 3 for brands. That
 * service runs with the caller's operator, branch, trade type and area context, and the returned
 * points are trimmed to at most five for display. CreateDic turns the body's top-level properties
 * into the condition dictionary each chart service receives. Any exception in this path is caught
 * and returned as an unsuccessful response carrying the exception message.
 */
namespace EVMETOR.ESHOP5.WebApi.Rpt
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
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
    /// 销售分析: /api/rptmannual/
    /// </summary>
    public class MRptAnalysisController : BaseController
    {
        /// <summary>
        /// Typed view of BaseAS. The chart work in Query uses separate services created for each
        /// request.
        /// </summary>
        protected MRptAnalysisAppservice Srv
        {
            get
            {
                return (MRptAnalysisAppservice)this.BaseAS;
            }
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        public MRptAnalysisController() : base(new MRptAnalysisAppservice())
        {
        }

        /// <summary>
        /// 销售分析
        /// </summary>
        /// <param name="data">
        /// RptType    
        /// </param>
        /// <returns>
        /// 销售分析
        /// </returns>
        /// <remarks>
        /// Web用户端：
        /// 
        /// 销售统计\分析报表
        /// 门店销售分析：RptType 
        ///     1：分门店
        ///     2：分类别
        ///     3：分品牌
        /// </remarks>
        [HttpPost]
        public virtual QueryListResponseDTO<BaseChartWithNotCategoryDecDTO> Query([FromBody]JObject data)
        {
            var result = new QueryListResponseDTO<BaseChartWithNotCategoryDecDTO>();

            try
            {
                #region 入参非空验证

                // A missing body and a missing RptType each return early with an ArgNull message
                // naming the missing input.
                if (data == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "data");
                    return result;
                }

                /// 报表类型        
                if (data["RptType"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "RptType");
                    return result;
                }

                #endregion 入参非空验证

                /// 报表类型
                string rptType = data["RptType"] != null ? data["RptType"].ToObject<string>() : string.Empty;

                /// 判断报表类型的有效性                
                if (!"1/2/3".Contains(rptType))
                    throw new Exception("未知报表类型!");

                /// 参数初始化
                DateTime? saleDate = null;                
                // The whole body, RptType included, becomes the condition dictionary handed to the
                // chosen chart service.
                var queryConditions = CreateDic(data);
                List<BaseChartWithNotCategoryDecDTO> itemResult = new List<BaseChartWithNotCategoryDecDTO>();

                /// 根据报表类型执行【不同的统计规则】
                if (rptType == "1")
                {
                    var rpt = new ChartBranchSaleAnalysisAppService();
                    // saleDate is not assigned after its declaration, so each chart service
                    // receives null for that argument.
                    itemResult = rpt.Query(queryConditions, CurrentOperId, CurrentBranchNo, CurrentBranchTradeType, IsAreaLogin, CurrentAreaNo, saleDate);
                }
                else if (rptType == "2")
                {
                    var rpt = new ChartBigClsSaleAnalysisAppService();
                    itemResult = rpt.Query(queryConditions, CurrentOperId, CurrentBranchNo, CurrentBranchTradeType, IsAreaLogin, CurrentAreaNo, saleDate);
                }
                else if (rptType == "3")
                {
                    var rpt = new ChartBigBrandSaleAnalysisAppService();
                    itemResult = rpt.Query(queryConditions, CurrentOperId, CurrentBranchNo, CurrentBranchTradeType, IsAreaLogin, CurrentAreaNo, saleDate);
                }

                /// 获取结果【过滤统计结果：取前五项并设置第五项为“剩余”，且第五项统计值是第五项后所有统计值相加】
                if (itemResult != null)
                {
                    var temp = new List<BaseChartWithNotCategoryDecDTO>();
                    // Five or fewer points pass through unchanged. Beyond five, the first four are
                    // kept and a fifth point, named 剩余 plus the type label, sums everything from
                    // index 4 onward. For values 10, 9, 8, 7, 6, 5 and 4 the chart gets 10, 9, 8,
                    // 7 and 15.
                    if (itemResult.Count() > 5)
                    {
                        /// 附加后四项统计数据
                        string rptTypeName = string.Empty;
                        // The label only names the remainder point: 门店 for 1, 类别 for 2, 品牌 for 3.
                        switch (rptType)
                        {
                            case "1": rptTypeName = "门店"; break;
                            case "2": rptTypeName = "类别"; break;
                            case "3": rptTypeName = "品牌"; break;
                            default:
                                break;
                        }
                        // Take(4) keeps the service's own order, so the kept points are whichever
                        // come first in the returned list; nothing is re-sorted here.
                        temp.AddRange(itemResult.Take(4));

                        /// 创建一个新的统计点，用于保存剩余数据之和
                        var remainItem = new BaseChartWithNotCategoryDecDTO
                            {
                                name = "剩余" + rptTypeName,
                                value = 0
                            };

                        /// 求出剩余的统计点的销售值
                        for (int i = 4; i < itemResult.Count(); i++)
                        {
                            // The loop starts at index 4, so the fifth returned point is part of
                            // the remainder sum too.
                            remainItem.value += itemResult[i].value;
                        }

                        /// 附加剩余统计数据
                        temp.Add(remainItem);
                    }
                    else
                    {
                        temp = itemResult;
                    }

                    /// 结果数据
                    result.data = temp;
                }
                // When the chosen service returns null, data is left as the response was
                // constructed.
                return result;
            }
            catch (Exception ex)
            {
                // Exceptions land here, including the unknown report type thrown above, and the
                // response carries ex.Message.
                result.success = false;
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
            // Returns an empty dictionary for a null body. Otherwise it adds one entry per
            // top-level property, keyed by name and holding the property's token unconverted. Each
            // service therefore reads and converts values itself.
            var result = new Dictionary<string, JToken>();

            if (data == null)
                return result;

            foreach (var item in data.Properties())
            {
                // JObject property names are unique, so Add meets no duplicate key here.
                result.Add(item.Name, item.Value);
            }

            return result;
        }

        #endregion
    }
}
