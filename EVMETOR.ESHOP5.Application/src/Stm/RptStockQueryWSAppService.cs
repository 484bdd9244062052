/*
 * Defines a grouped stock report service and the row type it returns. The service overrides
 * BaseGroupReportAppService hooks to supply per-column SUM expressions, a single grouping field,
 * an empty ordering list and a default sort, with branch_no as both the grouping field and the
 * default sort. Each key in the sum dictionary is also a RptStockQueryWSDTO property name, and its
 * expression sums the column of that same name, so the two must be kept aligned by hand.
 * RptStockQueryWSDTO carries one report row, mixing text attributes of item, branch and supplier
 * with nullable quantities, prices, amounts and dates. A private helper checks through
 * parameterised SQL whether a supplier record exists.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class RptStockQueryWSAppService : BaseGroupReportAppService<RptStockQueryWSDTO>
    {

        /// <summary>
        /// Holds 14 entries covering quantities, amounts and the cumulative purchase fields. Unit
        /// prices (cost_price, sale_price, in_price, base_price), cj_price_rate, cj_amt and per-row
        /// figures such as last_pi_qty, week_sale_qty, avg_sale_qty and on_the_way_qty have no
        /// entry, so adding a numeric DTO property does not by itself put it in this list.
        /// </summary>
        protected override Dictionary<string, SumExpression> GetSumDictionary()
        {
            // A new dictionary is built on every call, so changing the returned instance does not
            // affect later calls.
            return new Dictionary<string, SumExpression> {
                {"stock_qty",new SumExpression("SUM(stock_qty)")},
                {"jcstock_qty",new SumExpression("SUM(jcstock_qty)")},
                {"large_qty",new SumExpression("SUM(large_qty)")},
                {"stock_amt",new SumExpression("SUM(stock_amt)")},
                {"jcstock_amt",new SumExpression("SUM(jcstock_amt)")},
                {"stock_sale",new SumExpression("SUM(stock_sale)")},
                {"stock_in",new SumExpression("SUM(stock_in)")},
                {"stock_base",new SumExpression("SUM(stock_base)")},
                {"nottax_amt",new SumExpression("SUM(nottax_amt)")},
                {"dcm_otw_qty",new SumExpression("SUM(dcm_otw_qty)")},
                {"pi_otw_qty",new SumExpression("SUM(pi_otw_qty)")},
                {"sum_stock_qty",new SumExpression("SUM(sum_stock_qty)")},
                {"total_pi_qty",new SumExpression("SUM(total_pi_qty)")},
                {"total_pi_time",new SumExpression("SUM(total_pi_time)")}
            };
        }

        /// <summary>
        /// Returns a new one-element list each call; branch_no is the only field this class names
        /// for grouping.
        /// </summary>
        protected override List<string> GetGroupByFields()
        {
            List<string> fields = new List<string> {
                "branch_no"
            };
            return fields;
        }

        /// <summary>
        /// Returns an empty list, not null; the only sort field this class names is the one
        /// returned by GetDefaultSort.
        /// </summary>
        protected override List<string> GetOrderByFields()
        {
            List<string> fields = new List<string> {
            };
            return fields;
        }

        /// <summary>
        /// Returns true when dbo.t_bd_supcust_info has at least one row whose supcust_no and
        /// supcust_flag both equal the arguments. For example, two matching rows give a Count of 2
        /// and true, and no matching rows give false.
        /// </summary>
        private bool checkSupplyNo(string supcust_no, string supcust_flag)
        {
            EvmetorRepository db = new EvmetorRepository();
            // Both values are passed as SqlParameter objects instead of being concatenated into
            // the SQL text.
            string sql = "SELECT * FROM dbo.t_bd_supcust_info WHERE supcust_no=@supcust_no AND supcust_flag=@supcust_flag ";
          // Every matching row is loaded with all its columns into a list, and only the list's
          // Count is read afterwards.
          List<t_bd_supcust_info> modelList=  db.Database.SqlQuery<t_bd_supcust_info>(sql,
                 new SqlParameter("@supcust_no",supcust_no),
                 new SqlParameter("@supcust_flag",supcust_flag)).ToList();
            // An empty result is the only case that returns false.
            if (modelList.Count == 0)
            {
                return false;
            }
            return true;
        }



        /// <summary>
        /// 默认排序
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            // The default sort column is the same field used for grouping.
            return "branch_no";
        }

        /// <summary>
        /// Each service instance creates its own SysSettingService, held through the
        /// ISysSettingService interface.
        /// </summary>
        ISysSettingService sysSetSrv = new SysSettingService();
    }

    /// <summary>
    /// One report row. Quantities, prices and amounts are nullable decimals and the dates are
    /// nullable DateTime, so a missing value stays null instead of becoming zero. total_pi_time is
    /// a nullable int, yet it is still summed in the sum dictionary.
    /// </summary>
    public class RptStockQueryWSDTO : BaseReportDTO
    {
        //门店编码
        public string branch_no { get; set; }

        //门店名称
        public string branch_name { get; set; }

        //商品编码（货号）
        public string item_no { get; set; }

        //品名
        public string item_name { get; set; }

        //子货号
        public string item_subno { get; set; }

        //季节
        public string season_name { get; set; }
        //年份
        public string year_no { get; set; }

        //商品备注
        public string item_rem { get; set; }

        //供应商货号
        public string item_supcust { get; set; }

        /// <summary>
        /// 计量单位
        /// </summary>
        public string unit_no { get; set; }

        /// <summary>
        /// 规格
        /// </summary>
        public string item_size { get; set; }

        /// <summary>
        /// 门店库存数量
        /// </summary>
        public decimal? stock_qty { get; set; }
        /// <summary>
        /// 进仓库存数量
        /// </summary>
        public decimal? jcstock_qty { get; set; }
        /// <summary>
        /// 大仓库存数量
        /// </summary>
        public decimal? large_qty { get; set; }

        /// <summary>
        /// 成本价
        /// </summary>
        public decimal? cost_price { get; set; }

        /// <summary>
        /// 门店库存金额
        /// </summary>
        public decimal? stock_amt { get; set; }

        /// <summary>
        /// 进仓库存金额
        /// </summary>
        public decimal? jcstock_amt { get; set; }

        /// <summary>
        /// 售价
        /// </summary>
        public decimal? sale_price { get; set; }
        /// <summary>
        /// 售价金额
        /// </summary>
        public decimal? stock_sale { get; set; }

        /// <summary>
        /// 进价
        /// </summary>
        public decimal? in_price { get; set; }
        /// <summary>
        /// 进价金额
        /// </summary>
        public decimal? stock_in { get; set; }

        /// <summary>
        /// 吊牌价
        /// </summary>
        public decimal? base_price { get; set; }

        /// <summary>
        /// 吊牌金额
        /// </summary>
        public decimal? stock_base { get; set; }

        //商品类别
        public string item_clsno { get; set; }

        //商品类别名称
        public string item_clsname { get; set; }

        //商品品牌
        public string item_brand { get; set; }

        //商品品牌名称
        public string item_brandname { get; set; }

        //项目编号
        public string branch_clsno { get; set; }

        //项目编号
        public string branch_clsname { get; set; }

        /// <summary>
        /// 根据商品编码查找供应商档案表联系人
        /// </summary>
        public string sup_name { get; set; }

        /// <summary>
        /// 子货号名称
        /// </summary>
        public string item_subname { get; set; }

        //自定义分类1
        public string pro_code1 { get; set; }
        //自定义分类2
        public string pro_code2 { get; set; }
        //自定义分类3
        public string pro_code3 { get; set; }
        //自定义分类4
        public string pro_code4 { get; set; }
        //自定义分类5
        public string pro_code5 { get; set; }
        //自定义分类6
        public string pro_code6 { get; set; }

        public string counter_name { get; set; }

        /// <summary>
        /// 在途数量
        /// </summary>
        public decimal? on_the_way_qty { get; set; }

        /// <summary>
        /// 库存数量门店+进仓+大仓
        /// </summary>
        public decimal? sum_stock_qty { get; set; }

        /// <summary>
        /// 不含税进价金额
        /// </summary>
        public decimal? nottax_amt { get; set; }
        /// <summary>
        /// 首次到店时间
        /// </summary>
        public string newprod_tiem { get; set; }
        /// <summary>
        /// 主供应商
        /// </summary>
        public string main_supcust { get; set; }
        public string fabric_name { get; set; }
        /// <summary>
        /// 价格属性名称
        /// </summary>
        public string price_feature_name { get; set; }
        /// <summary>
        /// 适用年龄段名称
        /// </summary>
        public string age_name { get; set; }
        /// <summary>
        /// 首次进货日期
        /// </summary>
        public DateTime? first_pi_date { get; set; }
        /// <summary>
        /// 最后进货日期
        /// </summary>
        public DateTime? last_pi_date { get; set; }
        /// <summary>
        /// 最后进货数量
        /// </summary>
        public decimal? last_pi_qty { get; set; }
        /// <summary>
        /// 累计进货数量
        /// </summary>
        public decimal? total_pi_qty { get; set; }
        /// <summary>
        /// 累计进货次数
        /// </summary>
        public int? total_pi_time { get; set; }
        /// <summary>
        /// 本周销售数量
        /// </summary>
        public decimal? week_sale_qty { get; set; }
        /// <summary>
        /// 平均周销售数量
        /// </summary>
        public decimal? avg_sale_qty { get; set; }
        /// <summary>
        /// 进货在途数量
        /// </summary>
        public decimal? pi_otw_qty { get; set; }
        /// <summary>
        /// 调拨在途数量
        /// </summary>
        public decimal? dcm_otw_qty { get; set; }
        /// <summary>
        /// 承接比
        /// </summary>
        public decimal? cj_price_rate { get; set; }
        /// <summary>
        /// 承接价
        /// </summary>
        public decimal? cj_amt { get; set; }
    }
}
