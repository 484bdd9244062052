using System.Collections.Generic;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common.Extensions;
using System.Data.SqlClient;
using System;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Infrastructure;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using JALVINO.Mall.Service;

namespace EVMETOR.ESHOP5.Application.Bas
{
    /// <summary>
    /// 零售汇总表
    /// </summary>
    public class RptAItemSaleQueryAppService : BaseGroupReportAppService<RptAItemSaleQueryDTO>
    {

        /// <summary>
        /// The totals here must list the same columns as GetSumDictionary.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(sale_qty) AS sale_qty, SUM(sale_amt) AS sale_amt,
                     SUM(source_amt) AS source_amt,SUM(in_amt) AS in_amt";
        }

        protected override Dictionary<string, SumExpression> GetSumDictionary()
        {
            return new Dictionary<string, SumExpression>()
            {
                {"sale_qty", new SumExpression("SUM(sale_qty)")},{"sale_amt", new SumExpression("SUM(sale_amt)")},
                {"source_amt", new SumExpression("SUM(source_amt)")},{"in_amt", new SumExpression("SUM(in_amt)")}
            };
        }
        /// <summary>
        /// Most text filters get "%" appended for a prefix LIKE match; sell_way and pos_no are
        /// passed exactly.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> result = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // A present string that converts to no date falls back to 1900-01-01, so the
                // filter keeps its parameter but matches everything.
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime resultBegin = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue)
                {
                    resultBegin = beginDate.Value;
                }
                result.Add(new SqlParameter("@beginDate", resultBegin));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                // When endDate cannot be read, the fallback 9999-01-01 acts as an open upper
                // bound.
                DateTime resultEnd = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    //对今天23:59:59秒的处理
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        resultEnd = time.Value;
                    }
                    else
                    {
                        resultEnd = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }

                }
                result.Add(new SqlParameter("@endDate", resultEnd));
            }

            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@sheet_no", conditions["sheet_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Branch numbers match by prefix, so "0001" also matches branches such as
                // "000101".
                result.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_name") && !string.IsNullOrEmpty(conditions["item_name"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@item_name", conditions["item_name"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@card_no", conditions["card_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sell_way") && !string.IsNullOrEmpty(conditions["sell_way"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@sell_way", conditions["sell_way"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("pos_no") && !string.IsNullOrEmpty(conditions["pos_no"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@pos_no", conditions["pos_no"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@item_barcode", conditions["item_barcode"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            return result;
        }

        /// <summary>
        /// sell_way must appear in the group fields, the selected fields and the order fields
        /// alike, or the grouped SQL and its sort would disagree.
        /// </summary>
        protected override List<string> GetGroupByFields()
        {
            List<string> lst = new List<string>() { "sell_way" };
            return lst;
        }

        protected override List<string> GetSelectGroupByFields()
        {
            List<string> lst = new List<string>() { "sell_way" };
            return lst;
        }

        protected override List<string> GetOrderByFields()
        {
            List<string> lst = new List<string>() { "sell_way desc" };
            return lst;
        }

        protected override string GetDefaultSort()
        {
            // Detail rows sort by sell_way descending, then by receipt number, so one receipt's
            // lines stay together.
            return "sell_way desc ,flow_no";
        }
    }


    /// <summary>
    ///零售汇总表 DTO
    /// </summary>
    public class RptAItemSaleQueryDTO : BaseReportDTO
    {
        /// <summary>
        /// 销售方式
        /// </summary>
        public string sell_way { get; set; }

        /// <summary>
        /// 门店编码
        /// </summary>
        public string  branch_no { get; set; }

        /// <summary>
        /// 门店名称
        /// </summary>
        public string  branch_name { get; set; }

        /// <summary>
        /// 小票号
        /// </summary>
        public string  flow_no { get; set; }

        /// <summary>
        /// 业务日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }

        /// <summary>
        /// 商品编码
        /// </summary>
        public string  item_no { get; set; }

        /// <summary>
        /// 商品名称
        /// </summary>
        public string  item_name { get; set; }

        /// <summary>
        /// 商品尺码
        /// </summary>
        public string  item_size { get; set; }

        /// <summary>
        /// 商品单位
        /// </summary>
        public string  unit_no { get; set; }

        /// <summary>
        /// 数量
        /// </summary>
        public decimal? sale_qty { get; set; }

        /// <summary>
        /// 售价
        /// </summary>
        public decimal? sale_price { get; set; }

        /// <summary>
        /// 销售金额
        /// </summary>
        public decimal? sale_amt { get; set; }

        /// <summary>
        /// 原价
        /// </summary>
        public decimal? source_price { get; set; }

        /// <summary>
        /// 原价金额
        /// </summary>
        public decimal? source_amt { get; set; }

        /// <summary>
        /// 进价
        /// </summary>
        public decimal? in_price { get; set; }

        /// <summary>
        /// 进价金额
        /// </summary>
        public decimal? in_amt { get; set; }

        /// <summary>
        /// 商品条码
        /// </summary>
        public string  item_barcode { get; set; }

        /// <summary>
        /// 生产日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? produce_date { get; set; }

        /// <summary>
        /// 有效期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? valid_date { get; set; }
        /// <summary>
        /// 商品货号
        /// </summary>
        public string  item_subno { get; set; }

        /// <summary>
        /// 商品大类编码
        /// </summary>
        public string  item_clsno { get; set; }

        /// <summary>
        /// 商品大类名称
        /// </summary>
        public string  item_clsname { get; set; }

        /// <summary>
        /// 会员编码
        /// </summary>
        public string  vip_no { get; set; }

        /// <summary>
        /// 会员卡号
        /// </summary>
        public string  card_no { get; set; }

        /// <summary>
        /// 会员名称
        /// </summary>
        public string  vip_name { get; set; }
        /// <summary>
        /// 经办人编码
        /// </summary>
        public string  oper_id { get; set; }

        /// <summary>
        /// 经办人姓名
        /// </summary>
        public string  oper_name { get; set; }

        /// <summary>
        /// 导购员编码
        /// </summary>
        public string  sale_man { get; set; }

        /// <summary>
        /// 导购员姓名
        /// </summary>
        public string  sale_name { get; set; }

        /// <summary>
        /// 商品品牌编码
        /// </summary>
        public string  item_brand { get; set; }

        /// <summary>
        /// 商品品牌名称
        /// </summary>
        public string  item_brandname { get; set; }

        /// <summary>
        /// 退货原因
        /// </summary>
        public string  ret_memo { get; set; }

        /// <summary>
        /// 折扣率
        /// </summary>
        public decimal? discount { get; set; }

        /// <summary>
        /// 商品规格
        /// </summary>
        public string  spec_name { get; set; }

        /// <summary>
        /// 供应商编码
        /// </summary>
        public string  supcust_no { get; set; }

        /// <summary>
        /// 供应商名称
        /// </summary>
        public string  sup_name { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string  memo { get; set; }

        /// <summary>
        /// 自定义属性1
        /// </summary>
        public string  pro_code1 { get; set; }

        /// <summary>
        /// 自定义属性2
        /// </summary>
        public string  pro_code2 { get; set; }

        /// <summary>
        /// 自定义属性3
        /// </summary>
        public string  pro_code3 { get; set; }

        /// <summary>
        /// 自定义属性4
        /// </summary>
        public string  pro_code4 { get; set; }

        /// <summary>
        /// 自定义属性5
        /// </summary>
        public string  pro_code5 { get; set; }

        /// <summary>
        /// 自定义属性6
        /// </summary>
        public string  pro_code6 { get; set; }

    }
}
