/*
 * Carries the result of a stock-count comparison. CHContrastDetailDTO holds one item line with its
 * book quantity, counted quantity, their difference and its location. CHContrastResponseDTO wraps
 * a list of such lines, a list of footer lines, a master record, a success flag and message, focus
 * data and an optional total. Its constructor starts every response as an empty, successful
 * result, so a caller fills rows and changes success or message only as needed.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.DCM
{
    /// <summary>
    /// 盘点台帐-盘点比对-Detail
    /// </summary>
    public class CHContrastDetailDTO
    {
        /// <summary>
        /// 商品款号
        /// </summary>
        public string item_no { get; set; }

        /// <summary>
        /// 商品编码
        /// </summary>
        public string item_subno { get; set; }

        /// <summary>
        /// 商品条形码
        /// </summary>
        public string item_barcode { get; set; }

        /// <summary>
        /// 颜色
        /// </summary>
        public string color_name { get; set; }

        /// <summary>
        /// 尺码
        /// </summary>
        public string size_name { get; set; }

        /// <summary>
        /// 商品名称
        /// </summary>
        public string item_name { get; set; }

        /// <summary>
        /// 账面数量
        /// </summary>
        public decimal? orgi_qty { get; set; }

        /// <summary>
        /// 盘点数量
        /// </summary>
        public decimal? real_qty { get; set; }

        /// <summary>
        /// 差异数量
        /// </summary>
        public int qty_err { get; set; }

        /// <summary>
        /// 单位
        /// </summary>
        public string unit_no { get; set; }

        /// <summary>
        /// 款式
        /// </summary>
        public string item_size { get; set; }

        /// <summary>
        /// Location code that pairs with place_name below; it has no summary comment of its own.
        /// </summary>
        public string place_no { get; set; }

        /// <summary>
        /// 货位名称
        /// </summary>
        public string place_name { get; set; }
    }


    /// <summary>
    /// 盘点台帐-盘点比对-response
    /// </summary>
    public class CHContrastResponseDTO
    {
        /// <summary>
        /// Creates both lists and the master up front, so code that adds to or serializes a fresh
        /// response never meets a null collection.
        /// </summary>
        public CHContrastResponseDTO()
        {
            rows = new List<CHContrastDetailDTO>();
            footer = new List<CHContrastDetailDTO>();
            master = new CHMasterDTO();

            // Nothing here sets failure, so a failing path must set success to false and give a
            // message itself.
            success = true;
            message = string.Empty;
            // focus and total are the only members left null after construction.
            focus = null;
        }

        public bool success { get; set; }

        public string message { get; set; }

        public EVMETOR.ESHOP5.Domain.Core.FocusHelper focus { get; set; }

        public CHMasterDTO master { get; set; }

        public List<CHContrastDetailDTO> rows { get; set; }

        /// <summary>
        /// footer uses the same line type as rows but is kept as a separate list.
        /// </summary>
        public List<CHContrastDetailDTO> footer { get; set; }

        /// <summary>
        /// total is nullable and never set here, so it stays null unless filled and is not tied to
        /// rows.Count.
        /// </summary>
        public int? total { get; set; }
    }
}
