using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public partial class DOAppService : BaseFSBusinessAppService<DOMasterDTO, DODetailDTO, DOOrderDTO, DOItemDTO, BaseBarcodeQtyDTO, t_im_sheet_master, t_im_sheet_detail>
    {
        /// <summary>
        /// 导入相应类型单据的商品信息
        /// </summary>
        /// <param name="voucherNo">单据号</param>
        /// <param name="sheetType">单据类型</param>
        /// <param name="branchNo">调出机构 表头<br />目前给采购收发单使用,可传DY或PI, MD,不传默认为DY</param>        
        /// <param name="pageIndex">输入的页数</param>
        /// <param name="pageSize">每页显示的条数</param>
        /// <param name="total">总条数</param>
        /// <returns>单据商品信息列表</returns>
        /// <exception cref="System.ArgumentNullException">
        /// <para>参数voucherNo为空(null 或空字符串(string.Empty)): voucherNo </para>
        /// <para>参数sheetType为空(null): sheetType </para>
        /// </exception>
        /// <exception cref="System.ArgumentOutOfRangeException">
        /// <para>参数 pageIndex小于0 </para>
        /// <para>参数 pageSize小于等于0</para>
        /// </exception>
        public List<DODetailDTO> ImportVoucherOrderDetails(string voucherNo, string sheetType, string branchNo, int? pageIndex, int? pageSize, out int total)
        {
            if (string.IsNullOrEmpty(voucherNo))
            {
                throw new ArgumentNullException("voucherNo");
            }

            if (string.IsNullOrEmpty(sheetType))
            {
                throw new ArgumentNullException("sheetType");
            }

            // A null pageIndex or pageSize passes these checks and goes to the repository as it
            // is. A pageIndex of 0 is accepted.
            if (pageIndex.HasValue && pageIndex.Value < 0)
            {
                throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));
            }

            if (pageSize.HasValue && pageSize.Value <= 0)
            {
                throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));
            }

            List<DODetailDTO> detailDTOs = new List<DODetailDTO>();
            switch (sheetType)
            {
                case "DY":
                    // DY numbers that start with AP are read from t_im_sheet_detail, and all other
                    // DY numbers from t_pm_sheet_detail. voucherNo needs at least two characters
                    // here, or Substring throws ArgumentOutOfRangeException.
                    if (voucherNo.Substring(0, 2) == "AP")
                    {
                        List<Expression<Func<t_im_sheet_detail, bool>>> exprs = new List<Expression<Func<t_im_sheet_detail, bool>>>();
                        exprs.Add(d => d.sheet_no == voucherNo);
                        IQueryable<t_im_sheet_detail> query = this.Repository.Query<t_im_sheet_detail, decimal?>(exprs, d => d.row_id, true, pageIndex, pageSize, out total);
                        //调拨单商品明细
                        List<DODetailDTO> planDetails = ConvertVoucher2DetailDTO(query, branchNo);
                        // The null check keeps AddRange from throwing ArgumentNullException when
                        // the conversion gives back null, so the method never returns null.
                        if (planDetails != null && planDetails.Count > 0)
                        {
                            detailDTOs.AddRange(planDetails);
                        }
                        return detailDTOs;
                    }
                    else
                    {
                        List<Expression<Func<t_pm_sheet_detail, bool>>> exprs = new List<Expression<Func<t_pm_sheet_detail, bool>>>();
                        exprs.Add(d => d.sheet_no == voucherNo);
                        //过滤已退货件数
                        exprs.Add(d => d.real_qty > (d.order_qty ?? 0));

                        IQueryable<t_pm_sheet_detail> query = this.Repository.Query<t_pm_sheet_detail, decimal?>(exprs, d => d.row_id, true, pageIndex, pageSize, out total);
                        //采购收发单商品明细
                        List<DODetailDTO> planDetails = ConvertVoucher2DetailDTO(query, branchNo);
                        if (planDetails != null && planDetails.Count > 0)
                        {
                            detailDTOs.AddRange(planDetails);
                        }
                        return detailDTOs;
                    }

                    //采购收发
                case "PI":
                    {
                        List<Expression<Func<t_pm_sheet_detail, bool>>> exprs = new List<Expression<Func<t_pm_sheet_detail, bool>>>();
                        exprs.Add(d => d.sheet_no == voucherNo);
                        IQueryable<t_pm_sheet_detail> query = this.Repository.Query<t_pm_sheet_detail, decimal?>(exprs, d => d.row_id, true, pageIndex, pageSize, out total);
                        //采购收发单商品明细
                        List<DODetailDTO> planDetails = ConvertVoucher2DetailDTO(query, branchNo);
                        if (planDetails != null && planDetails.Count > 0)
                        {
                            detailDTOs.AddRange(planDetails);
                        }
                        return detailDTOs;
                    }
                //码单
                case "MD":
                    {
                        List<Expression<Func<t_im_sheet_detail, bool>>> exprs = new List<Expression<Func<t_im_sheet_detail, bool>>>();
                        exprs.Add(d => d.sheet_no == voucherNo);

                        IQueryable<t_im_sheet_detail> query = this.Repository.Query<t_im_sheet_detail, decimal?>(exprs, d => d.row_id, true, pageIndex, pageSize, out total);
                        //码单商品明细
                        List<DODetailDTO> planDetails = ConvertVoucher2DetailDTO(query, branchNo);

                        if (planDetails != null && planDetails.Count > 0)
                        {
                            detailDTOs.AddRange(planDetails);
                        }
                        return detailDTOs;
                    }
            }
            // Only reached for a sheetType other than DY, PI or MD. The out parameter must still
            // be assigned, so the caller gets an empty list and total 0.
            total = 0;
            return detailDTOs;
        }

        /// <summary>
        /// 导入其他类型单据(WORD的工单)的商品信息
        /// </summary>
        /// <param name="voucherNo">单据号</param>
        /// <param name="sheetType">单据类型</param>
        /// <param name="branchNo">机构编码</param>
        /// <param name="dBranchNo">调出仓库</param>
        /// <param name="curBranchNo">当前用户机构编码</param>
        public List<DODetailDTO> ImportVoucherOrderDetails(string voucherNo, string sheetType, string branchNo, string dBranchNo, string curBranchNo)
        {
            // Unlike the paged overload, this one also requires branchNo and dBranchNo.
            // curBranchNo is not checked and may be null.
            if (string.IsNullOrEmpty(voucherNo))
                throw new ArgumentNullException("voucherNo");
            if (string.IsNullOrEmpty(sheetType))
                throw new ArgumentNullException("sheetType");
            if (string.IsNullOrEmpty(branchNo))
                throw new ArgumentNullException("branchNo");
            if (string.IsNullOrEmpty(dBranchNo))
                throw new ArgumentNullException("dBranchNo");
            List<DODetailDTO> list = new List<DODetailDTO>();
            if (sheetType == "WORD")// 工单
            {
                // branchNo is passed both as the source branch and as the warehouse, so average
                // cost and storage place are looked up in branchNo. Any sheetType other than WORD
                // returns an empty list.
                list = GetDetailDTOFromWOrder(voucherNo, branchNo, dBranchNo, curBranchNo, branchNo);
            }
            return list;
        }

        /// <summary>
        /// 获取工单商品明细
        /// </summary>
        /// <param name="sheetNo"></param>
        /// <param name="fromBranchNo"></param>
        /// <param name="toBranchNo"></param>
        /// <param name="loginBranchNo"></param>
        /// <param name="whNo"></param>
        /// <returns></returns>
        private List<DODetailDTO> GetDetailDTOFromWOrder(string sheetNo, string fromBranchNo, string toBranchNo, string loginBranchNo, string whNo)
        {
            #region SQL
            // Order lines keep the barcode in item_no, so they are matched to t_bd_item_barcode on
            // item_barcode. The two INNER JOINs drop any line whose barcode or item record is
            // missing. The place subquery keeps MIN(place_no) per barcode in the warehouse, so a
            // barcode with several target places still gives one row. The supplier name is only
            // taken from rows flagged 'S'. NOLOCK reads take no shared locks and may see
            // uncommitted rows.
            string sql = @"SELECT a.price AS sale_price, a.real_qty,
c.item_no, c.item_name, c.item_subno, c.item_size, c.unit_no, c.item_rem, c.item_supcust, c.purchase_spec, c.purchase_tax,
c.stock_type, c.valid_days, c.product_area, c.item_picture, c.fabric_no, c.lining_no, c.price AS item_price,
c.pro_code1, c.pro_code2, c.pro_code3, c.pro_code4, c.pro_code5, c.pro_code6,
b.item_barcode, b.color_id, b.size_id, d.color_name, e.size_name, f.item_clsname, g.item_brandname, h.sup_name, i.fabric_name, j.lining_name,
k.avg_cost, m.place_no, n.place_name
FROM t_order_bill_weixin a WITH(NOLOCK)
INNER JOIN t_bd_item_barcode b WITH(NOLOCK) ON a.item_no = b.item_barcode
INNER JOIN t_bd_item_info c WITH(NOLOCK) ON b.item_no = c.item_no
LEFT JOIN t_bd_color_code d WITH(NOLOCK) ON b.color_id = d.color_id
LEFT JOIN t_bd_size_code e WITH(NOLOCK) ON b.size_id = e.size_id
LEFT JOIN t_bd_item_cls f WITH(NOLOCK) ON c.item_clsno = f.item_clsno
LEFT JOIN t_bd_item_brand g WITH(NOLOCK) ON c.item_brand = g.item_brand
LEFT JOIN t_bd_supcust_info h WITH(NOLOCK) ON c.main_supcust = h.supcust_no AND h.supcust_flag = 'S'
LEFT JOIN t_bd_fabric_code i WITH(NOLOCK) ON c.fabric_no = i.fabric_id
LEFT JOIN t_bd_lining_code j WITH(NOLOCK) ON c.lining_no = j.lining_id
LEFT JOIN t_im_branch_stock k WITH(NOLOCK) ON c.item_no = k.item_no AND k.branch_no = @wh_no
LEFT JOIN (
  SELECT item_barcode, MIN(place_no) AS place_no
  FROM t_im_stock_target WITH(NOLOCK)
  WHERE branch_no = @wh_no
  GROUP BY item_barcode
) m ON b.item_barcode = m.item_barcode
LEFT JOIN t_bd_item_place n WITH(NOLOCK) ON m.place_no = n.place_no
WHERE a.sheet_no = @sheet_no
ORDER BY a.flow_id";
            #endregion

            SqlParameter[] parameters = new SqlParameter[]
            {
                new SqlParameter("@sheet_no", SqlDbType.VarChar) {Value = sheetNo},
                new SqlParameter("@wh_no", SqlDbType.VarChar) {Value = whNo}
            };

            List<DODetailDTO> details = new List<DODetailDTO>();
            // Numbering starts at 1 and follows the flow_id order of the order lines, not any
            // row_id stored in the database.
            decimal row_id = 1;

            using (DataTable dt = Repository.Database.SqlQueryForDatatable(sql, System.Data.CommandType.Text, parameters))
            {
                // When no rows are found an empty list is returned, never null.
                if (dt == null || dt.Rows.Count == 0)
                    return details;

                foreach (DataRow dr in dt.Rows)
                {
                    // A NULL from a LEFT JOIN becomes an empty string through DBNull.ToString(),
                    // so a missing colour, size, brand, supplier or place name comes out as empty
                    // text.
                    DODetailDTO detail = new DODetailDTO
                    {
                        row_id = row_id++,
                        item_no = dr["item_no"].ToString().Trim(),
                        item_name = dr["item_name"].ToString().Trim(),
                        item_size = dr["item_size"].ToString().Trim(),
                        unit_no = dr["unit_no"].ToString().Trim(),
                        item_subno = dr["item_subno"].ToString().Trim(),
                        item_rem = dr["item_rem"].ToString().Trim(),
                        item_supcust = dr["item_supcust"].ToString().Trim(),
                        item_price = dr["item_price"].TryDec(),
                        spec = dr["purchase_spec"].TryDec(),
                        stock_type = dr["stock_type"].ToString().Trim(),
                        valid_days = dr["valid_days"].TryDec(),
                        product_area = dr["product_area"].ToString().Trim(),
                        item_picture = dr["item_picture"].ToString().Trim(),
                        fabric_no = dr["fabric_no"].ToString().Trim(),
                        lining_no = dr["lining_no"].ToString().Trim(),
                        pro_code1 = dr["pro_code1"].ToString().Trim(),
                        pro_code2 = dr["pro_code2"].ToString().Trim(),
                        pro_code3 = dr["pro_code3"].ToString().Trim(),
                        pro_code4 = dr["pro_code4"].ToString().Trim(),
                        pro_code5 = dr["pro_code5"].ToString().Trim(),
                        pro_code6 = dr["pro_code6"].ToString().Trim(),
                        tax = dr["purchase_tax"].TryDec(),
                        memo = string.Empty,
                        item_barcode = dr["item_barcode"].ToString().Trim(),
                        color_id = dr["color_id"].ToString().Trim(),
                        size_id = dr["size_id"].ToString().Trim(),
                        color_name = dr["color_name"].ToString().Trim(),
                        size_name = dr["size_name"].ToString().Trim(),
                        sup_name = dr["sup_name"].ToString().Trim(),
                        item_clsname = dr["item_clsname"].ToString().Trim(),
                        item_brandname = dr["item_brandname"].ToString().Trim(),
                        fabric_name = dr["fabric_name"].ToString().Trim(),
                        lining_name = dr["lining_name"].ToString().Trim(),
                        place_no = dr["place_no"].ToString().Trim(),
                        place_name = dr["place_name"].ToString().Trim(),
                        cost_price = dr["avg_cost"].TryDec(),
                        sale_price = dr["sale_price"].TryDec(),
                        real_qty = dr["real_qty"].TryDec(),
                    };

                    detail.sub_amt = detail.price * detail.real_qty;
                    details.Add(detail);
                }

                return details;
            }
        }
    }
}
