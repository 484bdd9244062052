using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Core
{
    /// <summary>
    /// 图表应用服务基类：子类给出 SQL（列 name、value），基类执行查询
    /// </summary>
    public class BaseChartAppService<TChartDTO> : BaseAppService where TChartDTO : BaseChartDTO
    {
        protected virtual string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo,
            string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            return null;
        }

        /// <summary>查询参数：日期范围、门店前缀、当前操作员 @oper_id，及给出时的商品类别/品牌/渠道分类前缀与机构类型</summary>
        protected virtual List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time, string currentOperId)
        {
            List<SqlParameter> parameters = CreateDateBranchParams(conditions, time);
            foreach (string key in new[] { "item_clsno", "item_brand", "branch_clsno", "divOrganizationType" })
            {
                string value = ConditionString(conditions, key);
                if (!string.IsNullOrEmpty(value))
                {
                    parameters.Add(new SqlParameter("@" + key, key == "divOrganizationType" ? value : value + "%"));
                }
            }
            parameters.Add(new SqlParameter("@oper_id", currentOperId ?? string.Empty));
            return parameters;
        }

        public virtual int QueryDayRange { get { return SysSettingSrv.ReportQueryDayRange(); } }

        public virtual List<TChartDTO> Query(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo,
            string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, DateTime? time)
        {
            return QueryRows<TChartDTO>(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, time);
        }

        protected List<T> QueryRows<T>(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo,
            string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, DateTime? time)
        {
            string sql = GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            if (string.IsNullOrEmpty(sql))
            {
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);
            }
            return Repository.Database.SqlQuery<T>(sql, GetParams(conditions, time, currentOperId).ToArray()).ToList();
        }
    }

    /// <summary>
    /// 分类图表：查询结果（TQueryDTO）由子类转换为每个分类一组值
    /// </summary>
    public abstract class BaseCategoryChartAppService<TChartDTO, TQueryDTO> : BaseChartAppService<TChartDTO> where TChartDTO : BaseChartDTO
    {
        public override List<TChartDTO> Query(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo,
            string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, DateTime? time)
        {
            return ConvertToCategoryDTO(QueryRows<TQueryDTO>(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, time));
        }

        protected abstract List<TChartDTO> ConvertToCategoryDTO(List<TQueryDTO> queryBaseDTO);
    }
}
