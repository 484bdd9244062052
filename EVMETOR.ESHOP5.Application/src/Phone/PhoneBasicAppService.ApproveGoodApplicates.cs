/*
 * Promotes pending item applications from t_bd_appitem_info into the item master t_bd_item_info.
 * It first rejects the whole request if any requested item number already has a master record. It
 * then checks each application row against required fields, lookup tables and system settings read
 * through SysSettingSrv, adding messages to the caller's err. Only if err is still blank does it
 * copy each row by raw SQL inside a serializable transaction, and mark the application approved.
 * The method returns false with err set, returns true after commit, or rethrows after rollback.
 */
using EVMETOR.ESHOP5.Application.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Phone
{
    public partial class PhoneBasicAppService: BaseAppService
    {
        /// <summary>
        /// 商品转正式档
        /// </summary>
        public bool ApproveGoodApplicates(string[] item_no, ref string err)
        {
            //校验
            var itemInfos = Repository.t_bd_item_info.Where(p => item_no.Contains(p.item_no)).ToList();
            // ToList never returns null, so the Count test decides. Any overlap stops the method
            // before any application is read.
            if (itemInfos != null && itemInfos.Count > 0)
            {
                // Aggregate with no seed is only reached with at least one element. Numbers "A"
                // and "B" give "[A], [B]".
                string strItem = itemInfos.Select(r => string.Format("[{0}]", r.item_no.Trim())).Aggregate((s1, s2) => s1 + ", " + s2);
                err = string.Format("审核失败，以下款号已存在商品档案：{0}", strItem);
                return false;
            }

            // Requested numbers with no application row are absent from apps and produce no
            // message.
            var apps = Repository.t_bd_appitem_info.Where(p => item_no.Contains(p.item_no)).ToList();
            foreach (var app in apps)
            {
                var query = app;
                if (query == null)
                {
                    err += string.Format("【{0}】信息不存在", query.item_no);
                }
                else if (query.approve_flag == "1")
                {
                    err += string.Format("【{0}】已被审核,无法重复操作", query.item_no);
                }
                // A self code is required only while bi_sub_have_set is "0", which is also the
                // value used when the setting is unset.
                if(string.IsNullOrEmpty(query.item_subno) && SysSettingSrv.GetSystemValByVarId("bi_sub_have_set", "0") == "0")
                {
                    err += string.Format("【{0}】自编码不能为空", query.item_no);
                }
                if (string.IsNullOrEmpty(query.item_clsno))
                {
                    err += string.Format("【{0}】类别不能为空", query.item_no);
                }
                if (string.IsNullOrEmpty(query.item_brand))
                {
                    err += string.Format("【{0}】品牌不能为空", query.item_no);
                    // From here on, a failed check appends its message and returns at once, so
                    // later rows are not checked.
                    return false;
                }
                if (string.IsNullOrEmpty(query.item_clsno))
                {
                    err += string.Format("【{0}】类别不能为空", query.item_no);
                    return false;
                }
                if (query.purchase_spec == null)
                {
                    err += string.Format("【{0}】进货规格不能为空", query.item_no);
                    return false;
                }
                // A zero or negative purchase spec gets the same message as a missing one.
                if (query.purchase_spec <= 0)
                {
                    err += string.Format("【{0}】进货规格不能为空", query.item_no);
                    return false;
                }
                // Names must be unique in the master unless bd_repeat_itemname is "1".
                if (SysSettingSrv.GetSystemValByVarId("bd_repeat_itemname", "0") != "1")
                {
                    if (Repository.t_bd_item_info.Any(p => p.item_name == query.item_name))
                    {
                        err += string.Format("【{0}】新增商品，名称已经存在", query.item_no);
                        return false;
                    }
                }
                if (SysSettingSrv.GetSystemValByVarId("item_cls_end", "0") == "1")
                {
                    var levelstr = SysSettingSrv.GetSystemValByVarId("item_cls_level", null);
                    // Codes are matched by prefix. A class is treated as
                    // non-leaf when some matching code is at least two characters longer. For
                    // example, "01" against "0101" gives 2 <= 4 - 2, so it is rejected.
                    var levelints = Repository.t_bd_item_cls.Where(p => p.item_clsno.StartsWith(query.item_clsno)).Max(p => (int?)p.item_clsno.Length) ?? 0;
                    // If no class code starts with the chosen code, levelints is 0 and this test
                    // passes. The existence check on t_bd_item_cls further down still applies.
                    if (query.item_clsno.Length <= levelints - 2)
                    {
                        err += string.Format("系统设置了只能选择末级类别编码", new object[] { });
                        return false;
                    }
                }
                // Self codes must be unique in the master while bi_code_repeatabili is "0".
                if (SysSettingSrv.GetSystemValByVarId("bi_code_repeatabili", "0") == "0")
                {
                    if (Repository.t_bd_item_info.Any(p => p.item_subno == query.item_subno))
                    {
                        err += string.Format("【{0}】商品自编码已经存在", query.item_no);
                        return false;
                    }
                }
                if (SysSettingSrv.GetSystemValByVarId("bd_need_supplier", "0") != "0")
                {
                    if (string.IsNullOrEmpty(query.main_supcust))
                    {
                        err += string.Format("【{0}】供应商不能为空", query.item_no);
                        return false;
                    }
                    // The supplier must exist with supcust_flag "S".
                    if (Repository.t_bd_supcust_info.Any(p => p.supcust_no == query.main_supcust && p.supcust_flag == "S") == false)
                    {
                        err += string.Format("【{0}】供应商不存在", query.item_no);
                        return false;
                    }
                }
                if (Repository.t_bd_item_brand.Any(p => p.item_brand == query.item_brand) == false)
                {
                    err += string.Format("【{0}】品牌不存在", query.item_no);
                    return false;
                }
                // The class must exist with item_flag "0", not just share a prefix as in the leaf
                // test.
                if (Repository.t_bd_item_cls.Any(p => p.item_clsno == query.item_clsno && p.item_flag == "0") == false)
                {
                    err += string.Format("【{0}】类别不存在", query.item_no);
                    return false;
                }
                if (SysSettingSrv.GetSystemValByVarId("bi_inprc_saleprc", "0") != "0")
                {
                    // Both prices go through SIConverter.TryDec with 0m as the fallback argument.
                    // The retail price must not be below the purchase price.
                    if (SIConverter.TryDec(query.sale_price, 0m) < SIConverter.TryDec(query.price, 0m))
                    {
                        err += string.Format("【{0}】零售价必须大于或等于进价", query.item_no);
                        return false;
                    }
                }
            }

            // Any text in err stops the approval here, including messages from the checks that did
            // not return and any text the caller passed in.
            if (!string.IsNullOrWhiteSpace(err))
            {
                return false;
            }
            // err is cleared so that a successful run hands back an empty string.
            err = string.Empty;
            // Serializable isolation keeps the inserts and flag updates for all items in one unit.
            using (var trans = this.Repository.Database.BeginTransaction(IsolationLevel.Serializable))
            {
                try
                {

                    foreach (var item in apps)
                    {
                        StringBuilder strSql = new StringBuilder();
                        strSql.Append(" insert into t_bd_item_info  ");
                        strSql.Append(" (item_no,item_subno,item_name,item_subname,item_clsno,item_brand,item_brandname,unit_no, item_size,product_area,price,base_price,sale_price,scheme_price, combine_sta  ,status,display_flag,  ");
                        strSql.Append(" po_cycle,so_cycle,automin_flag,en_dis,change_price,purchase_tax,sale_tax,purchase_spec,shipment_spec,item_supcust,main_supcust,item_sup_flag,sup_rate,item_stock,  ");
                        strSql.Append(" build_date,modify_date,stop_date,return_rate,abc,branch_price,item_rem,vip_price,sale_min_price,com_flag, vip_acc_flag,vip_acc_num,dpfm_type,base_price1,base_price2,base_price3,base_sn_flag,measure_flag,pro_code1,pro_code2,pro_code3,pro_code4,pro_code5,pro_code6,pro_code7,pro_code8,pro_code9,pro_code10,pro_code11,pro_code12,pro_code13,pro_code14,pro_code15,  ");
                        strSql.Append(" sale_flag,en_gift,valid_days,new_oper_id,modify_oper_id,memo,not_sale_days,vip_price2,vip_price3,vip_price4,vip_price5,base_price4,base_price5,base_price6,base_price7,base_price8, code_order, newprod_tiem, season_no, year_no, fabric_no, lining_no, price_property, safe_standard, exec_standard, model, item_level, size_group_id, color_group_id,item_picture,promote_flag,age_id) ");
                        // item_no is right-trimmed on the way into the master. sup_ly_rate from
                        // the application fills sup_rate, and oper_id fills new_oper_id.
                        strSql.Append(" select rtrim(item_no)as item_no,item_subno,item_name,item_subname,item_clsno,item_brand,item_brandname,unit_no,  ");
                        strSql.Append(" item_size,product_area,price,base_price,sale_price,scheme_price, combine_sta  ,status,display_flag, po_cycle,so_cycle,automin_flag,en_dis,change_price,purchase_tax,sale_tax,  ");
                        strSql.Append(" purchase_spec,shipment_spec,item_supcust,main_supcust,item_sup_flag,sup_ly_rate,item_stock,build_date,modify_date,stop_date,return_rate,abc,branch_price,item_rem,vip_price, sale_min_price,com_flag,  ");
                        // Null pro_code values become empty strings in the master.
                        strSql.Append(@" vip_acc_flag,vip_acc_num,dpfm_type,base_price1,base_price2,base_price3,base_sn_flag,measure_flag,isnull(pro_code1,''),isnull(pro_code2,''),isnull(pro_code3,''),isnull(pro_code4,''),isnull(pro_code5,''),isnull(pro_code6,''),  isnull(pro_code7,''),isnull(pro_code8,''),isnull(pro_code9,''),isnull(pro_code10,''),isnull(pro_code11,''),
                       isnull(pro_code12,''),isnull(pro_code13,''),isnull(pro_code14,''),isnull(pro_code15,''),");
                        // not_sale_days is always set to '0' for a newly approved item.
                        strSql.Append(" sale_flag,en_gift,valid_days,oper_id,modify_oper_id,memo,'0',vip_price2,vip_price3,vip_price4,vip_price5,base_price4,base_price5,base_price6,base_price7,base_price8, code_order, newprod_tiem, season_no, year_no, fabric_no, lining_no, price_property, safe_standard, exec_standard, model, item_level, size_group_id, color_group_id,item_picture,promote_flag,age_id ");
                        // The approve_flag = '0' filter copies nothing for a row that is already
                        // approved.
                        strSql.AppendFormat(" from t_bd_appitem_info where item_no=@item_no and approve_flag = '0' ;");
                        // All barcode requests for the item are copied, with modify_date stamped
                        // by the database clock.
                        strSql.Append(@"INSERT INTO t_bd_item_barcode ( item_no , item_barcode , modify_date , color_id , size_id )
	                    SELECT item_no , item_barcode , GETDATE() , color_id , size_id FROM t_bd_item_barcode_request WHERE item_no =@item_no ;");
                        SqlParameter[] parameters = {
					            new SqlParameter("@item_no", SqlDbType.VarChar,42)};
                        parameters[0].Value = item.item_no;

                        // The count covers rows affected by both statements. When it is zero, the
                        // method leaves without Commit, so the transaction is disposed uncommitted
                        // and earlier items in this loop are not kept.
                        if (this.Repository.Database.ExecuteSqlCommand(strSql.ToString(), parameters) <= 0)
                        {
                            err = string.Format("审核失败");
                            return false;
                        }
                        // The flag is saved per item inside the same transaction, so it is undone
                        // together with the inserts if a later item fails.
                        item.approve_flag = "1";
                        this.Repository.Save();
                    }

                    // Commit happens only after every application has been copied.
                    trans.Commit();
                    return true;
                }
                catch (Exception ex)
                {
                    // The transaction is rolled back before the exception goes back to the caller.
                    trans.Rollback();
                    throw ex;
                }

            }
        }
    }
}
