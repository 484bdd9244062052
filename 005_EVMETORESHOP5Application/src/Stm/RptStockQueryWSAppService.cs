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
    /// <summary>
    /// Grouped stock report: rows are grouped by branch_no and every numeric column listed in the
    /// SUM clause is totalled per store.
    /// </summary>
    public class RptStockQueryWSAppService : BaseGroupReportAppService<RptStockQueryWSDTO>
    {
        /// <summary>
        /// Each alias here must match a DTO property and a key in GetSumDictionary, or the totals
        /// row cannot be mapped back.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(stock_qty) AS stock_qty,SUM(jcstock_qty) AS jcstock_qty,SUM(large_qty) AS large_qty,
SUM(stock_amt) AS stock_amt,SUM(jcstock_amt) AS jcstock_amt,SUM(stock_in) AS stock_in,
SUM(stock_sale) AS stock_sale,SUM(stock_base) AS stock_base,SUM(nottax_amt) AS nottax_amt,
SUM(dcm_otw_qty) AS dcm_otw_qty,SUM(pi_otw_qty) AS pi_otw_qty,SUM(sum_stock_qty) AS sum_stock_qty,
SUM(total_pi_qty) AS total_pi_qty, SUM(total_pi_time) AS total_pi_time";
        }

        /// <summary>
        /// Keys mirror the aliases in GetSumSqlString; a column added to one must be added to the
        /// other with the same name.
        /// </summary>
        protected override Dictionary<string, SumExpression> GetSumDictionary()
        {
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
        /// Only branch_no is grouped, so item-level columns in the DTO are not part of the grouping
        /// key.
        /// </summary>
        protected override List<string> GetGroupByFields()
        {
            List<string> fields = new List<string> {
                "branch_no"
            };
            return fields;
        }

        /// <summary>
        /// Empty on purpose of the shown code: ordering falls back to GetDefaultSort.
        /// </summary>
        protected override List<string> GetOrderByFields()
        {
            List<string> fields = new List<string> {
            };
            return fields;
        }

        /// <summary>
        /// Returns true when at least one supplier row matches both number and flag; both values go
        /// in as parameters, never concatenated into the SQL.
        /// </summary>
        private bool checkSupplyNo(string supcust_no, string supcust_flag)
        {
            EvmetorRepository db = new EvmetorRepository();
            string sql = "SELECT * FROM dbo.t_bd_supcust_info WHERE supcust_no=@supcust_no AND supcust_flag=@supcust_flag ";
          List<t_bd_supcust_info> modelList=  db.Database.SqlQuery<t_bd_supcust_info>(sql,
                 new SqlParameter("@supcust_no",supcust_no),
                 new SqlParameter("@supcust_flag",supcust_flag)).ToList();
            // No row means the supplier/flag pair does not exist.
            if (modelList.Count == 0)
            {
                return false;
            }
            return true;
        }



        /// <summary>
        /// Turns optional filters into parameters; a key that is absent or blank after trimming
        /// adds no parameter, so the query sees that filter as unset.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            //条件
            List<SqlParameter> parms = new List<SqlParameter>();

            // ToObject<string>() on a JSON null gives null, and Trim() would then throw, so a null
            // filter value is not tolerated here.
            if (conditions.ContainsKey("branch_no")
                 && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim())
                )
            {
                // Trailing '%' makes this a prefix match, e.g. "01" matches store "0105".
                parms.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_no")
                 && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim())
                )
            {
                parms.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + '%'));
            }

            if (conditions.ContainsKey("item_name")
                 && !string.IsNullOrEmpty(conditions["item_name"].ToObject<string>().Trim())
                )
            {
                // Name is wrapped on both sides, so it matches anywhere in the name, e.g. "coat"
                // matches "wool coat long".
                parms.Add(new SqlParameter("@item_name", "%" + conditions["item_name"].ToObject<string>().Trim() + '%'));
            }

            if (conditions.ContainsKey("item_subno")
                 && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim())
                )
            {
                parms.Add(new SqlParameter("@item_subno", conditions["item_subno"].ToObject<string>().Trim() + '%'));
            }
            if (conditions.ContainsKey("item_rem")
                && !string.IsNullOrEmpty(conditions["item_rem"].ToObject<string>().Trim())
               )
            {
                parms.Add(new SqlParameter("@item_rem", conditions["item_rem"].ToObject<string>().Trim() + '%'));
            }

            if (conditions.ContainsKey("rm_counter")
                && !string.IsNullOrEmpty(conditions["rm_counter"].ToObject<string>().Trim())
               )
            {
                parms.Add(new SqlParameter("@rm_counter", conditions["rm_counter"].ToObject<string>().Trim() + '%'));
            }

              if (conditions.ContainsKey("item_supcust")
                && !string.IsNullOrEmpty(conditions["item_supcust"].ToObject<string>().Trim())
               )
            {
                parms.Add(new SqlParameter("@item_supcust", conditions["item_supcust"].ToObject<string>().Trim() + '%'));
            }


            // Read once because both the category and brand filters depend on it; "1" means the
            // client sends an exact value instead of a prefix.
            string stock_quey_many_sel = sysSetSrv.GetSystemValByVarId("stock_quey_many_sel", "0"); // 库存货号查询多选(0 否 1 是)  参数配置
            if (conditions.ContainsKey("item_clsno")
                 && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim())
                )
            {
                // In multi-select mode the value is passed as typed, with no wildcard appended.
                if (stock_quey_many_sel == "1")
                {
                    parms.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim()));
                }
                else
                {
                    parms.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + '%'));
                }

            }

            // Brand rules in order: multi-select first, then the one-level setting, otherwise
            // prefix match; multi-select wins even if the one-level setting is "1".
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                string brand_one_level_6bit = sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0"); // 获取参数配置  查询品牌是否为一级的精确查询
                if (stock_quey_many_sel == "1") //多选
                {
                    parms.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim())); //精确查询
                }
                else if (brand_one_level_6bit == "1")
                {
                    parms.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim())); //精确查询
                }
                else
                {
                    parms.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + '%')); //like查询
                }
            }

            if (conditions.ContainsKey("supcust_no")
                 && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim())
                )
            {
                var itemname = conditions["supcust_no"].ToObject<string>().Trim();
                // A value starting with '[' and containing ']' is taken as "[code]name" and only
                // the code between the brackets is matched exactly, e.g. "[S001]Acme" gives
                // "S001".
                if (itemname.IndexOf('[') == 0 && itemname.Contains('[') && itemname.Contains(']'))
                {
                    // Substring length is IndexOf(']') - 1 because the '[' sits at index 0; text
                    // after the first ']' is dropped.
                    itemname = itemname.Substring(1, itemname.IndexOf(']') - 1);
                    parms.Add(new SqlParameter("@supcust_no", itemname));
                }
                else
                {
                    // Any other input is treated as a supplier number prefix.
                    parms.Add(new SqlParameter("@supcust_no", itemname + '%'));
                }
            }

            if (conditions.ContainsKey("branch_clsno")
                 && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim())
                )
            {
                parms.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + '%'));
            }

            // Not trimmed here, unlike the text filters; a non-numeric string makes
            // ToObject<decimal?> throw rather than being skipped.
            if (conditions.ContainsKey("stock_less")
                && !string.IsNullOrEmpty(conditions["stock_less"].ToObject<string>())
                )
            {
                var val = conditions["stock_less"].ToObject<decimal?>();
                // Only a parsed number adds the bound; null leaves the lower/upper stock limit
                // unset.
                if (val != null)
                {
                    parms.Add(new SqlParameter("@stock_less", conditions["stock_less"].ToObject<decimal?>().Value));
                }
            }

            if (conditions.ContainsKey("stock_more")
                && !string.IsNullOrEmpty(conditions["stock_more"].ToObject<string>())
                )
            {
                var val = conditions["stock_more"].ToObject<decimal?>();
                if (val != null)
                {
                    parms.Add(new SqlParameter("@stock_more", conditions["stock_more"].ToObject<decimal?>().Value));
                }
            }

            if (conditions.ContainsKey("year_no")
                 && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim())
                )
            {
                parms.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + '%'));
            }

            if (conditions.ContainsKey("season_id")
                && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim())
               )
            {
                // Season is an exact match, unlike the year filters which take a prefix.
                parms.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("online_year")
                && !string.IsNullOrEmpty(conditions["online_year"].ToObject<string>().Trim())
               )
            {
                parms.Add(new SqlParameter("@online_year", conditions["online_year"].ToObject<string>().Trim() + '%'));
            }

            if (conditions.ContainsKey("fabric_id")
                 && !string.IsNullOrEmpty(conditions["fabric_id"].ToObject<string>().Trim())
               )
            {
                // The condition key and the SQL parameter name differ (fabric_id becomes
                // @fabric_no); the query text expects the parameter name.
                parms.Add(new SqlParameter("@fabric_no", conditions["fabric_id"].ToObject<string>().Trim()));

            }
            if (conditions.ContainsKey("pricefea_id")
                && !string.IsNullOrEmpty(conditions["pricefea_id"].ToObject<string>().Trim())
                )
            {
                // Also renamed: pricefea_id is bound as @price_property.
                parms.Add(new SqlParameter("@price_property", conditions["pricefea_id"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("age_id")
                && !string.IsNullOrEmpty(conditions["age_id"].ToObject<string>().Trim())
                )
            {
                parms.Add(new SqlParameter("@age_id", conditions["age_id"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("build_bdate") && !string.IsNullOrEmpty(conditions["build_bdate"].ToObject<string>().Trim()))
            {
                // An unparsable start date falls back to 1900-01-01, so the filter is still
                // present but excludes nothing on the early side.
                var bdateStr = conditions["build_bdate"].ToString().Trim();
                var bdate = new DateTime(1900, 1, 1);
                // TryParse overwrites bdate with MinValue on failure, which is why the default is
                // set again afterwards.
                if (!DateTime.TryParse(bdateStr, out bdate))
                    bdate = new DateTime(1900, 1, 1);
                parms.Add(new SqlParameter("@build_bdate", bdate.Date));
            }

            if (conditions.ContainsKey("build_edate") && !string.IsNullOrEmpty(conditions["build_edate"].ToObject<string>().Trim()))
            {
                var edateStr = conditions["build_edate"].ToString().Trim();
                var edate = new DateTime(9999, 1, 1);
                // An unparsable end date falls back to 9999-01-01, leaving the upper side
                // effectively open.
                if (!DateTime.TryParse(edateStr, out edate))
                    edate = new DateTime(9999, 1, 1);
                // Moves the end to 23:59:59 on that day so rows created during the last selected
                // day are included; e.g. 2020-05-03 becomes 2020-05-03 23:59:59.
                edate = new DateTime(edate.Year, edate.Month, edate.Day, 23, 59, 59);
                parms.Add(new SqlParameter("@build_edate", edate));
            }



            //处理精确查询字段
            FilterExactQueryFields(conditions, parms);

            return parms;
        }

        /// <summary>
        /// 默认排序
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            return "branch_no";
        }

        /// <summary>
        /// Shared settings service used by GetParams for the multi-select and brand-level switches.
        /// </summary>
        ISysSettingService sysSetSrv = new SysSettingService();
    }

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

        /// <summary>
        /// Display name of the counter; the rm_counter filter is bound as a prefix match.
        /// </summary>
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
