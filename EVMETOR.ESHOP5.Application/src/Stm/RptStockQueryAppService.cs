/*
 * Supplies the pieces of a stock query report: the DTO for rows broken down by branch and by
 * colour and size, and report services that give SQL aggregate fragments, a default sort, a
 * group-by column and a parameter list built from JSON filter conditions. The overridden methods
 * return plain strings and lists to their base report classes, which sum, group, sort and filter
 * with them. Filters are sent as SqlParameters, and a system setting decides whether class and
 * brand codes match exactly or by prefix. A private helper checks that a supplier or customer
 * number exists with a given flag.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;





namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class RptStockQueryBarcodeDTO :BaseReportDTO
    {
        /// <summary>
        /// 分店号
        /// </summary>
        public string branch_no { get; set; }

        /// <summary>
        ///分店名称 
        /// </summary>
        public string branch_name { get; set; }

        /// <summary>
        /// 颜色尺码
        /// </summary>
        public string item_size { get; set; }

        /// <summary>
        /// 现有库存量
        /// </summary>
        public decimal? stock_qty { get; set; }

        /// <summary>
        /// 即时库存数量
        /// </summary>
        public decimal? jcstock_qty { get; set; }

        /// <summary>
        /// 极限库存量
        /// </summary>
        public decimal? large_qty { get; set; }

        /// <summary>
        /// 成本价
        /// </summary>
        public decimal? cost_price { get; set; }

        /// <summary>
        /// 现有库存金额(成本)
        /// </summary>
        public decimal? stock_amt { get; set; }

        /// <summary>
        /// 即时库存金额(成本) 
        /// </summary>
        public decimal? jcstock_amt { get; set; }

        /// <summary>
        /// 零售价
        /// </summary>
        public decimal? sale_price { get; set; }

        /// <summary>
        /// 现有库存金额(零售) 
        /// </summary>
        public decimal? stock_sale { get; set; }

        /// <summary>
        /// 配货价
        /// </summary>
        public decimal? in_price { get; set; }

        /// <summary>
        /// 现有库存金额(配货)
        /// </summary>
        public decimal? stock_in { get; set; }
        /// <summary>
        /// 基准价
        /// </summary>
        public decimal? base_price { get; set; }

        /// <summary>
        /// 现有库存金额(基准)
        /// </summary>
        public decimal? stock_base { get; set; }

        /// <summary>
        /// 商品类别编码
        /// </summary>
        public string item_clsno { get; set; }

        /// <summary>
        /// 商品类别名称
        /// </summary>
        public string item_clsname { get; set; }

        /// <summary>
        /// 品牌编码
        /// </summary>
        public string item_brand { get; set; }

        /// <summary>
        /// 品牌名称
        /// </summary>
        public string item_brandname { get; set; }


        /// <summary>
        /// 分店分类编码
        /// </summary>
        public string branch_clsno { get; set; }

        /// <summary>
        /// 分店分类名称
        /// </summary>
        public string branch_clsname { get; set; }


        /// <summary>
        /// 供应商
        /// </summary>
        public string sup_name { get; set; }

        /// <summary>
        /// 商品子编码
        /// </summary>
        public string item_subname { get; set; }



        /// <summary>
        /// 在途数量
        /// </summary>
        public decimal? on_the_way_qty { get; set; }

        /// <summary>
        /// 在库数量
        /// </summary>
        public decimal? sum_stock_qty { get; set; }

        /// <summary>
        /// 不含税额
        /// </summary>
        public decimal? nottax_amt { get; set; }

        /// <summary>
        /// 销售收入差
        /// </summary>
        public decimal? sale_amt_diff { get; set; }


    }

    public partial class RptStockQueryBarcodeAppService : BaseReportAppService<RptStockQueryBarcodeDTO>
    {
        /// <summary>
        /// Gives the SELECT fragment of totals for barcode-level rows: only the quantity and amount
        /// columns are summed. Unit prices such as cost_price, sale_price and in_price are left
        /// out, so total rows carry no summed price.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return " SUM(stock_qty) AS stock_qty,SUM(stock_amt) AS stock_amt,SUM(stock_sale) AS stock_sale,SUM(stock_in) AS stock_in,SUM(nottax_amt) AS nottax_amt,SUM(sale_amt_diff) AS sale_amt_diff ";
        }



        /// <summary>
        /// Orders rows by branch first, then item class, item, colour and size, so each branch's
        /// stock lists together.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "branch_no,item_clsno,item_no,color_id,size_id";
        }

    }

    public partial class RptStockQueryWSGroupAppService : BaseGroupReportAppService<RptStockQueryItemDTO>
    {
        /// <summary>
        /// Sums the same six columns that GetSumDictionary maps below, with aliases equal to the
        /// dictionary keys; a column added to one should be added to the other.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(stock_qty) AS stock_qty,SUM(jcstock_qty) AS jcstock_qty,SUM(large_qty) AS large_qty,
                     SUM(stock_amt) AS stock_amt,SUM(jcstock_amt) AS jcstock_amt,SUM(nottax_amt)  AS nottax_amt  ";
        }

        /// <summary>
        /// Maps each output column name to its SUM expression, so a total can be looked up per
        /// column instead of parsing the SQL string above.
        /// </summary>
        protected override Dictionary<string, SumExpression> GetSumDictionary()
        {
            var dic = new Dictionary<string, SumExpression>()
            {
                {"stock_qty",new SumExpression("SUM(stock_qty)")},
                {"jcstock_qty",new SumExpression("SUM(jcstock_qty)")},
                {"large_qty",new SumExpression("SUM(large_qty)")},
                {"stock_amt",new SumExpression("SUM(stock_amt)")},
                {"jcstock_amt",new SumExpression("SUM(jcstock_amt)")},
                {"nottax_amt",new SumExpression("SUM(nottax_amt)")},
                
            };
            return dic;
        }

        /// <summary>
        /// Groups on big_item_clsno alone, so each result row totals stock for one top-level item
        /// class.
        /// </summary>
        protected override List<string> GetGroupByFields()
        {
            var fields = new List<string>();
            fields.Add("big_item_clsno");
            return fields;
        }


        /// <summary>
        /// Builds one SqlParameter for each filter that is present with a non-blank trimmed value;
        /// absent or blank filters add nothing, and the list is empty when no filter applies. Text
        /// filters end in % for a prefix match; for example, item_no "  A01 " becomes "A01%".
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> paraList = new List<SqlParameter>();
       

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                paraList.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_name") && !string.IsNullOrEmpty(conditions["item_name"].ToObject<string>().Trim()))
            {
                // Item name is wrapped in % on both sides, so "shirt" matches any name containing
                // it, not only names starting with it.
                paraList.Add(new SqlParameter("@item_name", "%" + conditions["item_name"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                paraList.Add(new SqlParameter("@item_subno", conditions["item_subno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_rem") && !string.IsNullOrEmpty(conditions["item_rem"].ToObject<string>().Trim()))
            {
                paraList.Add(new SqlParameter("@item_rem", conditions["item_rem"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_supcust") && !string.IsNullOrEmpty(conditions["item_supcust"].ToObject<string>().Trim()))
            {
                paraList.Add(new SqlParameter("@item_supcust", conditions["item_supcust"].ToObject<string>().Trim() + "%"));
            }
            // Read once and shared by the class and brand filters below; the default "0" applies
            // when the setting is not configured.
            string for_mut_sel = sysSetSrv.GetSystemValByVarId("stock_quey_many_sel", "0");
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                // With multi-select on, the class value is passed exactly as given; otherwise "01"
                // becomes "01%" and also matches sub-classes coded under that prefix.
                if (for_mut_sel == "1")
                {
                    paraList.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim()));
                }
                else
                {
                    paraList.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
                }

            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // Read only when a brand filter exists; either this flag or the multi-select flag
                // being "1" makes the brand match exact.
                var brand_one_level_6bit = sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                if (for_mut_sel == "1")
                {
                    paraList.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
                }
                else if (brand_one_level_6bit == "1")
                {
                    paraList.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
                }
                else
                {
                    // Neither flag set: brand is prefix-matched, so "NK" becomes "NK%".
                    paraList.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
                }
            }

            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                string supcust_no = conditions["supcust_no"].ToObject<string>().Trim();
                // A value starting with '[' is taken as "[code]name" and only the bracketed code
                // is sent, for exact matching. For example, "[S001]ABC" has ']' at index 5, so
                // Substring(1, 4) gives "S001". Any other value is prefix-matched, so "S001"
                // becomes "S001%".
                if (supcust_no.IndexOf('[') == 0 && supcust_no.Contains('[') && supcust_no.Contains(']'))
                {
                    supcust_no = supcust_no.Substring(1, supcust_no.IndexOf(']') - 1);
                    paraList.Add(new SqlParameter("@supcust_no", supcust_no));
                }
                else
                {
                    paraList.Add(new SqlParameter("@supcust_no", supcust_no + "%"));
                }

            }
            // The numeric lower and upper stock bounds are passed as decimals, not text, and are
            // added only when the token converts to a value.
            if (conditions.ContainsKey("stock_less") && !string.IsNullOrEmpty(conditions["stock_less"].ToObject<string>()))
            {
                var stock_less = conditions["stock_less"].ToObject<decimal?>();
                if (stock_less.HasValue)
                {
                    paraList.Add(new SqlParameter("@stock_less", conditions["stock_less"].ToObject<decimal?>().Value));
                }
            }
            // Works like stock_less and adds @stock_more only when a numeric value is present.
            if (conditions.ContainsKey("stock_more") && !string.IsNullOrEmpty(conditions["stock_more"].ToObject<string>()))
            {
                var stock_more = conditions["stock_more"].ToObject<decimal?>();
                if (stock_more.HasValue)
                {
                    paraList.Add(new SqlParameter("@stock_more", conditions["stock_more"].ToObject<decimal?>().Value));
                }
            }
           
            // Year is prefix-matched, while season_id is sent exactly as given.
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                paraList.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                paraList.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }
            return paraList;
        }

    }



    public partial class RptStockQueryWSItemSubnoSumAppService : BaseReportAppService<RptStockQueryWSDTO>
    {

        /// <summary>
        /// Returns true when at least one row in t_bd_supcust_info has both the given number and
        /// flag, and false when none do. Each call opens its own EvmetorRepository and loads the
        /// full matching rows just to count them.
        /// </summary>
        private bool checkSupplyNo(string supcust_no, string supcust_flag)
        {
            var dal = new EvmetorRepository();
            // Both values are bound as parameters instead of being concatenated into the SQL text.
            var sql = "SELECT * FROM dbo.t_bd_supcust_info WHERE supcust_no=@supcust_no AND supcust_flag=@supcust_flag ";
            var list = dal.Database.SqlQuery<Entity.t_bd_supcust_info>(sql, new SqlParameter("@supcust_no", supcust_no), new SqlParameter("@supcust_flag", supcust_flag)).ToList();
            if (list.Count == 0)
            {
                return false;
            }
            return true;
        }

    }


} 
