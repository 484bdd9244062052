/*
 * Supplies lookup data for item and supplier editing in this part of CommonAppService: a
 * supplier's sale-mode flags, an item's picture path, color and size groups, and searchable color
 * and size code lists. Each public method queries Repository or a BLL helper on its own, and no
 * state is shared between calls. The color-and-size methods all return the same five-element list.
 * The item and quick-application variants build barcode queries and pass them, unexecuted, into a
 * private overload that narrows groups and details to those barcodes' colors and sizes.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Web;
using System.Web.UI.WebControls;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ISHOP4.BLL;
using Evmetor.Payments;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.PublicComponent;


namespace EVMETOR.ESHOP5.Application.Common
{
    public partial class CommonAppService : BaseAppService
    {

        /// <summary>
        /// Returns a list holding one SupplierSaleFalgInfo built from the supplier's stored flag
        /// string. If an exception is thrown, the list is empty instead.
        /// </summary>
        public List<SupplierSaleFalgInfo> GetSelSupFlagBySupplierNo(string supplierNo)
        {
            List<SupplierSaleFalgInfo> allInfo = new List<SupplierSaleFalgInfo>();
            try
            {
                SupplierSaleFalgInfo falgInfo = new SupplierSaleFalgInfo();
                // If selSupFlag2 returns null, the comparison below still passes and Split throws.
                // The catch block then turns that into an empty list.
                string supFlag = new BDSupcustItemBll().selSupFlag2(supplierNo);
                if (supFlag != "")
                {
                    // The flag is expected as "mode#rate". A string without '#' leaves falgInfo at
                    // its defaults, and it is still added below.
                    if (supFlag.Split('#').Length > 1)
                    {
                        // The untrimmed first part is stored, while the switch compares the
                        // trimmed text.
                        falgInfo.supflag = supFlag.Split('#')[0];
                        switch (falgInfo.supflag.Trim())
                        {
                            case "购销":
                                falgInfo.ckStock_Checked = "1";
                                falgInfo.combRate_enabled = "0";
                                break;
                            case "代销":
                                falgInfo.ckStock_Checked = "1";
                                falgInfo.ckStock_enabled = "0";
                                falgInfo.combRate_enabled = "0";
                                break;
                            // Only this case and "扣率代销" read the rate part. For example, "联营#0.15"
                            // stores SysFormatRate("0.15") as combRate_text and enables the rate
                            // field.
                            case "联营":
                                falgInfo.ckStock_Checked = "0";
                                falgInfo.ckStock_enabled = "0";
                                falgInfo.combRate_enabled = "1";
                                falgInfo.combRate_text = SysFormatRate(supFlag.Split('#')[1]);
                                falgInfo.lbl_combRate_text = "联营扣率：";
                                break;
                            case "扣率代销":
                                falgInfo.ckStock_Checked = "1";
                                falgInfo.ckStock_enabled = "0";
                                falgInfo.combRate_enabled = "1";
                                falgInfo.combRate_text = SysFormatRate(supFlag.Split('#')[1]);
                                falgInfo.lbl_combRate_text = "代销扣率：";
                                break;
                            // Any unrecognised mode is handled like "购销": stock is checked and the
                            // rate field is disabled.
                            default:
                                falgInfo.ckStock_Checked = "1";
                                falgInfo.combRate_enabled = "0";
                                break;
                        }
                    }
                }
                allInfo.Add(falgInfo);
            }
            catch (Exception)
            {
                allInfo = new List<SupplierSaleFalgInfo>();
            }
            return allInfo;
        }

        /// <summary>
        /// 根据商品代码获取商品图片
        /// </summary>
        /// <param name="itemNo"></param>
        /// <returns></returns>
        public string GetImgByItemNo(string itemNo)
        {
            // Database values are trimmed before comparison, but itemNo is not, so a caller
            // passing padded input finds nothing.
            List<string> imgURL = Repository.t_bd_item_info.Where(a => a.item_no.Trim() == itemNo).Select(a => a.item_picture).ToList();
            // The item must match exactly one row. Zero matches or duplicates both return an empty
            // string.
            if (imgURL != null && imgURL.Count == 1)
            {
                var result = imgURL[0];
                if (!string.IsNullOrEmpty(result))
                {
                    // Turns an app-relative path into a relative URL. For example,
                    // "~/upload/a.jpg" becomes "../../../upload/a.jpg".
                    return result.Replace("~", "../../..");
                }
                return "";
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// 获取颜色尺码信息
        /// </summary>
        /// <returns></returns>
        public List<object> GetColorAndSizeInfo()
        {
            // Callers read the result by position: size groups, size details with names, color
            // groups, color details with names, then the "1"/"0" auto-item-number flag.
            List<object> allInfo = new List<object>();
            var sizeGroup = Repository.t_bd_size_group.Select(a => new { size_group_id = a.size_group_id, size_group_name = a.size_group_name }).ToList();
            // A left join keeps every size group detail even when it has no matching size code
            // row.
            var sizeGroupCode = Repository.t_bd_size_group_detail.GroupJoin(Repository.t_bd_size_code, a => a.size_id, c => c.size_id, (a, cc) => new { a = a, cc = cc })
                .SelectMany(h => h.cc.DefaultIfEmpty(), (h, d) => new { size_group_id = h.a.size_group_id, size_id = h.a.size_id, size_name = d.size_name }).ToList();

            var colorGroup = Repository.t_bd_color_group.Select(a => new { color_group_id = a.color_group_id, color_group_name = a.color_group_name }).ToList();

            // Unlike the size side, this is an inner join, so color details without a color code
            // row are dropped.
            var colorGroupCode = (from a in Repository.t_bd_color_group_detail
                                  join c in Repository.t_bd_color_code
                                   on a.color_id equals c.color_id
                                  select new { color_group_id = a.color_group_id, color_id = a.color_id, color_name = c.color_name }).ToList();

            //自动生成商品代码
            string automaticItemNo = ConfigManager.GetDBConfig<string>("bi_auto_itemno_set");

            allInfo.Add(sizeGroup);
            allInfo.Add(sizeGroupCode);
            allInfo.Add(colorGroup);
            allInfo.Add(colorGroupCode);
            // Any non-empty setting other than "0" after trimming enables auto numbering. For
            // example, " 0 " gives "0" and "2" gives "1".
            if (!string.IsNullOrEmpty(automaticItemNo) && automaticItemNo.ToString().Trim() != "0")
            {
                allInfo.Add("1");
            }
            else
            {
                allInfo.Add("0");
            }

            return allInfo;
        }

        /// <summary>
        /// 根据商品编码获取颜色尺码信息（网页）：GetColorAndSizeInfo 的五项，只留该商品条码(t_bd_item_barcode)上的颜色、尺码
        /// </summary>
        public List<object> GetColorAndSizeByIteimNo(string itemNo)
        {
            // The query is not executed here. It is composed into the overload's subqueries so the
            // filtering runs in a single database round trip.
            var barcodes = Repository.t_bd_item_barcode.Where(b => b.item_no == itemNo);
            // The overload takes color ids first and size ids second, so the order of these
            // arguments matters.
            return GetColorAndSizeInfo(barcodes.Select(b => b.color_id), barcodes.Select(b => b.size_id));
        }

        /// <summary>
        /// 手机获取颜色尺码信息：款号快速申请(t_bd_appitem_info)的条码(t_bd_item_barcode_request)上的颜色、尺码
        /// </summary>
        public List<object> GetColorAndSizeByAppItemNo(string itemNo)
        {
            // Reads the quick-application barcode table instead of t_bd_item_barcode. The rest of
            // the flow is identical to GetColorAndSizeByIteimNo.
            var barcodes = Repository.t_bd_item_barcode_request.Where(b => b.item_no == itemNo);
            return GetColorAndSizeInfo(barcodes.Select(b => b.color_id), barcodes.Select(b => b.size_id));
        }

        /// <summary>
        /// 手机修改款号快速申请时的颜色尺码信息，同 GetColorAndSizeByAppItemNo
        /// </summary>
        public List<object> GetColorAndSizeInfoAppEdit(string itemNo)
        {
            return GetColorAndSizeByAppItemNo(itemNo);
        }

        /// <summary>
        /// GetColorAndSizeInfo 的五项，尺码组明细、颜色组明细只留给定的尺码、颜色，组只留含有它们的
        /// </summary>
        private List<object> GetColorAndSizeInfo(IQueryable<string> colorIds, IQueryable<string> sizeIds)
        {
            // Keeps only detail rows whose size appears in the given ids. An empty id set leaves
            // every list empty except the flag.
            var sizeDetails = Repository.t_bd_size_group_detail.Where(a => sizeIds.Contains(a.size_id));
            // A group is kept only when at least one of the filtered details belongs to it, so
            // groups and details stay consistent with each other.
            var sizeGroup = Repository.t_bd_size_group.Where(g => sizeDetails.Any(a => a.size_group_id == g.size_group_id))
                .Select(a => new { size_group_id = a.size_group_id, size_group_name = a.size_group_name }).ToList();
            var sizeGroupCode = sizeDetails.GroupJoin(Repository.t_bd_size_code, a => a.size_id, c => c.size_id, (a, cc) => new { a = a, cc = cc })
                .SelectMany(h => h.cc.DefaultIfEmpty(), (h, d) => new { size_group_id = h.a.size_group_id, size_id = h.a.size_id, size_name = d.size_name }).ToList();

            var colorDetails = Repository.t_bd_color_group_detail.Where(a => colorIds.Contains(a.color_id));
            var colorGroup = Repository.t_bd_color_group.Where(g => colorDetails.Any(a => a.color_group_id == g.color_group_id))
                .Select(a => new { color_group_id = a.color_group_id, color_group_name = a.color_group_name }).ToList();
            // Uses the same inner join as the unfiltered version, so a barcode color with no color
            // code row is dropped here too.
            var colorGroupCode = (from a in colorDetails
                                  join c in Repository.t_bd_color_code
                                   on a.color_id equals c.color_id
                                  select new { color_group_id = a.color_group_id, color_id = a.color_id, color_name = c.color_name }).ToList();

            string automaticItemNo = ConfigManager.GetDBConfig<string>("bi_auto_itemno_set");
            bool automatic = !string.IsNullOrEmpty(automaticItemNo) && automaticItemNo.Trim() != "0";
            // The list has the same five positions and flag rule as the parameterless
            // GetColorAndSizeInfo, so callers can handle both the same way.
            return new List<object> { sizeGroup, sizeGroupCode, colorGroup, colorGroupCode, automatic ? "1" : "0" };
        }

        /// <summary>
        /// 获取颜色信息
        /// </summary>
        /// <returns></returns>
        public List<object> GetColorInfo(string search)
        {
            List<Expression<Func<t_bd_color_code, bool>>> where = new List<Expression<Func<t_bd_color_code, bool>>>();
            // A null search throws here. An empty or whitespace search adds no condition, so every
            // color code is returned.
            if (!String.IsNullOrEmpty(search.Trim()))
            {
                where.Add(s => s.color_id.Contains(search.Trim()) || s.color_name.Contains(search.Trim()));
            }
            // The filter list and color_id as the key selector are passed to Query, which builds
            // the actual query.
            var hits = Repository.Query<t_bd_color_code, string>(where, e => e.color_id, true);
            var result = hits.Select(p => new
            {
                id = p.color_id,
                name = p.color_name
            });

            // Each hit becomes an object with id and name properties. GetSizeInfo uses the same
            // shape.
            return result.ToList<object>();
        }

        /// <summary>
        /// 获取尺码信息
        /// </summary>
        /// <returns></returns>
        public List<object> GetSizeInfo(string search)
        {
            List<Expression<Func<t_bd_size_code, bool>>> where = new List<Expression<Func<t_bd_size_code, bool>>>();
            // Mirrors GetColorInfo: a null search throws, and a blank search returns every size
            // code.
            if (!String.IsNullOrEmpty(search.Trim()))
            {
                where.Add(s => s.size_id.Contains(search.Trim()) || s.size_name.Contains(search.Trim()));
            }
            // The filter list and size_id as the key selector are passed to Query, in the same way
            // as the color lookup.
            var hits = Repository.Query<t_bd_size_code, string>(where, e => e.size_id, true);
            var result = hits.Select(p => new
            {
                id = p.size_id,
                name = p.size_name
            });

            return result.ToList<object>();
        }
    }
}
