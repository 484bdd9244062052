/*
 * Builds the SQL text for a line-by-line report of approved purchase orders. Each order item's
 * quantities and amounts from its detail row appear beside totals and lists drawn from linked PI
 * sheets. GetSqlString holds a fixed SELECT with a {0} placeholder and gathers WHERE fragments
 * from the request conditions, the operator's granted branches and price-linked brand or class
 * rights. It then fills the placeholder and returns the text. The query names parameters such as
 * @beginDate only when the matching condition is non-blank, so the same conditions decide which
 * parameters must be bound. The DTO adds valid_date, read and written through a custom JSON date
 * converter.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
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
    public partial class PurOrderStatusAppService : BasePurchaseReportAppService<PurOrderStatusDTO>
    {
          /// <summary>
          /// Derived columns in the SELECT work as follows. unreal_qty is real_qty minus order_qty,
          /// so 10 and 4 give 6, and unreal_amt is that difference times valid_price. complete_rate
          /// is order_qty/real_qty, and a real_qty of 0 gives 0 instead of a divide error.
          /// Order_Validstatus compares dates as yyyy-mm-dd strings (style 120), so an order whose
          /// valid_date is today still counts as valid. Order_status maps codes 0 to 3 to labels
          /// and leaves any other code NULL.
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


              // Collects fragments that each begin with AND, so they can follow the 1=1 added at
              // the end.
              StringBuilder wheres = new StringBuilder();

              // This filter is always present, so only approved sheets with trans_no 'PO' are
              // reported and wheres is never empty.
              wheres.Append(@" AND ( m.trans_no = 'PO') AND  
                                  ( m.approve_flag='1') 

                           ");
              // A condition is used only when its key exists and its value is not blank after
              // trimming; the SQL then refers to @beginDate instead of embedding the value.
              if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
              {
                  wheres.Append("  and m.work_date >= @beginDate");
              }
              if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
              {
                  // Inclusive upper bound; with both dates given, the range is closed at each end.
                  wheres.Append(" and m.work_date <= @endDate ");
              }
              if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
              {
                  // LIKE acts as equality unless the parameter value carries wildcards such as %;
                  // the same holds for the other LIKE filters below.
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
                  // Matched exactly, against the same codes that Order_status turns into labels.
                  wheres.Append(" AND m.order_status = @order_Status");
              }
              //权限，门店即为总公司
              var grantBranchs = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
              // Operator id "1001" gets no branch restriction here; every other operator is
              // limited to the granted branches.
              if (currentOperId != "1001")
              {
                  if (!String.IsNullOrEmpty(grantBranchs))
                  {
                      // Only the first four characters of branch_no are compared, and grantBranchs
                      // is inserted as ready-made text, so it must already be a valid SQL value
                      // list.
                      wheres.Append(" AND left(m.branch_no,4) IN("+grantBranchs+")");
                  }
                  else
                  {
                      // No granted branch means no rows, because 1=2 is always false.
                      wheres.Append(" AND 1=2");
                  }
              }
              DataRightType dataType;
              string dataGrant;
              // Price data authorization decides whether brand or class rights apply at all; when
              // it is off, neither filter is added.
              bool hasPriceGrant = UsePriceDataAuthorization();
              // Reports through out parameters which kind of right the operator holds and the list
              // text to match against.
              bool hasDataGrant = CheckDataGrant(currentOperId, out dataType, out dataGrant);
              if (hasPriceGrant) //启用价格权限打开的情况,采购，采购退货，配货
              {
                  if (hasDataGrant) //有品牌权限
                  {
                      if (dataType == DataRightType.ByBrand)
                      {
                          //自动截取前两位或前一位,即取大小类
                          var one_level_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0"); //为1表示只截取一位,为零截取前两位或前一位
                          // With setting "1", the whole item_brand must be in the list. Otherwise
                          // its first two or first one characters may match, so brand 'AB12'
                          // passes with 'AB' or 'A' granted.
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
                          // Works like the prefix brand case, but on item_clsno; both {0}
                          // placeholders take dataGrant. Any dataType other than ByBrand and
                          // ByClass adds no filter.
                          wheres.AppendFormat(@" AND (left(b.item_clsno,2) IN({0}) OR left(b.item_clsno,1) IN({0})) ", dataGrant);
                      }
                  }
                  else
                  {
                      wheres.Append(" AND 1=2");//没有权限直接；
                  }
              }

              // Because wheres always holds the PO filter, this branch is always taken; 1=1 lets
              // the first fragment keep its leading AND.
              string str_where = (wheres.Length > 0 ? string.Format(" WHERE 1=1 {0}", wheres.ToString()) : "");
              // Fills the {0} after the joins, so every filter applies to rows already joined with
              // item, branch and t.
              string sqlstring = string.Format(sqlStr, str_where);
              return sqlstring;
          }
    }


    public partial class PurOrderStatusDTO : BaseReportDTO
    {

        /// <summary>
        /// 有效日期
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(EVMETOR.ESHOP5.Common.EvmetorDateTimeConverter))]
        public Nullable<DateTime> valid_date { get; set; }


        #region 属性编号名称

        #endregion
    }


}
