/*
 * Checks and rewrites a pending new-item application sent from the phone client, returning false
 * with a message in err at the first failed rule. It first applies fixed defaults and reads system
 * settings through GetSystemValByVarId, which decide whether the item number, name and self code
 * are generated by AutoCreateNo or normalized by GetPLU. It then validates required fields, prices
 * and tax ranges, and checks uniqueness against the master item table and the existence of the
 * supplier, class and brand. If all of that passes, it builds a t_bd_appitem_info carrying a fixed
 * list of editable columns and parses the barcode list. Inside one serializable transaction it
 * replaces the application's barcode requests, updates the listed columns and saves, committing
 * only when every step succeeds.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.PublicComponent;
using System;
using System.Linq;
using System.Data.SqlClient;
using Newtonsoft.Json;
using System.Text;
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.Phone
{
    public partial class PhoneBasicAppService : BaseAppService
    {
        /// <summary>
        /// 修改商品新增申请
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public bool ModifyGoodApplicate(GoodApplicateDTO entity, ref string err)
        {
            // Whatever the client sent is overwritten with fixed values: status, package ratio,
            // sale flag, purchase spec and stock type.
            entity.status = "1";
            entity.package_ratio = 1;
            entity.sale_flag = "0";
            entity.purchase_spec = Convert.ToDecimal(1);
            entity.stock_type = "B";
            // A blank sub name falls back to the full item name. The automatic naming further down
            // can overwrite it again.
            entity.item_subname = string.IsNullOrWhiteSpace(entity.item_subname) ? entity.item_name : entity.item_subname;
            // Every setting is read once at the start. An empty or "0" default means the feature
            // is off unless it is configured.
            string viewPara = GetSystemValByVarId("bi_auto_itemno_set", "");
            string setViewPara = GetSystemValByVarId("bi_auto_subno_set", "");
            string nameView = GetSystemValByVarId("bi_auto_name_set", "");
            string pluView = GetSystemValByVarId("verify_plu", "");//商品编码校验
            bool pluScaleNo = GetSystemValByVarId("weightno_set", "0") == "1";//启用标签秤码
            string subnoHave = GetSystemValByVarId("bi_sub_have_set", "0");//启用无自编码
            string item_barocode = GetSystemValByVarId("bi_code_repeatabili", "0");//允许商品条码重复
            // A number is generated only when the client left item_no empty and a pattern is
            // configured. A number the client supplied instead goes through GetPLU when verify_plu
            // is "1", and generated numbers never do.
            if (string.IsNullOrEmpty(entity.item_no) && !string.IsNullOrWhiteSpace(viewPara))//货号自动生成 
            {
                // A pattern beginning with "cls/" takes the class as its prefix, so the class must
                // already be chosen.
                if (string.IsNullOrEmpty(entity.item_clsno) && viewPara.StartsWith("cls/"))//判断当前货号生成是否需要
                {
                    err = "设定了货号按类别为前缀自动生成，请先选择类别！";

                    return false;
                }
                else
                {
                    // AutoCreateNo receives the pattern, the class, the kind "itemno" and the
                    // supplier, and its result is upper-cased.
                    entity.item_no = this.AutoCreateNo(viewPara, entity.item_clsno, "itemno", entity.supplies_no, "").ToUpper();
                    if (string.IsNullOrWhiteSpace(entity.item_no))
                    {
                        err = "货号自动生成失败！";
                        return false;
                    }
                }
            }
            else if (!string.IsNullOrEmpty(entity.item_no))
            {
                if (pluView == "1")//启用商品编码校验
                {
                    entity.item_no = this.GetPLU(entity.item_no);
                }
            }
            // Naming runs after item number generation because the generated name embeds item_no.
            if (string.IsNullOrEmpty(entity.item_name) && nameView == "1")//品名自动生成 
            {
                // The check is on the brand code, but the name itself is built from the brand
                // name.
                if (string.IsNullOrEmpty(entity.item_brand))
                {
                    err = "设定了品名按品牌+货号自动生成,请先选择品牌！";
                    return false;
                }
                else
                {
                    // Example: brand name "ABC" and item number "A001" give "ABCA001", which is
                    // then passed through GetString with 80 for the name and 20 for the sub name.
                    entity.item_name = entity.item_brandname + entity.item_no;
                    entity.item_name = entity.item_name.GetString(80);
                    entity.item_subname = entity.item_name.GetString(20);
                    if (string.IsNullOrEmpty(entity.item_name))
                    {
                        err = "品名自动生成失败！";
                        return false;
                    }
                }
            }
            // A self code is generated only when sub_no is empty and bi_auto_subno_set is "1".
            if (string.IsNullOrEmpty(entity.sub_no) && setViewPara == "1")//自编码自动生成 
            {
                // When the name setting contains "equalno/", the self code just copies item_no, so
                // item_no must already be final at this point.
                if (nameView.Contains("equalno/"))
                {
                    //下面这行代码当品名为按照自编码，则上面品名一定要生成完，才能进行此行代码
                    entity.sub_no = entity.item_no;
                }

                else
                {
                    if (string.IsNullOrEmpty(entity.item_clsno) && setViewPara.StartsWith("cls/"))//判断当前自编码生成是否需要
                    {
                        err = "设定了货号按类别为前缀自动生成，请先选择类别！";

                        return false;
                    }
                    else
                    {
                        entity.sub_no = this.AutoCreateNo(setViewPara, entity.item_clsno, "subno", entity.supplies_no, "").ToUpper();
                        if (string.IsNullOrEmpty(entity.sub_no))
                        {
                            err = "自动生成自编码失败！";
                            return false;
                        }
                    }
                }
            }

            // The mnemonic is taken from the final item name, after any automatic naming.
            string rem = getZJMCode(entity.item_name);//获取出品名拼音码
            // The code is capped at 10 characters, so a 14-character code keeps only its first 10.
            if (rem.Length > 10)
            {
                rem = rem.Substring(0, 10);
            }
            entity.item_rem = rem;
            // The required-field checks run after generation so that generated values count. The
            // checks run in order, and the first one that fails sets err and stops.
            if (string.IsNullOrWhiteSpace(entity.item_no))
            {
                err = "货号必填！";
                return false;
            }
            if (string.IsNullOrWhiteSpace(entity.item_name))
            {
                err = "品名必填！";
                return false;
            }
            // sub_no may stay blank only when bi_sub_have_set is "1".
            if (string.IsNullOrWhiteSpace(entity.sub_no) && subnoHave != "1")
            {
                err = "自编码必填！";
                return false;
            }
            if (string.IsNullOrWhiteSpace(entity.unit_no))//单位
            {
                err = "单位必填！";
                return false;
            }
            if (string.IsNullOrWhiteSpace(entity.item_clsno))
            {
                err = "类别必填！";
                return false;
            }
            if (string.IsNullOrWhiteSpace(entity.item_brand))
            {
                err = "品牌必填！";
                return false;
            }
            if (entity.price == null)
            {
                err = "进价必填！";
                return false;
            }
            // The comparison is strict less-than, so a retail price equal to the purchase price
            // passes.
            if (entity.sale_price.Value < entity.price.Value)
            {
                err = "零售价必须大于进价！";
                return false;
            }
            if (entity.base_price == null)
            {
                err = "批发价必填！";
                return false;
            }
            // Tax rates are fractions from 0 to 1 inclusive; for example 0.13 passes and 13 fails.
            if (entity.purchase_tax < 0 || entity.purchase_tax > 1)
            {
                err = "进项税须大于0且小于1！";
                return false;
            }
            if (entity.sale_tax < 0 || entity.sale_tax > 1)
            {
                err = "进项税须大于0且小于1！";
                return false;
            }
            if (string.IsNullOrEmpty(entity.supplies_no))
            {
                err = "供应商不能为空！";
                return false;
            }
            // Item names must be unique in t_bd_item_info unless bd_repeat_itemname is "1".
            string repeatItemname = GetSystemValByVarId("bd_repeat_itemname", "");
            if (repeatItemname != "1")
            {
                if (Repository.t_bd_item_info.Any(p => p.item_name == entity.item_name))
                {
                    err = "商品名称已经存在,请在[基本档案]->[商品设置]中修改设置或者重新输入商品名称！";
                    return false;
                }
            }
            // The item number must not exist yet in the master item table, since this application
            // describes an item that has not been created.
            if (Repository.t_bd_item_info.Any(p => p.item_no == entity.item_no))
            {
                err = "已存在相同货号的商品";
                return false;
            }
            //是否允许自编码重复
            if (item_barocode != "1" && !string.IsNullOrEmpty(entity.sub_no))
            {
                // The self code is checked against master items only when bi_code_repeatabili is
                // not "1" and a self code is present.
                if (Repository.t_bd_item_info.Any(p => p.item_subno == entity.sub_no))
                {
                    err = "已存在相同自编码的商品";
                    return false;
                }
            }
            // The supplier, class and brand codes must each match an existing row.
            if (!Repository.t_bd_supcust_info.Any(p => p.supcust_no == entity.supplies_no))
            {
                err = "供应商不存在";
                return false;
            }
            if (!Repository.t_bd_item_cls.Any(p => p.item_clsno == entity.item_clsno))
            {
                err = "类别不存在";
                return false;
            }
            if (!Repository.t_bd_item_brand.Any(p => p.item_brand == entity.item_brand))
            {
                err = "品牌不存在";
                return false;
            }
            // A new object keyed by item_no stands in for the stored application; only the columns
            // in the property list below are written from it.
            t_bd_appitem_info i = new t_bd_appitem_info();
            i.item_no = entity.item_no;
            i.item_name = entity.item_name;
            i.item_subno = entity.sub_no;
            i.item_subname = entity.item_subname;
            i.item_rem = entity.item_rem;
            i.item_clsno = entity.item_clsno;
            i.item_brand = entity.item_brand;
            i.item_brandname = entity.item_brandname;
            i.price = entity.price.Value;
            i.sale_price = entity.sale_price;
            i.base_price = entity.base_price.Value;
            i.vip_price = entity.vip_price;
            i.unit_no = entity.unit_no;
            i.main_supcust = entity.supplies_no;
            i.item_supcust = entity.supplies_name;
            i.combine_sta = entity.combine_sta;
            i.status = entity.status;
            i.purchase_spec = entity.purchase_spec;
            i.purchase_tax = entity.purchase_tax;
            i.sale_tax = entity.sale_tax;
            i.item_picture = entity.pictures;
            if (!string.IsNullOrWhiteSpace(entity.pictures))
            {
                if (!entity.pictures.StartsWith("~"))
                {
                    entity.pictures = "~" + entity.pictures;
                }
            }
            i.sale_flag = entity.sale_flag;
            // The build date, operator and applying branch come from the current time and the
            // global login context. display_flag "1" and approve_flag "0" keep the application
            // visible and unapproved.
            i.build_date = DateTime.Now;
            i.oper_id = GlobalContext.Gvar.OperId;
            i.item_size = entity.item_size;
            i.po_cycle = entity.po_cycle;
            i.display_flag = "1";
            i.approve_flag = "0";
            i.app_branch_no = GlobalContext.Gvar.LoginBranchNo;
            i.measure_flag = entity.measure_flag;
            i.product_area = entity.product_area;
            i.code_order = entity.code_order;
            i.color_group_id = entity.colorGroupID;
            i.size_group_id = entity.sizeGroupID;
            i.year_no = entity.year_no;
            i.season_no = entity.season_no;
            i.item_stock = entity.isStock;
            i.en_dis = entity.en_dis;
            i.change_price = entity.change_price;
            i.en_gift = entity.en_gift;
            i.vip_acc_flag = entity.vip_acc_flag;
            i.promote_flag = entity.promote_flag;
            //修改时只update限定的属性
            List<System.Linq.Expressions.Expression<Func<t_bd_appitem_info, object>>> properties = new List<System.Linq.Expressions.Expression<Func<t_bd_appitem_info, object>>>();
            // A new editable field must be both assigned on i above and added to this list;
            // otherwise the assignment is not part of the update.
            properties.Add(e => e.item_picture);
            properties.Add(e => e.item_name);
            properties.Add(e => e.item_subno);
            properties.Add(e => e.item_subname);
            properties.Add(e => e.item_rem);
            properties.Add(e => e.item_clsno);
            properties.Add(e => e.item_brand);
            properties.Add(e => e.item_brandname);
            properties.Add(e => e.price);
            properties.Add(e => e.sale_price);
            properties.Add(e => e.base_price);
            properties.Add(e => e.vip_price);
            properties.Add(e => e.unit_no);
            properties.Add(e => e.main_supcust);
            properties.Add(e => e.item_supcust);
            properties.Add(e => e.combine_sta);
            properties.Add(e => e.purchase_tax);
            properties.Add(e => e.sale_tax);
            properties.Add(e => e.product_area);
            properties.Add(e => e.po_cycle);
            properties.Add(e => e.measure_flag);
            properties.Add(e => e.item_size);
            properties.Add(e => e.color_group_id);
            properties.Add(e => e.size_group_id);
            properties.Add(e => e.code_order);
            properties.Add(e => e.year_no);
            properties.Add(e => e.season_no);
            properties.Add(e => e.item_stock);
            properties.Add(e => e.en_dis);
            properties.Add(e => e.change_price);
            properties.Add(e => e.en_gift);
            properties.Add(e => e.vip_acc_flag);
            properties.Add(e => e.promote_flag);

            // item_barcodes must be non-null and use ';' between entries and ',' inside each
            // entry, as barcode, color, size. A trailing ';' is trimmed and blank entries are
            // skipped.
            List<t_bd_item_barcode_request> lstBarcode = new List<t_bd_item_barcode_request>();
            string item_barcodes = entity.item_barcodes;
            var temp = item_barcodes.TrimEnd(';').Split(';');
            foreach (string str in temp)
            {
                if (!string.IsNullOrWhiteSpace(str))
                {
                    // Each entry needs at least three comma-separated parts or indexing fails.
                    string[] strBarcode = str.Split(',');
                    t_bd_item_barcode_request t_bd_item_barcode = new t_bd_item_barcode_request();
                    // "****" in a barcode is replaced with the item number; for example "69****01,
                    // R, M" with item_no "A001" gives barcode "69A00101", color "R" and size "M".
                    t_bd_item_barcode.item_barcode = strBarcode[0].Trim().Replace("****", entity.item_no);
                    t_bd_item_barcode.color_id = strBarcode[1].Trim();
                    t_bd_item_barcode.size_id = strBarcode[2].Trim();
                    t_bd_item_barcode.item_no = entity.item_no;
                    t_bd_item_barcode.modify_date = DateTime.Now;
                    lstBarcode.Add(t_bd_item_barcode);
                }
            }

            // Only an application that is still unapproved, with approve_flag "0", may be
            // modified. Approved or missing ones are rejected before any write.
            if (!Repository.t_bd_appitem_info.Any(p => p.item_no == entity.item_no && p.approve_flag == "0"))
            {
                err = "原始数据不存在";
                return false;
            }

            #region 删除此前已经提交过的记录
            // All earlier barcode requests for this item number are removed so that the parsed
            // list fully replaces them. The delete uses a parameter typed varchar(42).
            StringBuilder sbSql = new StringBuilder();
            sbSql.Append("delete FROM dbo.t_bd_item_barcode_request WHERE item_no=@item_no;");
            SqlParameter[] paramsarray = new SqlParameter[] { new SqlParameter("@item_no", System.Data.SqlDbType.VarChar, 42) };
            paramsarray[0].Value = entity.item_no;
            #endregion

            // A serializable transaction wraps the delete, the inserts and the column update so
            // that they commit or roll back together.
            var repositoryTransaction = Repository.Database.BeginTransaction(System.Data.IsolationLevel.Serializable);
            try
            {
                // At least one earlier barcode request row must be deleted. If none is, the method
                // returns inside try without committing, and finally disposes the transaction.
                if (Repository.Database.ExecuteSqlCommand(sbSql.ToString(), paramsarray) <= 0)
                {
                    err = string.Format("审核失败");
                    return false;
                }

                // The new barcode rows and the column update are only staged here; Save writes
                // them within the open transaction.
                Repository.t_bd_item_barcode_request.AddRange(lstBarcode);
                Repository.UpdateProperties(i, properties);//修改重要信息

                // If Save reports no affected rows, the method returns false and the transaction
                // is disposed uncommitted.
                if (Repository.Save() < 1)
                {
                    err = "保存失败";
                    return false;
                }
                // Commit happens only after the delete and Save both succeeded.
                repositoryTransaction.Commit();
                return true;
            }
            catch (Exception ex)
            {
                // On any exception the delete and staged writes are rolled back, and the exception
                // is rethrown to the caller.
                repositoryTransaction.Rollback();
                throw ex;
            }
            finally
            {
                // Disposal runs on every path: success, early return and exception.
                if (repositoryTransaction != null)
                    repositoryTransaction.Dispose();
            }
        }
    }
}
