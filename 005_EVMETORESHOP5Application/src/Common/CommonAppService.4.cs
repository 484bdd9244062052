using Quartz.Util;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Pay.Contract;
using EVMETOR.ESHOP5.Domain.Pay.Implement; 
using EVMETOR.ESHOP5.Domain.Pur.Implement;
using EVMETOR.ESHOP5.Domain.Report.Implement;
using EVMETOR.ESHOP5.Domain.Rm.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.PublicComponent;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using System.Data.Common;
namespace EVMETOR.ESHOP5.Application.Common
{
    public partial class CommonAppService : BaseAppService
    {
        /// <summary>
        /// The result is filtered and paged in memory after loading the whole history table, and
        /// total is always set to 1.
        /// </summary>
        public List<BranchHisDTO> QueryBranchHises(string query, int? pageIndex, int? pageSize, out int total)
        {
            total = 1;
            List<t_bd_branch_info_his> list = this.Repository.t_bd_branch_info_his.ToList();
            if (!string.IsNullOrEmpty(query.Trim()) && !string.IsNullOrWhiteSpace(query.Trim()))
                list = list.Where(e => e.branch_no.Contains(query.Trim()) || e.branch_name.Contains(query.Trim())).ToList();

            IEnumerable<BranchHisDTO> dtos = list.Select(t => new BranchHisDTO() { id = t.branch_no, name = t.branch_name });

            // Paging applies only when both values are given; pageIndex is 1-based, so page 3 of
            // size 20 skips 40 rows.
            if (pageIndex.HasValue && pageSize.HasValue)
                dtos = dtos.OrderBy(i => i.id).Skip(pageSize.Value * (pageIndex.Value - 1)).Take(pageSize.Value);
            return dtos.ToList();
        }

        /// <summary>
        /// Returns 0 when the id is blank or nothing matches (msg set only for no match), 1 when a
        /// single record or an exact code match is found, otherwise the number of candidates with
        /// supDTO left empty but not null.
        /// </summary>
        public int QuerySupplyCustomerById(string id, out SupplyCustomerDTO supDTO, ref string msg)
        {
            List<t_bd_supcust_info> supCusts;
            supDTO = null;
            if (string.IsNullOrEmpty(id.Trim()))
                return 0;
            SupplyService suppSrv = new SupplyService();
            supCusts = suppSrv.GetSuppliesCustomers(id);
            if (supCusts == null || supCusts.Count == 0)
            {
                msg = string.Format("供应商或客户【{0}】不存在！",id);
                return 0;
            }
            else
            {
                supDTO = new SupplyCustomerDTO();
                if (supCusts.Count == 1)
                {
                    var supCust = supCusts.First();
                    supDTO.id = supCust.supcust_no;
                    supDTO.name = supCust.sup_name;
                    // Any flag other than S is shown as a customer.
                    supDTO.flag = supCust.supcust_flag == "S" ? "供应商" : "客户";
                    return 1;
                }
                else
                {
                    // With several candidates, an exact code match wins over the other matches.
                    var supCust_SO = supCusts.FirstOrDefault(p => p.supcust_no == id);
                    if (supCust_SO != null)
                    {
                        supDTO.id = supCust_SO.supcust_no;
                        supDTO.name = supCust_SO.sup_name;
                        supDTO.flag = supCust_SO.supcust_flag == "S" ? "供应商" : "客户";
                        return 1;
                    }
                    else
                    {
                        return supCusts.Count;
                    }
                }
            }
        }


        private void DealRelativeSupplyInfo(t_bd_supcust_info sup, SupplyDTO supDTO)
        {
            // The operator is copied only when the supplier has a non-blank operator id and that
            // operator is not blocked.
            if (sup.oper_id != null && !string.IsNullOrEmpty(sup.oper_id.Trim()))
            {
                t_sys_operator oper = _operSrv.GetOperator(sup.oper_id);
                if (!_operSrv.CheckIsBlockUp(oper))
                {
                    supDTO.oper_id = oper.oper_id;
                    supDTO.oper_name = oper.oper_name;
                }
            }
            if (!string.IsNullOrEmpty(sup.sale_way))
            {
                supDTO.sale_way = sup.sale_way;
                // The name is filled only when a distribution mode's trimmed code equals sale_way
                // exactly; otherwise only the code is kept.
                IList<t_bd_base_code> distRoutines = _bcSrv.GetSupplyDistModes();
                var distRoutine = distRoutines.FirstOrDefault(e => e.code_id.Trim() == sup.sale_way);
                if (distRoutine != null)
                {
                    supDTO.sale_way_name = distRoutine.code_name;
                }
            }
        }
        /// <summary>
        /// Maps a one-letter promotion range code to its display name; any unknown code becomes the
        /// other category.
        /// </summary>
        private string PromotionRangeConvert(string name)
        {
            switch (name)
            {
                case "A": return "全场";
                case "B": return "品牌";
                case "C": return "类别";
                case "I": return "商品";
                case "W": return "类别+品牌";
                case "O": return "类别或品牌"; 

                default: return "其他";
            }
        }
        //根据商品编号查询商品信息
        protected virtual IQueryable<t_bd_item_info> GetItemsByItemNo(string id,
           Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo)
        {
            // The text filter is applied on top of the base conditions, so it can only narrow
            // those results.
            IQueryable<t_bd_item_info> queryableItems = GetItemsByBaseWhere(dicQueryParams, curOperId, curBranchNo);
            string query = dicQueryParams.ContainsKey("query") ? System.Convert.ToString(dicQueryParams["query"]) : "";
            if (!string.IsNullOrEmpty(query))
            {
                queryableItems = queryableItems.Where(i =>
                     i.item_no.IndexOf(query) >= 0
                     || i.item_name.IndexOf(query) >= 0
                     || i.item_subno.IndexOf(query) >= 0
                     || i.item_rem.IndexOf(query) >= 0);
            }
            return queryableItems;
        }
        protected virtual IQueryable<t_bd_item_info> GetLikeQueryableItemsWithItemNameQuery(string curOperId, string itemNo)
        {
            IQueryable<t_bd_item_info> queryableItems = GetAllQueryableItems(curOperId);
            // An empty item number returns all items visible to the operator.
            if (!string.IsNullOrEmpty(itemNo))
            {
                queryableItems = queryableItems.Where(i => i.item_no.Contains(itemNo)
                    || i.item_subno.Contains(itemNo) || i.item_supcust.Contains(itemNo)
                    || i.item_rem.Contains(itemNo) || i.item_name.Contains(itemNo));
            }
            return queryableItems;
        }

        //处理会员姓名格式
        private void Get_vip_nameShowType(List<VipInfoDTO> valueList)
        {
            string strName = "";
            for (int i = 0; i < valueList.Count; i++)
            {
                strName = valueList[i].name;
                // Replaces the last character with an asterisk, so a four-character name keeps
                // three characters and a one-character name becomes a single asterisk.
                valueList[i].name = string.IsNullOrEmpty(strName) ? strName : strName.Substring(0, strName.Length - 1) + "*";
            }
        }
        /// <summary>
        /// Loads one receipt by flow number and returns null with the exception message in error if
        /// anything fails; the other parameters are not used by the query.
        /// </summary>
        public virtual PosPreviewDTO QueryPos(string flow_no, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, ref string error)
        {
            try
            {
                // The batch returns three result sets in a fixed order (items, payments, member
                // points), and CreatePosPreviewDTO reads them by position, so adding or reordering
                // a SELECT shifts every table index.
                string sql = @"
SELECT  a.flow_no,
        a.branch_no ,
        br.branch_name AS branch_name ,
        a.oper_date ,
        a.card_id ,
        a.card_no ,
        a.flow_id ,
        b.item_name ,
        a.item_no ,
        a.source_price ,
        a.sell_way ,
        a.oper_id ,
        o.oper_name AS oper_man ,
        ISNULL(sm.sale_name, '') AS sale_man ,
        sale_price = ( CASE a.sell_way WHEN 'A' THEN a.sale_price WHEN 'B' THEN -( a.sale_price ) WHEN 'C' THEN a.sale_price WHEN 'D' THEN -( a.sale_price ) END),
        sale_qty = ( CASE a.sell_way WHEN 'A' THEN a.sale_qnty WHEN 'B' THEN -( a.sale_qnty ) WHEN 'C' THEN a.sale_qnty WHEN 'D' THEN -( a.sale_qnty ) END ),
        sale_money = ( CASE a.sell_way WHEN 'A' THEN a.sale_money WHEN 'B' THEN -( a.sale_money ) WHEN 'C' THEN a.sale_money WHEN 'D' THEN -( a.sale_money ) END )
FROM    t_rm_saleflow a
        inner JOIN t_bd_item_info b ON a.item_no = b.item_no
        LEFT JOIN t_rm_saleman sm ON a.sale_man=sm.sale_id
        LEFT JOIN t_sys_operator o ON a.oper_id=o.oper_id
        LEFT JOIN t_bd_branch_info br ON a.branch_no = br.branch_no
WHERE   flow_no = @flow_no 

UNION ALL

SELECT  a.flow_no,
        a.branch_no ,
        br.branch_name AS branch_name ,
        a.oper_date ,
        a.card_id ,
        a.card_no ,
        a.flow_id ,
        b.item_name ,
        a.item_no ,
        a.source_price ,
        a.sell_way ,
        a.oper_id ,
        o.oper_name AS oper_man ,
        ISNULL(sm.sale_name, '') AS sale_man ,
        sale_price = ( CASE a.sell_way WHEN 'A' THEN a.sale_price WHEN 'B' THEN -( a.sale_price ) WHEN 'C' THEN a.sale_price WHEN 'D' THEN -( a.sale_price ) END),
        sale_qty = ( CASE a.sell_way WHEN 'A' THEN a.sale_qnty WHEN 'B' THEN -( a.sale_qnty ) WHEN 'C' THEN a.sale_qnty WHEN 'D' THEN -( a.sale_qnty ) END ),
        sale_money = ( CASE a.sell_way WHEN 'A' THEN a.sale_money WHEN 'B' THEN -( a.sale_money ) WHEN 'C' THEN a.sale_money WHEN 'D' THEN -( a.sale_money ) END )
FROM    t_rm_order_saleflow a
        inner JOIN t_bd_item_info b ON a.item_no = b.item_no
        LEFT JOIN t_rm_saleman sm ON a.sale_man=sm.sale_id
        LEFT JOIN t_sys_operator o ON a.oper_id=o.oper_id
        LEFT JOIN t_bd_branch_info br ON a.branch_no = br.branch_no
WHERE   flow_no = @flow_no 


SELECT  flow_id ,
        pay_card ,
        ( CASE t_rm_payflow.sell_way
            WHEN 'D' THEN ( SELECT pay_name FROM t_bd_payment_info WHERE pay_way = t_rm_payflow.pay_way AND pay_flag = '0') + '[找零]' 
            ELSE ( SELECT   pay_name FROM t_bd_payment_info WHERE ( pay_way = t_rm_payflow.pay_way AND pay_flag = '0') OR ( pay_way = t_rm_payflow.pay_way AND pay_flag = '1' AND pay_way = 'LEV')
                 )
          END ) AS pay_name ,
        ( CASE t_rm_payflow.sell_way WHEN 'B' THEN -t_rm_payflow.sale_amount
            ELSE t_rm_payflow.sale_amount
          END ) AS sale_amount ,
        sell_way ,
        pay_way ,
        pay_amount
FROM    t_rm_payflow
WHERE   flow_no = @flow_no OR ( flow_no = @flow_no + 'A' AND pay_way = 'LEV') 
        
SELECT  a.card_id ,
        a.acc_num ,
        ISNULL(b.acc_num,0) - ISNULL(b.dec_num,0) as  now_acc_num ,
        dbo.fn_getName_Tel_Show('0',b.vip_name) as vip_name,
        a.db_flag,a.oper_des,
        ISNULL(a.remain_acc, a.acc_num) AS remain_acc
FROM    t_rm_vip_acclist a
        LEFT JOIN t_rm_vip_info b ON a.card_id = b.card_id
WHERE   flow_no = @flow_no ";

                // The connection comes from the connection string and is not the context's own, so
                // this query runs outside any Entity Framework transaction; the adapter opens and
                // closes it during Fill.
                SqlCommand queryForPosPreviewCommand = new SqlCommand(sql, new SqlConnection(this.Repository.Database.Connection.ConnectionString));
                queryForPosPreviewCommand.CommandTimeout = 360;
                queryForPosPreviewCommand.Parameters.Add(new SqlParameter("@flow_no", flow_no));
                DataSet ds = new DataSet();
                SqlDataAdapter sda = new SqlDataAdapter(queryForPosPreviewCommand);
                sda.Fill(ds);
                PosPreviewDTO posPreviewDto = CreatePosPreviewDTO(ds);
                return posPreviewDto;
            }
            catch (Exception e)
            {
                error = e.Message;
                return null; 
            }
        }

        private PosPreviewDTO CreatePosPreviewDTO(DataSet ds)
        {
            PosPreviewDTO posPreviewDto = new PosPreviewDTO();

            // Table 0 is the items union, table 1 the payments and table 2 the member point rows,
            // matching the SELECT order in QueryPos.
            DataTable dtItem = ds.Tables[0];
            DataTable dtPay = ds.Tables[1];
            DataTable dtVipInfo = ds.Tables[2];

            // Header fields come from the first item row only, so a receipt with no item rows
            // yields empty header fields and zero totals even when payments exist.
            if (dtItem != null && dtItem.Rows.Count > 0)
            {
                DataRow dr = dtItem.Rows[0];
                posPreviewDto.flow_no = SIConverter.TryStr(dr["flow_no"]);
                posPreviewDto.branch_no = SIConverter.TryStr(dr["branch_no"]);
                posPreviewDto.branch_name = SIConverter.TryStr(dr["branch_name"]);
                posPreviewDto.oper_man = SIConverter.TryStr(dr["oper_man"]);
                posPreviewDto.sale_date = SIConverter.TryStr(dr["oper_date"]);
                List<string> lstSaleMans = new List<string>();
                foreach (DataRow row in dtItem.Rows)
                {
                    PosSaleItemDTO pitem = new PosSaleItemDTO();
                    pitem.flow_id = SIConverter.TryInt(row["flow_id"]);
                    pitem.item_no = SIConverter.TryStr(row["item_no"]);
                    pitem.item_name = SIConverter.TryStr(row["item_name"]);
                    pitem.sale_price = SIConverter.TryDec(row["sale_price"]);
                    pitem.sale_qty = SIConverter.TryDec(row["sale_qty"]);
                    pitem.source_price = SIConverter.TryDec(row["source_price"]);
                    pitem.sale_money = SIConverter.TryDec(row["sale_money"]);
                    pitem.sell_way = SIConverter.TryStr(row["sell_way"]);
                    // A blank salesperson is shown as the default salesperson so that every line
                    // has a name for the joined list.
                    pitem.sale_man = SIConverter.TryStr(row["sale_man"]).Trim() != "" ? SIConverter.TryStr(row["sale_man"]).Trim() : "默认营业员";
                    // Each salesperson is listed once, in the order first seen, and the list is
                    // joined with commas.
                    if (!lstSaleMans.Contains(pitem.sale_man))
                        lstSaleMans.Add(pitem.sale_man);
                    posPreviewDto.sale_items.Add(pitem);
                    posPreviewDto.pos_qty += pitem.sale_qty;
                    posPreviewDto.pos_amt += pitem.sale_money;
                    // Worked example for a normal sale: source price 10, sale price 8 and quantity
                    // 3 add 6 to the discount.
                    posPreviewDto.discount_amt += (pitem.source_price - pitem.sale_price) * pitem.sale_qty;
                }
                posPreviewDto.sale_man = string.Join(",", lstSaleMans);
            }
            if (dtPay != null)
            {
                foreach (DataRow row in dtPay.Rows)
                {
                    PosPayItemDTO payItem = new PosPayItemDTO();
                    payItem.flow_id = SIConverter.TryInt(row["flow_id"]);
                    payItem.sell_way = SIConverter.TryStr(row["sell_way"]);
                    payItem.pay_card = SIConverter.TryStr(row["pay_card"]);
                    payItem.pay_money = SIConverter.TryDec(row["pay_amount"]);
                    payItem.pay_way = SIConverter.TryStr(row["pay_name"]);
                    payItem.pay_way1 = SIConverter.TryStr(row["pay_way"]);
                    posPreviewDto.pay_items.Add(payItem);
                }
            }
            // Point fields come from the first row by default; when there are several rows and the
            // first is not the consumption points row, the first consumption points row replaces
            // them.
            if (dtVipInfo != null && dtVipInfo.Rows.Count > 0)
            {
                DataRow dr = dtVipInfo.Rows[0];
                posPreviewDto.card_id = SIConverter.TryStr(dr["card_id"]);
                posPreviewDto.vip_name = SIConverter.TryStr(dr["vip_name"]);
                // The shown balance is remain_acc, which the SQL falls back to acc_num when null,
                // not the computed now_acc_num column.
                posPreviewDto.now_acc_num = SIConverter.TryDec(dr["remain_acc"]);
                posPreviewDto.vip_acc_num = SIConverter.TryDec(dr["acc_num"]);
                if (dtVipInfo.Rows.Count > 1 && SIConverter.TryStr(dr["oper_des"]) != "会员消费积分")
                {
                    foreach (DataRow dr1 in dtVipInfo.Rows)
                    {
                        if (SIConverter.TryStr(dr1["oper_des"]) == "会员消费积分")
                        {
                            posPreviewDto.card_id = SIConverter.TryStr(dr1["card_id"]);
                            posPreviewDto.vip_name = SIConverter.TryStr(dr1["vip_name"]);
                            posPreviewDto.vip_acc_num = SIConverter.TryDec(dr1["acc_num"]);
                            posPreviewDto.now_acc_num = SIConverter.TryDec(dr1["remain_acc"]);
                            break;
                        }
                    }
                }
            }
            return posPreviewDto;
        }

        private BranchDTO Convert(t_bd_branch_info b)
        {
            BranchDTO dto = new BranchDTO() { id = b.branch_no, name = b.branch_name, man = b.branch_man, tel = b.branch_tel };
            return dto;
        }
        private BranchAreaDTO Convert(t_bd_branch_area b)
        {
            BranchAreaDTO dto = new BranchAreaDTO() { id = b.branch_clsno, name = b.branch_clsname };
            return dto;
        }

        private SupplyDTO Convert(t_bd_supcust_info s)
        {
            SupplyDTO dto = new SupplyDTO() { id = s.supcust_no, name = s.sup_name, oper_id = s.oper_id };
            return dto;
        }

        private OperDTO Convert(t_sys_operator o)
        {
            OperDTO dto = new OperDTO() { id = o.oper_id, name = o.oper_name };
            return dto;
        }

        private SupplyAreaDTO Convert(t_bd_supcust_cls c)
        {
            SupplyAreaDTO dto = new SupplyAreaDTO() { id = c.supcust_clsno, name = c.supcust_clsname };
            return dto;
        }

        private ItemBrandDTO Convert(t_bd_item_brand b)
        {
            // Display names take the form [code]name with both parts trimmed.
            ItemBrandDTO dto = new ItemBrandDTO() { id = b.item_brand, name = "[" + b.item_brand.Trim() + "]" + b.item_brandname.Trim(), pid = b.brand_parent };
            return dto;
        }

        private ItemSupplyDTO ConvertItemSupply(t_bd_supcust_info s)
        {
            ItemSupplyDTO dto = new ItemSupplyDTO() { id = s.supcust_no, name = "[" + s.supcust_no.Trim() + "]" + s.sup_name, oper_id = s.oper_id };
            return dto;
        }

        private ItemClassDTO Convert(t_bd_item_cls c)
        {
            ItemClassDTO dto = new ItemClassDTO() { id = c.item_clsno, name = "[" + c.item_clsno.Trim() + "]" + c.item_clsname, pid = c.cls_parent };
            return dto;
        }

        /// <summary>
        /// 获取系统参数值
        /// </summary>
        private string GetSystemValByVarId(string varId, string defaultVal = null)
        {
            return ConfigManager.GetDBConfig<string>(varId, defaultVal);
        }
        public string GetSystemVal(string varId, string defaultVal = null)
        {
            return GetSystemValByVarId(varId, defaultVal);
        }

        /// <summary>
        /// Inserts only when the variable does not exist yet, so an existing value is never
        /// changed; the method returns true in both cases.
        /// </summary>
        public bool InsertSysValue(string sysVarId, string sysValue)
        {
            string sql = @" IF NOT EXISTS (SELECT 1 FROM t_sys_system (NOLOCK) WHERE sys_var_id=@sys_var_id)
                            BEGIN
	                            INSERT INTO t_sys_system (sys_var_id, sys_var_value) VALUES (@sys_var_id, @sys_var_value)
                            END";
            this.Repository.Database.ExecuteSqlCommand(sql,
                        new SqlParameter("@sys_var_id", sysVarId),
                        new SqlParameter("@sys_var_value", sysValue));
            return true;
        }
        #region  专门给供应商授权使用
        /// <summary>
        /// 供应商授权
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="list"></param>
        /// <returns></returns>
        public List<SupplyDTO> SupCustGrant(Dictionary<string, string> conditions, List<SupplyDTO> list)
        {
            // Missing keys fall back to defaults; a present flag value that is not true or false
            // makes bool.Parse throw.
            string OperId = conditions.ContainsKey("OperId") ? SIConverter.TryStr(conditions["OperId"]) : "";
            string TradeType = conditions.ContainsKey("TradeType") ? SIConverter.TryStr(conditions["TradeType"]) : "0";
            bool IsBranchLeague = conditions.ContainsKey("IsBranchLeague") ? bool.Parse(SIConverter.TryStr(conditions["IsBranchLeague"], "false")) : false;
            var currentBranchNo = conditions.ContainsKey("branch_no") ? SIConverter.TryStr(conditions["branch_no"]) : "";
            string BranchHeader = conditions.ContainsKey("BranchHeader") ? SIConverter.TryStr(conditions["BranchHeader"]) : "0000";
            bool blShowSupName = conditions.ContainsKey("IsSupVisible") ? bool.Parse(SIConverter.TryStr(conditions["IsSupVisible"], "false")) : false;
            // No authorisation or filtering is done for an empty list, an empty operator or
            // operator 1001; the list is returned unchanged.
            if (list != null && list.Any() && OperId != "" && OperId != "1001")
            {
                // Trade type 1 checks authorisation against the current branch, all other types
                // against the header branch.
                string _branchHeader = TradeType == "1" ? currentBranchNo : BranchHeader;

                list.ForEach(x =>
                {
                    BranchSupplierAuthDTO tmp;
                    x.blShowSupName = blShowSupName;
                    x.a = TradeSchemeSupplyConst.TryGetAuthorized(_branchHeader, x.id, out tmp);
                    if (x.a == TradeSchemeSupplyConst.NoGranted)
                    {
                        x.authorized = "0";
                    }
                    else
                    {
                        x.authorized = "1";
                        x.auth = tmp;
                    } 
                });
                // League branches keep their own suppliers, head office suppliers and authorised
                // ones; other non-head-office branches keep only head office suppliers.
                if (IsBranchLeague)
                {
                    list = list.Where(x => x.branch_no == currentBranchNo || x.branch_no == "0000" || x.authorized=="1").ToList();
                }
                else if (currentBranchNo != "0000")
                {
                    list = list.Where(x => x.branch_no == "0000").ToList();
                }
               
            }
            return list;
        }

        #endregion

        /// <summary>
        /// Demo mode always counts as registered; otherwise the setting must hold a non-blank
        /// value.
        /// </summary>
        public bool WapRegisterService()
        {
            bool registered = false;
            t_sys_system sysValue = ConfigManager.GetConfig("vafunc_26", false);
            if (sysValue != null && !string.IsNullOrWhiteSpace(sysValue.sys_var_value))
            {
                registered = true;
            }
            if (!GlobalContext.Gvar.IsDemo && !registered)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 中文首码
        /// </summary>
        /// <param name="strchar"></param>
        /// <returns></returns>
        public List<string> GetChineseCap(string strchar)
        {
            List<string> result = new List<string>();
            try
            {
                // The database function result is trimmed and cut to at most 10 characters.
                string sql = "select top 1 dbo.f_get_zjm(@strchar)sysobjects";
                string CapName = "";
                SqlCommand queryForPosPreviewCommand = new SqlCommand(sql, new SqlConnection(this.Repository.Database.Connection.ConnectionString));
                queryForPosPreviewCommand.CommandTimeout = 360;
                queryForPosPreviewCommand.Parameters.Add(new SqlParameter("@strchar", strchar));
                DataSet ds = new DataSet();
                SqlDataAdapter sda = new SqlDataAdapter(queryForPosPreviewCommand);
                sda.Fill(ds);
                if (ds != null && ds.Tables.Count > 0 && ds.Tables[0] != null && ds.Tables[0].Rows.Count > 0)
                {
                    CapName = ds.Tables[0].Rows[0][0].ToString().Trim();
                    if (CapName.Length > 10)
                    {
                        CapName = CapName.Substring(0, 10);
                    }
                }
                // On success the list holds exactly one entry, which is empty when the query
                // returns no row; on any exception the list is returned empty.
                result.Add(CapName);
            }
            catch (Exception)
            { 
            }
            return result;
        }

        /// <summary>
        /// 商品默认信息
        /// </summary>
        /// <returns></returns>
        public List<t_bd_item_setup> GetDefaultItemValue()
        {
            List<t_bd_item_setup> results = new List<t_bd_item_setup>();
            // Each lookup uses top(1) so duplicate codes cannot multiply the setup rows; the unit
            // subquery matches the name to unit_no and returns the code.
            string sql = @"select a.*,
                                (select top(1) item_brandname from t_bd_item_brand where item_brand=a.item_brand) as item_brandname,
                                (select top(1) item_clsname from t_bd_item_cls where item_clsno=a.item_clsno) as item_clsname,
                                (select top(1) season_name from t_bd_season_code where season_id=a.season_no) as season_name,
                                (select top(1) code_id from t_bd_base_code  where type_no='DW' AND code_name=unit_no) as unit_name, 
                                (select top(1) sup_name from t_bd_supcust_info where supcust_no=a.main_supcust) as main_supcustname 
                                 from t_bd_item_setup a";
            results = Repository.Database.SqlQuery<t_bd_item_setup>(sql).ToList();
            return results;
        }

    }
}
