/*
 * Loads goods records for a phone client and edits them. FirstOrDefaultGoodApplicate and
 * FirstOrDefaultGoodInfo each read one item into a GoodApplicateDTO, from the application table
 * and the goods table respectively. GoodsFirstOrDefault builds a PhoneGoodsDTO and then replaces
 * its base_price with a branch-specific price when one exists. ModifyGoodInfo runs a chain of
 * checks on a GoodApplicateDTO, copies the editable fields onto the stored goods row and saves it
 * through the shared Repository. Configuration values read through GetSystemValByVarId decide
 * whether duplicate names and sub-codes are allowed.
 */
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
        /// 取一条款号快速申请(t_bd_appitem_info)，子码全码按 SaveGoodApplicate 的格式“条码,颜色,尺码;”带出；不存在时为 null
        /// </summary>
        public GoodApplicateDTO FirstOrDefaultGoodApplicate(string itemNo)
        {
            // The category is left-joined, so an application whose category row is missing is
            // still returned, with item_clsname left null. FirstOrDefault yields null when no
            // application has this item number.
            var dto = (from a in Repository.t_bd_appitem_info
                       where a.item_no == itemNo
                       join c in Repository.t_bd_item_cls on a.item_clsno equals c.item_clsno into cls
                       from c in cls.DefaultIfEmpty()
                       select new GoodApplicateDTO
                       {
                           // Nullable columns such as vip_price, purchase_spec and the two tax
                           // rates are coalesced to 0 inside the query, so the DTO never carries
                           // null for them.
                           item_no = a.item_no, item_name = a.item_name, sub_no = a.item_subno, item_subname = a.item_subname, item_rem = a.item_rem,
                           colorGroupID = a.color_group_id, sizeGroupID = a.size_group_id, combine_sta = a.combine_sta,
                           price = a.price, sale_price = a.sale_price, base_price = a.base_price, vip_price = a.vip_price ?? 0,
                           dpfm_type = a.dpfm_type, return_rate = a.return_rate, sale_min_price = a.sale_min_price, branch_price = a.branch_price,
                           unit_no = a.unit_no, item_size = a.item_size, pictures = a.item_picture,
                           supplies_no = a.main_supcust, supplies_name = a.item_supcust, item_clsno = a.item_clsno, item_clsname = c.item_clsname,
                           item_brand = a.item_brand, item_brandname = a.item_brandname, status = a.status,
                           purchase_spec = a.purchase_spec ?? 0, purchase_tax = a.purchase_tax ?? 0, sale_tax = a.sale_tax ?? 0,
                           sale_flag = a.sale_flag, po_cycle = a.po_cycle, app_branch_no = a.app_branch_no, measure_flag = a.measure_flag,
                           product_area = a.product_area, item_sup_flag = a.item_sup_flag, isStock = a.item_stock, code_order = a.code_order,
                           year_no = a.year_no, season_no = a.season_no, en_dis = a.en_dis, change_price = a.change_price, en_gift = a.en_gift,
                           vip_acc_flag = a.vip_acc_flag, promote_flag = a.promote_flag, safe_standard = a.safe_standard,
                           exec_standard = a.exec_standard, scheme_price = a.scheme_price
                       }).FirstOrDefault();
            // Barcodes are only looked up once the application row exists; for a missing item the
            // method returns null without that second query.
            if (dto != null)
            {
                // Sorting by barcode keeps the concatenated string in a stable order between
                // calls.
                var barcodes = Repository.t_bd_item_barcode_request.Where(b => b.item_no == itemNo).OrderBy(b => b.item_barcode).ToList();
                // Each barcode becomes "barcode,color,size;" with a trailing semicolon even on the
                // last entry. For example, rows A1/01/S and A2/01/M give "A1,01,S;A2,01,M;".
                dto.item_barcodes = string.Concat(barcodes.Select(b => b.item_barcode + "," + b.color_id + "," + b.size_id + ";"));
            }
            return dto;
        }

        /// <summary>
        /// 取一条商品档案(t_bd_item_info)，字段为 ModifyGoodInfo 可修改的；不存在时为 null
        /// </summary>
        public GoodApplicateDTO FirstOrDefaultGoodInfo(string itemNo)
        {
            // Three left joins bring in the category, brand and supplier names. A missing lookup
            // row leaves the matching name null instead of dropping the item.
            return (from i in Repository.t_bd_item_info
                    where i.item_no == itemNo
                    join c in Repository.t_bd_item_cls on i.item_clsno equals c.item_clsno into cls
                    from c in cls.DefaultIfEmpty()
                    join b in Repository.t_bd_item_brand on i.item_brand equals b.item_brand into brands
                    from b in brands.DefaultIfEmpty()
                    join s in Repository.t_bd_supcust_info on i.main_supcust equals s.supcust_no into sups
                    from s in sups.DefaultIfEmpty()
                    select new GoodApplicateDTO
                    {
                        item_no = i.item_no, item_name = i.item_name, sub_no = i.item_subno, unit_no = i.unit_no,
                        supplies_no = i.main_supcust, supplies_name = s.sup_name, item_clsno = i.item_clsno, item_clsname = c.item_clsname,
                        item_brand = i.item_brand, item_brandname = b.item_brandname, combine_sta = i.combine_sta, product_area = i.product_area,
                        purchase_tax = i.purchase_tax ?? 0, sale_tax = i.sale_tax ?? 0, po_cycle = i.po_cycle, pictures = i.item_picture,
                        year_no = i.year_no, season_no = i.season_no
                    }).FirstOrDefault();
        }

        /// <summary>
        /// 手机端商品资料：条件 item_no 的商品档案，base_price 取登录门店的门店价格(无则商品档案的)；不存在时为 null
        /// </summary>
        public PhoneGoodsDTO GoodsFirstOrDefault(Dictionary<string, Newtonsoft.Json.Linq.JToken> dic, string branchNo)
        {
            // A missing or null item_no key gives an empty itemNo; otherwise the token's text is
            // trimmed before it is used in the query.
            string itemNo = dic.ContainsKey("item_no") && dic["item_no"] != null ? dic["item_no"].ToString().Trim() : "";
            var dto = (from i in Repository.t_bd_item_info
                       where i.item_no == itemNo
                       join c in Repository.t_bd_item_cls on i.item_clsno equals c.item_clsno into cls
                       from c in cls.DefaultIfEmpty()
                       join b in Repository.t_bd_item_brand on i.item_brand equals b.item_brand into brands
                       from b in brands.DefaultIfEmpty()
                       join s in Repository.t_bd_supcust_info on i.main_supcust equals s.supcust_no into sups
                       from s in sups.DefaultIfEmpty()
                       select new PhoneGoodsDTO
                       {
                           item_no = i.item_no, item_name = i.item_name, item_subno = i.item_subno, item_clsname = c.item_clsname,
                           item_brandname = b.item_brandname, main_supcust = i.main_supcust, main_sup_name = s.sup_name,
                           product_area = i.product_area, unit_no = i.unit_no, item_size = i.item_size, item_picture = i.item_picture,
                           base_price = i.base_price
                       }).FirstOrDefault();
            if (dto != null)
            {
                // The first row that GetPXPriceList returns for this single item and branchNo
                // supplies the branch price; any further rows are ignored.
                var price = new EVMETOR.ESHOP5.Domain.Bas.Implement.PXValidator().GetPXPriceList(new List<string> { itemNo }, branchNo).FirstOrDefault();
                // With no row for the branch, base_price keeps the value read from the goods
                // record.
                if (price != null)
                {
                    dto.base_price = price.base_price;
                }
            }
            return dto;
        }

        /// <summary>
        /// 修改商品档案信息
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        public bool ModifyGoodInfo(GoodApplicateDTO entity, ref string err)
        {
            // Checks run in order and the first failure sets err and returns false, so the caller
            // only ever sees one message per call.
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
            // Unlike the checks above, IsNullOrEmpty lets a whitespace-only supplier number
            // through; it then has to match an existing supplier further down.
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
            // Both bounds are inclusive, so rates of 0 and 1 are accepted, while 1.05 or -0.1 is
            // rejected.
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
            // The duplicate-name check is skipped only when the setting bd_repeat_itemname reads
            // "1". Rows with the same item_no are excluded, so saving an item under its own
            // unchanged name passes.
            if (GetSystemValByVarId("bd_repeat_itemname", "") != "1" && Repository.t_bd_item_info.Any(p => p.item_name == entity.item_name && p.item_no != entity.item_no))
            {
                err = "商品名称已经存在,请在[基本档案]->[商品设置]中修改设置或者重新输入商品名称！";
                return false;
            }
            // The same rule applies to sub-codes under the setting bi_code_repeatabili. Here no
            // default is given, so null is passed as the fallback.
            if (GetSystemValByVarId("bi_code_repeatabili") != "1" && Repository.t_bd_item_info.Any(p => p.item_subno == entity.sub_no && p.item_no != entity.item_no))
            {
                err = "已存在相同自编码的商品";
                return false;
            }
            // The supplier, category and brand codes must each exist in their master table before
            // anything is written.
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
            // The stored row is fetched only after every check has passed. A missing item is
            // therefore reported only when the input itself is valid.
            var p4 = Repository.t_bd_item_info.Where(p => p.item_no == entity.item_no).FirstOrDefault();
            if (p4 == null)
            {
                err = "找不到对应的商品档案！";
                return false;
            }
            // Only these fields are copied from the DTO. Other columns of the goods record, such
            // as prices, keep their stored values.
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

            // These expressions name the columns handed to UpdateProperties together with the
            // modified row.
            List<Expression<Func<t_bd_item_info, object>>> lst = new List<Expression<Func<t_bd_item_info, object>>>();
            lst.Add(e => e.item_name); lst.Add(e => e.item_subno); lst.Add(e => e.main_supcust);
            lst.Add(e => e.item_clsno); lst.Add(e => e.item_brand);
            lst.Add(e => e.product_area); lst.Add(e => e.purchase_tax); lst.Add(e => e.sale_tax); lst.Add(e => e.po_cycle);
            lst.Add(e => e.item_picture);
            lst.Add(e => e.year_no); lst.Add(e => e.season_no);

            Repository.UpdateProperties<t_bd_item_info>(p4, lst);
            // A Save result below 1 is treated as a failure and reported as 保存失败.
            if (Repository.Save() < 1)
            {
                err = "保存失败";
                return false;
            }
            return true;
        }

        public bool SaveMenuPersonal(List<MMenuPersonalDTO> dtos, ref string err)
        {
            return false;
        }

        /// <summary>
        /// Reads a string setting by key through ConfigManager.GetDBConfig, falling back to
        /// defaultVal; ModifyGoodInfo compares the result against "1".
        /// </summary>
        private string GetSystemValByVarId(string varId,string defaultVal=null)
        {
            return ConfigManager.GetDBConfig<string>(varId, defaultVal);
        }
    }
}
