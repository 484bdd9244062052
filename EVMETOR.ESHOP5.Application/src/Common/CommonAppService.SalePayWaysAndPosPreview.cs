/*
 * Reads payment methods, receipt-preview data and certificate bags for the shop back office, and
 * shapes them into DTOs. The payment and certificate-bag queries go through the shared Repository
 * and are run by ToList. CreatePosPreviewDTO instead takes a DataSet that the caller has already
 * filled, and needs its tables in a fixed order: sale items, then payments, then VIP points rows.
 * Get_vip_nameShowType masks VIP names in place, on the list it is given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Sockets;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Application.Core;
using System.Data;
using EVMETOR.ESHOP5.Common;
using System.Security.Cryptography;
using System.Runtime.Serialization.Json;
namespace EVMETOR.ESHOP5.Application.Common
{
    public partial class CommonAppService : BaseAppService
    {

        /// <summary>
        /// Replaces the last character of each name with "*", so "Alice" becomes "Alic*" and a
        /// one-letter name becomes "*". Null and empty names are left unchanged.
        /// </summary>
        private void Get_vip_nameShowType(List<VipInfoDTO> valueList)
        {
            string name = "";
            for (int i = 0; i < valueList.Count; i++)
            {
                name = valueList[i].name;
                valueList[i].name = String.IsNullOrEmpty(name) ? name : (name.Substring(0, name.Length - 1) + "*");
            }

        }

        public List<SalePayWayDTO> QuerySalePayWays()
        {
            // Only rows with pay_flag "0" are returned; every other row is filtered out.
            var query = from e in Repository.t_bd_payment_info
                        where e.pay_flag == "0"
                        select new SalePayWayDTO { id = e.pay_way, name = e.pay_name };
            return query.ToList();
        }

        public List<SalePayWayDTO> QueryPosPayWays()
        {
            // A method is kept when acc_flag is not "1" and pay_flag is "0". It must also either
            // be one of the six listed codes, or have a memo other than "系统默认" and a code other
            // than "WZF".
            var query = from e in Repository.t_bd_payment_info
                        where e.acc_flag != "1" && e.pay_flag == "0" && (new string[] { "RMB", "CRD", "ZFB", "WXF", "SAV", "SPY" }.Contains(e.pay_way)
                            || (e.pay_memo != "系统默认" && e.pay_way != "WZF"))
                        select new SalePayWayDTO { id = e.pay_way, name = e.pay_name };
            return query.ToList();
        }



        /// <summary>
        /// Expects ds to hold at least three tables: sale items at index 0, payments at 1 and VIP
        /// rows at 2.
        /// </summary>
        private PosPreviewDTO CreatePosPreviewDTO(DataSet ds)
        {
            PosPreviewDTO result = new PosPreviewDTO();
            DataTable dt_items = ds.Tables[0];
            DataTable dt_pays = ds.Tables[1];
            DataTable dt_vip = ds.Tables[2];
            List<string> saleMans = new List<string>();

            if (dt_items != null && dt_items.Rows.Count > 0)
            {
                // The header fields (flow, branch, operator, date) are taken from the first item
                // row only.
                var f = dt_items.Rows[0];
                result.flow_no = SIConverter.TryStr(f["flow_no"]);
                result.branch_no = SIConverter.TryStr(f["branch_no"]);
                result.branch_name = SIConverter.TryStr(f["branch_name"]);
                result.oper_man = SIConverter.TryStr(f["oper_man"]);
                result.sale_date = SIConverter.TryStr(f["oper_date"]);

                foreach (DataRow dr in dt_items.Rows)
                {
                    PosSaleItemDTO item = new PosSaleItemDTO();
                    item.flow_id = SIConverter.TryInt(dr["flow_id"]);
                    item.item_no = SIConverter.TryStr(dr["item_no"]);
                    item.item_name = SIConverter.TryStr(dr["item_name"]);
                    item.sale_price = SIConverter.TryDec(dr["sale_price"]);
                    item.sale_qty = SIConverter.TryDec(dr["sale_qty"]);
                    item.source_price = SIConverter.TryDec(dr["source_price"]);
                    item.sale_money = SIConverter.TryDec(dr["sale_money"]);
                    item.sell_way = SIConverter.TryStr(dr["sell_way"]);
                    // A blank or whitespace salesperson is replaced by the placeholder name, so
                    // the names joined below never include an empty entry.
                    item.sale_man = SIConverter.TryStr(dr["sale_man"]).Trim() != "" ? SIConverter.TryStr(dr["sale_man"]).Trim() : "默认营业员";
                    if (!saleMans.Contains(item.sale_man))
                    {
                        saleMans.Add(item.sale_man);
                    }

                    result.sale_items.Add(item);
                    // Quantity, amount and discount are running totals over all item rows,
                    // starting from the DTO's initial values.
                    result.pos_qty += item.sale_qty;
                    result.pos_amt += item.sale_money;
                    // Discount per line is (source_price - sale_price) * sale_qty; for example 10,
                    // 8 and 2 give 4. For sell_way "B" or "D" the sale price is negated first, so
                    // the same numbers give 36.
                    result.discount_amt += (item.source_price - ((item.sell_way == "B" || item.sell_way == "D") ? -item.sale_price : item.sale_price)) * item.sale_qty;
                }
                // Distinct salespeople, in the order first seen, separated by commas.
                result.sale_man = string.Join(",", saleMans);
            }
            if (dt_pays != null)
            {
                foreach (DataRow dr in dt_pays.Rows)
                {
                    PosPayItemDTO pay = new PosPayItemDTO();
                    pay.flow_id = SIConverter.TryInt(dr["flow_id"]);
                    pay.sell_way = SIConverter.TryStr(dr["sell_way"]);
                    pay.pay_card = SIConverter.TryStr(dr["pay_card"]);
                    pay.pay_money = SIConverter.TryDec(dr["pay_amount"]);
                    // pay_way gets the display name and pay_way1 gets the code.
                    pay.pay_way = SIConverter.TryStr(dr["pay_name"]);
                    pay.pay_way1 = SIConverter.TryStr(dr["pay_way"]);
                    result.pay_items.Add(pay);
                }
            }
            if (dt_vip != null && dt_vip.Rows.Count > 0)
            {
                // The first VIP row supplies the default card and points.
                var f = dt_vip.Rows[0];
                result.card_id = SIConverter.TryStr(f["card_id"]);
                result.vip_name = SIConverter.TryStr(f["vip_name"]);
                result.now_acc_num = SIConverter.TryDec(f["remain_acc"]); // 当前积分
                result.vip_acc_num = SIConverter.TryDec(f["acc_num"]); // 本次积分
                // When there are several VIP rows and the first is not the "会员消费积分" entry, the
                // first row of that kind replaces the defaults. If there is none, the first row's
                // values stay.
                if (dt_vip.Rows.Count > 1 && SIConverter.TryStr(f["oper_des"]) != "会员消费积分")
                {
                    foreach (DataRow m in dt_vip.Rows)
                    {
                        if (SIConverter.TryStr(m["oper_des"]) == "会员消费积分")
                        {
                            result.card_id = SIConverter.TryStr(m["card_id"]);
                            result.vip_name = SIConverter.TryStr(m["vip_name"]);
                            result.vip_acc_num = SIConverter.TryDec(m["acc_num"]);
                            result.now_acc_num = SIConverter.TryDec(m["remain_acc"]); // 当前积分
                            break;
                        }
                    }
                }
            }
            return result;
        }

        public List<CertBagDTO> QueryCertBagById(string id)
        {
            // A blank or whitespace id returns null, not an empty list.
            if (string.IsNullOrEmpty(id.Trim()))
            {
                return null;
            }

            List<Expression<Func<t_vip_certbags_set, Boolean>>> wheres = new List<Expression<Func<t_vip_certbags_set, bool>>>();
            // Matches any bag whose id contains the trimmed id as a substring, not only exact ids.
            wheres.Add(t => t.certbags_id.Contains(id.Trim()));

            var query_obj = Repository.t_vip_certbags_set;
            IQueryable<t_vip_certbags_set> query = query_obj.Select(o => o);
            // Each filter in the list is added with Where, so further conditions are combined with
            // AND.
            foreach (Expression<Func<t_vip_certbags_set, Boolean>> whereExpression in wheres)
            {
                query = query.Where(whereExpression);
            }
            var q_ord = query.OrderBy(e => e.certbags_id);
            var q_project = q_ord.Select(e => new CertBagDTO { id = e.certbags_id, name = e.certbags_name, price = e.certbags_price });
            return q_project.ToList();
        }
    }
}
