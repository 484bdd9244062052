using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Core.Interface;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// 采购订单执行状况 
    /// </summary>
    public class PurOrderStatusAppService : BasePurchaseReportAppService<PurOrderStatusDTO>
    {
          /// <summary>
          /// Builds the per-item rows for approved PO lines. sqlStr is a string.Format template
          /// whose {0} receives the WHERE clause, so any literal brace added to this SQL must be
          /// doubled.
          /// </summary>
          protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
          {
             
              //采购订单和商品表关联去商品等基础信息
              string sqlStr= @" SELECT  b.item_clsno,b.item_picture,
                                    item_clsname = (select item_clsname from t_bd_item_cls where t_bd_item_cls.item_clsno = b.item_clsno),      
                                    m.branch_no as branch_no,
                                    i.branch_name,
                                    m.sheet_no as sheet_no,
                                    STUFF((select ','+ t_pm_sheet_master.sheet_no from t_pm_sheet_detail left join t_pm_sheet_master on t_pm_sheet_detail.sheet_no=t_pm_sheet_master.sheet_no
                                           where  t_pm_sheet_master.trans_no='PI' and t_pm_sheet_master.approve_flag='1' and t_pm_sheet_master.voucher_no=m.sheet_no and
                                           t_pm_sheet_detail.item_no=d.item_no for xml path(''))
                                           ,1,1,'') as UsedByPI,
                                    m.valid_date,m.supcust_no, sup_name = (select sup_name from 
                                    t_bd_supcust_info where supcust_flag='S' 
                                    and t_bd_supcust_info.supcust_no = m.supcust_no), 
                                    dbo.fn_get_sup_name(m.supcust_no,'S') AS supcust_name,
                                    d.item_no, b.item_subno, b.item_name, 
                                    d.real_qty as real_qty, 
                                    d.real_qty*d.valid_price as order_amt, --采购金额
                                    d.order_qty as order_qty,
                                    isnull(t.real_amt,0) real_amt, --t.real_amt,--d.order_qty*d.valid_price as real_amt,  --到货金额

                                    d.real_qty - d.order_qty as unreal_qty, 
                                    d.send_qty as send_qty,
                                    ISNULL(t.in_send_qty, 0) as in_send_qty,
                                    d.send_qty - isnull(t.in_send_qty,0) as unsend_qty,
                  
                                    (d.real_qty-d.order_qty)*d.valid_price as unreal_amt, --未到货金额
                                     d.memo,

                                   (case m.order_status  when 0 then '未处理' 
                                    when 1 then '部分处理' when 2 then '已处理' when 3 then '已终止'
                                    end) as Order_status ,
       
                                   complete_rate = 
                                   isnull((case  d.real_qty when 0 then 0 else d.order_qty/d.real_qty end),0),
                                   (case when (convert(char(10),m.valid_date,120) >=  convert(char(10),getdate(),120)) then '有效' else '过期' end)
                                   as Order_Validstatus,

                                    (select code_name from dbo.t_bd_base_code where type_no = 'S1' 
                                    and code_id=b.pro_code1) as pro_code1,
                                    (select code_name from dbo.t_bd_base_code where type_no = 'S2'
                                     and code_id=b.pro_code2) as pro_code2,  
                                    (select code_name from dbo.t_bd_base_code where type_no = 'S3' 
                                    and code_id=b.pro_code3) as pro_code3,  
                                    (select code_name from dbo.t_bd_base_code where type_no = 'S4'
                                     and code_id=b.pro_code4) as pro_code4,  
                                    (select code_name from dbo.t_bd_base_code where type_no = 'S5'
                                     and code_id=b.pro_code5) as pro_code5,  
                                    (select code_name from dbo.t_bd_base_code where type_no = 'S6' 
                                    and code_id=b.pro_code6) as pro_code6  , 
                                    STUFF((select ','+ t_pm_sheet_master.memo from t_pm_sheet_master
                                           where  t_pm_sheet_master.trans_no='PI' and t_pm_sheet_master.approve_flag='1' and t_pm_sheet_master.voucher_no=m.sheet_no    
                                           and isnull(memo,'') <> '' for xml path(''))
                                           ,1,1,'') as pi_remark ,
                                    STUFF((select ','+ convert(varchar(20),t_pm_sheet_master.work_date,120) from t_pm_sheet_master
                                           where  t_pm_sheet_master.trans_no='PI' and t_pm_sheet_master.approve_flag='1' and t_pm_sheet_master.voucher_no=m.sheet_no for xml path(''))
                                           ,1,1,'') as pi_workdate
                             FROM t_pm_sheet_detail d JOIN
                                  t_pm_sheet_master m  ON d.sheet_no= m.sheet_no JOIN
                                  t_bd_item_info b  ON d.item_no = b.item_no JOIN
                                  t_bd_branch_info i ON m.branch_no=i.branch_no
                                  left Join (
                                   select distinct voucher_no,item_no,real_amt,real_qty,in_send_qty
                                   from
                                    ( select voucher_no,a.item_no,sum(real_amt) real_amt,SUM(real_qty) real_qty,SUM(send_qty) in_send_qty
                                      from ( select m1.voucher_no,d1.sheet_no,item_no,(valid_price * real_qty) as real_amt ,valid_price,real_qty,send_qty
											 from t_pm_sheet_detail d1 join t_pm_sheet_master m1 on d1.sheet_no = m1.sheet_no
											 where m1.voucher_no is not null and ISNULL(m1.voucher_no, '') <> ''

                                        )a
									  group by a.voucher_no,a.item_no  --按按单号和商品款号分组
                                    )k

                                   )t on d.item_no = t.item_no and m.sheet_no = t.voucher_no
                                {0}
                          ";


              // Every fragment starts with AND so that it can follow the "WHERE 1=1" added at the
              // end. The fragments can be appended in any order.
              StringBuilder wheres = new StringBuilder();

              // The base condition is always appended, so wheres is never empty and the WHERE
              // branch below is always taken.
              wheres.Append(@" AND ( m.trans_no = 'PO') AND  
                                  ( m.approve_flag='1') 

                           ");
              // Each filter is added only when its key is present and not blank. GetParams must
              // test the same keys in the same way, or the SQL will reference a parameter that was
              // never declared.
              if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
              {
                  wheres.Append("  and m.work_date >= @beginDate");
              }
              if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
              {
                  wheres.Append(" and m.work_date <= @endDate ");
              }
              if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
              {
                  // The LIKE filters here become prefix matches because GetParams appends "%" to
                  // the value.
                  wheres.Append(" AND m.supcust_no like @supcust_no");
              }
              if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
              {
                  wheres.Append(" AND d.item_no like @item_no");
              }
              if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
              {
                  wheres.Append(" AND b.item_clsno like @item_clsno");
              }
              if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
              {
                  wheres.Append(" AND m.sheet_no like @sheet_no");
              }
              if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
              {
                  wheres.Append(" AND m.branch_no like @branch_no");
              }
              if (conditions.ContainsKey("order_Status") && !string.IsNullOrEmpty(conditions["order_Status"].ToObject<string>().Trim()))
              {
                  // This is an exact match on the numeric status that the Order_status CASE turns
                  // into text.
                  wheres.Append(" AND m.order_status = @order_Status");
              }
              //权限，门店即为总公司
              var grantBranchs = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
              // Operator "1001" skips the branch restriction entirely.
              if (currentOperId != "1001")
              {
                  if (!String.IsNullOrEmpty(grantBranchs))
                  {
                      // grantBranchs is inserted as a ready-made IN list and compared with the
                      // first four characters of branch_no.
                      wheres.Append(" AND left(m.branch_no,4) IN("+grantBranchs+")");
                  }
                  else
                  {
                      // If the operator has no granted branches, 1=2 makes the report return no
                      // rows.
                      wheres.Append(" AND 1=2");
                  }
              }
              DataRightType dataType;
              string dataGrant;
              // The brand or class restriction applies only while price authorization is enabled.
              // When it is disabled, every brand and class passes.
              bool hasPriceGrant = UsePriceDataAuthorization();
              bool hasDataGrant = CheckDataGrant(currentOperId, out dataType, out dataGrant);
              if (hasPriceGrant) //启用价格权限打开的情况,采购，采购退货，配货
              {
                  if (hasDataGrant) //有品牌权限
                  {
                      // If dataType is neither ByBrand nor ByClass, no data-right filter is added.
                      if (dataType == DataRightType.ByBrand)
                      {
                          //自动截取前两位或前一位,即取大小类
                          var one_level_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0"); //为1表示只截取一位,为零截取前两位或前一位
                          // When the setting is "1", the whole brand code must be in the grant
                          // list. Otherwise the first two or the first one character is matched,
                          // so brand "0312" passes when "03" or "0" is granted.
                          if (one_level_6bit == "1")
                          {
                              wheres.AppendFormat(@" AND (b.item_brand IN({0})) ", dataGrant);
                          }
                          else
                          {
                              wheres.AppendFormat(@" AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ", dataGrant);
                          }
                          
                      }
                      else if (dataType == DataRightType.ByClass) //类别权限
                      {
                          // Class rights match the same way: class "0312" passes when "03" or "0"
                          // is granted.
                          wheres.AppendFormat(@" AND (left(b.item_clsno,2) IN({0}) OR left(b.item_clsno,1) IN({0})) ", dataGrant);
                      }
                  }
                  else
                  {
                      // With price authorization on and no data grant, the report returns no rows.
                      wheres.Append(" AND 1=2");//没有权限直接；
                  }
              }

              // wheres always holds the PO/approved condition, so this always produces "WHERE 1=1
              // AND ...".
              string str_where = (wheres.Length > 0 ? string.Format(" WHERE 1=1 {0}", wheres.ToString()) : "");
              string sqlstring = string.Format(sqlStr, str_where);
              return sqlstring;
          }
          /// <summary>
          /// These totals add up the per-line columns. complete_rate is a ratio, so it is not
          /// summed.
          /// </summary>
          protected override string GetSumSqlString()
          {
              return @" SUM(real_qty) AS real_qty ,SUM(order_amt) AS order_amt,SUM(order_qty) AS order_qty,SUM(real_amt) AS real_amt,
                      SUM(unreal_qty) AS unreal_qty,SUM(unreal_amt) AS unreal_amt,SUM(send_qty) AS send_qty,SUM(in_send_qty) AS in_send_qty,
                      SUM(unsend_qty) AS unsend_qty

                    ";
          }
          protected override string GetDefaultSort()
          {
              return "sheet_no asc";
          }
          /// <summary>
          /// This must mirror the conditions in GetSqlString exactly. A parameter is created only
          /// where the matching fragment was appended.
          /// </summary>
          protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
          {
              List<SqlParameter> parms = new List<SqlParameter>();
              if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
              {
                  var c_BeginTime = conditions["beginDate"].ToObject<DateTime?>();
                  // If the value converts to null, the lower bound falls back to 1900-01-01.
                  DateTime beginTime = new DateTime(1900, 1, 1, 0, 0, 0);
                  if (c_BeginTime != null)
                  {
                      beginTime = c_BeginTime.Value;
                  }
                  parms.Add(new SqlParameter("@beginDate", beginTime));
              }

              if (conditions.ContainsKey("endDate") && !String.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
              {
                  var c_EndTime = conditions["endDate"].ToObject<DateTime?>();
                  // If the value converts to null, the upper bound falls back to 9999-01-01.
                  DateTime endTime = new DateTime(9999, 1, 1, 0, 0, 0);
                  if (c_EndTime != null)
                  {
                      // When the end date is today or later and a time is supplied, that time
                      // becomes the upper bound instead of the end of the day.
                      if (c_EndTime.Value.Date.CompareTo(DateTime.Now.Date) >= 0 && time != null)
                      {
                          endTime = time.Value;
                      }
                      else
                      {
                          var cEndTime = c_EndTime.Value;
                          // Adding 23:59:59 makes a midnight value cover the whole day. A value
                          // that already carries a time is shifted by the same amount.
                          endTime = cEndTime.AddHours(23).AddMinutes(59).AddSeconds(59);
                      }
                  }
                  parms.Add(new SqlParameter("@endDate", endTime));
              }
             
              if (conditions.ContainsKey("supcust_no") && !String.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
              {
                  // The trailing "%" turns the LIKE in GetSqlString into a prefix match. The same
                  // applies to sheet_no, branch_no, item_no and item_clsno.
                  parms.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim() + "%"));
              }
              if (conditions.ContainsKey("sheet_no") && !String.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
              {
                  parms.Add(new SqlParameter("@sheet_no", conditions["sheet_no"].ToObject<string>().Trim() + "%"));
              }
              if (conditions.ContainsKey("branch_no") && !String.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
              {
                  parms.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
              }
              if (conditions.ContainsKey("order_Status") && !String.IsNullOrEmpty(conditions["order_Status"].ToObject<string>().Trim()))
              {
                  // The status value is passed as given, with no "%", because the SQL compares it
                  // with "=".
                  parms.Add(new SqlParameter("@order_Status", conditions["order_Status"].ToObject<string>().Trim()));
              }

              if (conditions.ContainsKey("item_no") && !String.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
              {
                  parms.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
              }
              if (conditions.ContainsKey("item_clsno") && !String.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
              {
                  parms.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
              }
              return parms;
          }
    }


    /// <summary>
    /// Property names match the column aliases produced by GetSqlString.
    /// </summary>
    public class PurOrderStatusDTO : BaseReportDTO
    {
        /// <summary>
        /// 采购门店
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// 门店名称
        /// </summary>
        public string branch_name { get; set; }

        /// <summary>
        /// 采购单号
        /// </summary>
        public string sheet_no { get; set; }

        /// <summary>
        /// 是否有效
        /// </summary>
        public string Order_Validstatus { get; set; }
        /// <summary>
        /// 有效日期
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(EVMETOR.ESHOP5.Common.EvmetorDateTimeConverter))]
        public Nullable<DateTime> valid_date { get; set; }

        /// <summary>
        /// 处理状态
        /// </summary>
        public string Order_status { get; set; }
        /// <summary>
        /// 商品编码
        /// </summary>
        public string item_no { get; set; }
        /// <summary>
        /// 商品名称
        /// </summary>
        public string item_name { get; set; }


        /// <summary>
        /// real_qty is the PO line's real_qty, and order_amt is real_qty times valid_price.
        /// </summary>
        public Nullable<decimal> real_qty { get; set; }
        public Nullable<decimal> order_amt { get; set; }
        public Nullable<decimal> order_qty { get; set; }
        public Nullable<decimal> real_amt { get; set; }
        /// <summary>
        /// unreal_qty = real_qty - order_qty, and unreal_amt multiplies that by valid_price. With
        /// real_qty 10, order_qty 4 and price 5, unreal_qty is 6 and unreal_amt is 30.
        /// </summary>
        public Nullable<decimal> unreal_qty { get; set; }
        public Nullable<decimal> unreal_amt { get; set; }
        public Nullable<decimal> send_qty { get; set; }

        /// <summary>
        /// in_send_qty is the sum of send_qty over sheets whose voucher_no is this order, for the
        /// same item. It is 0 when there are none.
        /// </summary>
        public Nullable<decimal> in_send_qty { get; set; }

        /// <summary>
        /// unsend_qty = send_qty - in_send_qty.
        /// </summary>
        public Nullable<decimal> unsend_qty { get; set; }

        /// <summary>
        /// complete_rate is order_qty divided by real_qty. It is 0 when real_qty is 0, so the
        /// division cannot fail.
        /// </summary>
        public Nullable<decimal> complete_rate { get; set; }

        /// <summary>
        /// 商品大类
        /// </summary>
        public string item_clsno { get; set; }

        public string item_clsname { get; set; }
        /// <summary>
        /// 供应商款号
        /// </summary>
        public string item_subno { get; set; }

        public string supcust_no { get; set; }
        public string supcust_name { get; set; }

        /// <summary>
        /// UsedByPI is a comma-separated list of approved PI sheet numbers that reference this
        /// order and contain this item. It is null when there are none.
        /// </summary>
        public string UsedByPI { get; set; }

        #region 属性编号名称
        public string pro_code1 { get; set; }
        public string pro_code2 { get; set; }
        public string pro_code3 { get; set; }
        public string pro_code4 { get; set; }
        public string pro_code5 { get; set; }
        public string pro_code6 { get; set; }
        /// <summary>
        /// pi_workdate is a comma-separated list of the work dates of approved PI sheets for this
        /// order, each in style 120 (yyyy-mm-dd hh:mi:ss).
        /// </summary>
        public string pi_workdate { get; set; }

        /// <summary>
        /// pi_remark is a comma-separated list of the non-empty memos of approved PI sheets for
        /// this order.
        /// </summary>
        public string  pi_remark { get; set; }

        #endregion
    }


}
