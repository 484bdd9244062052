/*
 * Approves a pending item application and turns it into a real item. The application row is loaded
 * from t_bd_appitem_info by item_no and run through a chain of checks: required fields, item
 * number and name uniqueness in t_bd_item_info, and several checks switched on by values read
 * through SysSettingSrv. The first failing check sets the ref err message and returns false before
 * anything is written. When every check passes, one INSERT…SELECT copies the application into
 * t_bd_item_info and the application's approve_flag is set to "1", both inside one serializable
 * transaction.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.PublicComponent;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Phone
{
    public partial class PhoneBasicAppService : BaseAppService
    {
        #region   删除-商品审核

        #endregion

        #region   审核-商品审核
        /// <summary>
        /// Returns true only after the item row is inserted and the application is marked approved.
        /// Validation failures return false with err set. Database exceptions are rethrown after
        /// the transaction is rolled back.
        /// </summary>
        public bool ApproveGoodApplicate(string item_no,
                         ref string err)
        {
            // The entity loaded here is the one whose approve_flag is changed and saved at the
            // end, so this lookup and the final save act on the same row.
            var query = Repository.t_bd_appitem_info.FirstOrDefault(p => p.item_no == item_no);
            if (query == null)
            {
                err = string.Format("信息不存在");
                return false;
            }

            // Only "1" is rejected here. The INSERT below selects only rows whose approve_flag is
            // '0', so any other flag value passes this check but inserts nothing and ends as
            // "审核失败".
            if (query.approve_flag == "1")
            {
                err = "已被审核,无法重复操作";
                return false;
            }

            if (string.IsNullOrEmpty(query.item_subno))
            {
                err = string.Format("自编码不能为空");
                return false;
            }

            if (string.IsNullOrEmpty(query.item_clsno))
            {
                err = string.Format("类别不能为空");
                return false;
            }

            if (string.IsNullOrEmpty(query.item_brand))
            {
                err = string.Format("品牌不能为空");
                return false;
            }

            if (string.IsNullOrEmpty(query.item_clsno))
            {
                err = string.Format("类别不能为空");
                return false;
            }


            // A purchase spec must be present and positive. A missing value and a zero or negative
            // value get the same message.
            if (!query.purchase_spec.HasValue)
            {
                err = string.Format("进货规格不能为空");
                return false;
            }

            if (query.purchase_spec.Value <= 0)
            {
                err = string.Format("进货规格不能为空");
                return false;
            }

            // The application's item_no must not already be used in the item master table, or the
            // insert would create a duplicate item.
            if (Repository.t_bd_item_info.Any(p => p.item_no == query.item_no))
            {
                err = string.Format("商品款号已经存在");
                return false;
            }

            // Duplicate item names are rejected unless the setting bd_repeat_itemname is exactly
            // "1".
            if (SysSettingSrv.GetSystemValByVarId("bd_repeat_itemname", "0") != "1")
            {
                if (Repository.t_bd_item_info.Any(p => p.item_name == query.item_name))
                {
                    err = string.Format("新增商品，名称已经存在");
                    return false;
                }
            }

            #region 检验类要编码
            // The category-depth check runs only when item_cls_end is "1".
            if (SysSettingSrv.GetSystemValByVarId("item_cls_end", "0") == "1")
            {
                var clslevel = SysSettingSrv.GetSystemValByVarId("item_cls_level", null);
                // Longest category code that begins with this one. E.g. "01" with "010203" present
                // gives 2 <= 6 - 2, so it is rejected. "010203" itself gives 6 <= 4, so it passes.
                var maxclslevel = Repository.t_bd_item_cls.Where(p => p.item_clsno.StartsWith(query.item_clsno)).Select(p => (int?)p.item_clsno.Length).Max() ?? 0;
                if (query.item_clsno.Length <= maxclslevel - 2)
                {
                    err = string.Format("系统设置了只能选择末级类别编码");
                    return false;
                }
            }
            #endregion

            #region 自编码检查是否重复

            //自编码检查是否重复
            if (SysSettingSrv.GetSystemValByVarId("bi_code_repeatabili", "0") == "1")
            {
                // The sub-code must be unique among existing items only when bi_code_repeatabili
                // is "1".
                if (Repository.t_bd_item_info.Any(p => p.item_subno == query.item_subno))
                {
                    err = string.Format("商品自编码已经存在");
                    return false;
                }
            }

            #endregion
            #region 供应商
            // Any setting value other than "0" makes a supplier mandatory. The supplier must then
            // exist in t_bd_supcust_info with supcust_flag "S".
            if (SysSettingSrv.GetSystemValByVarId("bd_need_supplier", "0") != "0")
            {
                if (string.IsNullOrEmpty(query.main_supcust))
                {
                    err = string.Format("供应商不能为空");
                    return false;
                }
                else
                {
                    if (!Repository.t_bd_supcust_info.Any(p => p.supcust_no == query.main_supcust && p.supcust_flag == "S"))
                    {
                        err = string.Format("供应商不存在");
                        return false;
                    }
                }
            }
            #endregion
            #region 品牌
            if (!Repository.t_bd_item_brand.Any(p => p.item_brand == query.item_brand))
            {
                err = string.Format("品牌不存在");
                return false;
            }
            #endregion

            #region 类别不存在
            // The category must exist with item_flag "0". Other flag values count as not found.
            if (!Repository.t_bd_item_cls.Any(p => p.item_clsno == query.item_clsno && p.item_flag == "0"))
            {
                err = string.Format("类别不存在");
                return false;
            }
            #endregion

            if (SysSettingSrv.GetSystemValByVarId("bi_inprc_saleprc", "0") != "0")
            {
                // Both prices go through TryDec before they are compared. Equal prices pass, so a
                // sale price of 10 with a cost of 10 is accepted, while 9.5 against 10 is
                // rejected.
                if (query.sale_price.TryDec() < query.price.TryDec())
                {
                    err = ("零售价必须大于或等于进价");
                    return false;
                }
            }

            // The INSERT…SELECT matches columns by position, so both lists must stay aligned.
            // sup_rate takes the source's sup_ly_rate, new_oper_id takes oper_id, and
            // not_sale_days is set to the literal '0'. item_no is right-trimmed, and null
            // pro_code1..6 become empty strings.
            StringBuilder sqlstr = new StringBuilder();
            sqlstr.Append(" insert into t_bd_item_info  ");
            sqlstr.Append(" (item_no,item_subno,item_name,item_subname,item_clsno,item_brand,item_brandname,unit_no,  ");
            sqlstr.Append(" item_size,product_area,price,base_price,sale_price,scheme_price, combine_sta  ,status,display_flag,  ");
            sqlstr.Append(" po_cycle,so_cycle,automin_flag,en_dis,change_price,purchase_tax,sale_tax,  ");
            sqlstr.Append(" purchase_spec,shipment_spec,item_supcust,main_supcust,item_sup_flag,sup_rate,item_stock,  ");
            sqlstr.Append(" build_date,modify_date,stop_date,return_rate,abc,branch_price,item_rem,vip_price,  ");
            sqlstr.Append(" sale_min_price,com_flag,  ");
            sqlstr.Append(" vip_acc_flag,vip_acc_num,dpfm_type,base_price1,base_price2,base_price3,base_sn_flag,measure_flag,pro_code1,pro_code2,pro_code3,pro_code4,pro_code5,pro_code6,  ");
            sqlstr.Append(" sale_flag,en_gift,valid_days,new_oper_id,modify_oper_id,memo,not_sale_days,vip_price2,vip_price3,vip_price4,vip_price5,base_price4,base_price5,base_price6,base_price7,base_price8,item_picture) ");
            sqlstr.Append("  select rtrim(item_no)as item_no,item_subno,item_name,item_subname,item_clsno,item_brand,item_brandname,unit_no,  ");
            sqlstr.Append("   item_size,product_area,price,base_price,sale_price,scheme_price, combine_sta  ,status,display_flag,  ");
            sqlstr.Append("   po_cycle,so_cycle,automin_flag,en_dis,change_price,purchase_tax,sale_tax,  ");
            sqlstr.Append("  purchase_spec,shipment_spec,item_supcust,main_supcust,item_sup_flag,sup_ly_rate,item_stock,  ");
            sqlstr.Append("  build_date,modify_date,stop_date,return_rate,abc,branch_price,item_rem,vip_price,  ");
            sqlstr.Append(" sale_min_price,com_flag,  ");
            sqlstr.Append(" vip_acc_flag,vip_acc_num,dpfm_type,base_price1,base_price2,base_price3,base_sn_flag,measure_flag,isnull(pro_code1,''),isnull(pro_code2,''),isnull(pro_code3,''),isnull(pro_code4,''),isnull(pro_code5,''),isnull(pro_code6,''),  ");
            sqlstr.Append(" sale_flag,en_gift,valid_days,oper_id,modify_oper_id,memo,'0',vip_price2,vip_price3,vip_price4,vip_price5,base_price4,base_price5,base_price6,base_price7,base_price8,item_picture");
            sqlstr.Append(" from t_bd_appitem_info");
            sqlstr.Append(" where item_no =@item_no and approve_flag = '0' ");

            // The item number is sent as a VarChar(42) parameter rather than being concatenated
            // into the SQL text.
            var arParms = new SqlParameter[]{ 
                                            new SqlParameter("@item_no", System.Data.SqlDbType.VarChar,42)
                                        };
            arParms[0].Value = query.item_no;
            // The insert and the flag update share one serializable transaction, so either both
            // are committed or neither is.
            using (var trans = Repository.Database.BeginTransaction(System.Data.IsolationLevel.Serializable))
            {
                try
                {
                    var n = this.Repository.Database.ExecuteSqlCommand(sqlstr.ToString(), arParms);
                    // n is the number of rows inserted. It is zero when the application row no
                    // longer has approve_flag '0' when the statement runs. Returning here leaves
                    // the transaction uncommitted, and disposing it discards the work.
                    if (n <= 0)
                    {
                        err = "审核失败";
                        return false;
                    }

                    // Setting the flag on the tracked entity and saving before the commit keeps
                    // the application from being approved a second time.
                    query.approve_flag = "1";
                    Repository.Save();

                    trans.Commit();

                    return true;

                }
                catch (Exception ex)
                {
                    // Rolling back undoes any rows already inserted before the exception reaches
                    // the caller.
                    trans.Rollback();
                    throw ex;
                }
            }
        }
        #endregion

    }
}
