using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Core;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Entity;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Common;
using System.Data;
using System.Data.SqlTypes;
using System.Data.Entity;

namespace EVMETOR.ESHOP5.Application.Phone
{
    public partial class PhoneBasicAppService : BaseAppService
    {
        /// <summary>
        /// 修改商品档案信息
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        public bool ModifyGoodInfo(GoodApplicateDTO entity, ref string err)
        {
            if (String.IsNullOrWhiteSpace(entity.item_no))
            {
                err = "货号必填！";
                return false;
            }
            if (String.IsNullOrWhiteSpace(entity.item_name))
            {
                err = "品名必填！";
                return false;
            }
            if (String.IsNullOrWhiteSpace(entity.sub_no))
            {
                err = "自编码必填！";
                return false;
            }
            if (String.IsNullOrWhiteSpace(entity.item_clsno))
            {
                err = "类别必填！";
                return false;
            }
            if (String.IsNullOrWhiteSpace(entity.item_brand))
            {
                err = "品牌必填！";
                return false;
            }
            // Whitespace-only values pass this check and are then rejected by the existence
            // lookups below.
            if (string.IsNullOrEmpty(entity.supplies_no))
            {
                err = "供应商不能为空！";
                return false;
            }
            if (string.IsNullOrEmpty(entity.item_clsno))
            {
                err = "类别不能为空！";
                return false;
            }
            if (string.IsNullOrEmpty(entity.item_brand))
            {
                err = "品牌不能为空！";
                return false;
            }
            if (string.IsNullOrEmpty(entity.combine_sta))
            {
                err = "商品类型不能为空！";
                return false;
            }
            // Taxes are fractions accepted from 0 to 1 inclusive, e.g. 0.13.
            if (entity.purchase_tax < 0 || entity.purchase_tax > 1) 
            {
                err = "进项税须大于0且小于1！";
                return false;
            }
            if (entity.sale_tax < 0 || entity.sale_tax > 1)
            {
                err = "销项税须大于0且小于1！";
                return false;
            }
            // Setting "1" allows duplicate names. Any other value, including the "" default, makes
            // names unique. The item being edited is excluded so it can keep its own name.
            if (GetSystemValByVarId("bd_repeat_itemname", "") != "1" && Repository.t_bd_item_info.Any(p => p.item_name == entity.item_name && p.item_no != entity.item_no))
            {
                err = "商品名称已经存在,请在[基本档案]->[商品设置]中修改设置或者重新输入商品名称！";
                return false;
            }
            // No default is given here, so a missing setting is compared as null, is not "1", and
            // the unique own-code check applies.
            if (GetSystemValByVarId("bi_code_repeatabili") != "1" && Repository.t_bd_item_info.Any(p => p.item_subno == entity.sub_no && p.item_no != entity.item_no))
            {
                err = "已存在相同自编码的商品";
                return false;
            }
            // All lookups run before the entity is loaded, so a failed check changes nothing.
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
            var p4 = Repository.t_bd_item_info.Where(p => p.item_no == entity.item_no).FirstOrDefault();
            if (p4 == null)
            {
                err = "找不到对应的商品档案！";
                return false;
            }
            p4.item_name = entity.item_name;
            p4.item_subno = entity.sub_no;
            p4.unit_no = entity.unit_no;
            p4.main_supcust = entity.supplies_no;
            p4.item_clsno = entity.item_clsno;
            p4.item_brand = entity.item_brand;

            p4.product_area = entity.product_area;

            p4.purchase_tax = entity.purchase_tax;//进项税
            p4.sale_tax = entity.sale_tax;//销项税

            p4.po_cycle = entity.po_cycle;//订货周期
            p4.item_picture = entity.pictures;//图片地址
            p4.year_no = entity.year_no;
            p4.season_no = entity.season_no;

            // Only these properties are passed to UpdateProperties. item_no itself is never
            // changed, because it is the lookup key.
            List<Expression<Func<t_bd_item_info, object>>> lst = new List<Expression<Func<t_bd_item_info, object>>>();
            lst.Add(e => e.item_name); lst.Add(e => e.item_subno); lst.Add(e => e.main_supcust);
            lst.Add(e => e.item_clsno); lst.Add(e => e.item_brand);
            lst.Add(e => e.product_area); lst.Add(e => e.purchase_tax); lst.Add(e => e.sale_tax); lst.Add(e => e.po_cycle);
            lst.Add(e => e.item_picture);
            lst.Add(e => e.year_no); lst.Add(e => e.season_no);

            Repository.UpdateProperties<t_bd_item_info>(p4, lst);
            // Fewer than one affected row is reported as a failed save.
            if (Repository.Save() < 1)
            {
                err = "保存失败";
                return false;
            }
            return true;
        }

        /// <summary>
        /// Always returns false; personal menus are not saved.
        /// </summary>
        public bool SaveMenuPersonal(List<MMenuPersonalDTO> dtos, ref string err)
        {
            return false;
        }

        /// <summary>
        /// Reads a database-stored setting by id, falling back to defaultVal.
        /// </summary>
        private string GetSystemValByVarId(string varId,string defaultVal=null)
        {
            return ConfigManager.GetDBConfig<string>(varId, defaultVal);
        }
    }
}
