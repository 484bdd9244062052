using System.Data.Entity.ModelConfiguration;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Stm
{
   //自定义查询表头DTO类，包括需要展示的字段
    public class RptIOSheetAnalysisBCDTO : BaseReportDTO
	{

         /// <summary>
        /// 店铺代码
        /// </summary>
        public string branch_no
        {
            // Plain auto-properties with no checks; string fields stay null unless the query fills
            // them.
            get;
            set;
		}

		/// <summary>
        /// 店铺名称
        /// </summary>
        public string branch_name
        {
            get;
            set;
		}

		/// <summary>
        /// 目标店铺代码
        /// </summary>
        public string d_branch_no
        {
            // d_branch_no and d_branch_name describe the destination shop of the same row, next to
            // branch_no and branch_name.
            get;
            set;
		}

		/// <summary>
        /// 目标店铺名称
        /// </summary>
        public string d_branch_name
        {
            get;
            set;
		}

		/// <summary>
        /// 款号
        /// </summary>
        public string item_no
        {
            get;
            set;
		}

		/// <summary>
        /// 款名称
        /// </summary>
        public string item_name
        {
            get;
            set;
		}

		/// <summary>
        /// 条码
        /// </summary>
        public string item_barcode
        {
            get;
            set;
		}

		/// <summary>
        /// 颜色id
        /// </summary>
        public string color_id
        {
            // The colour and size ids are strings and are kept alongside color_name and size_name.
            get;
            set;
		}

		/// <summary>
        /// 尺码id
        /// </summary>
        public string size_id
        {
            get;
            set;
		}

		/// <summary>
        /// 颜色
        /// </summary>
        public string color_name
        {
            get;
            set;
		}

		/// <summary>
        /// 尺码
        /// </summary>
        public string size_name
        {
            get;
            set;
		}

		/// <summary>
        /// 年份
        /// </summary>
        public string year_no
        {
            // year_no is text, so sorting and comparison are by string, not by number.
            get;
            set;
		}

		/// <summary>
        /// 季节代码
        /// </summary>
        public string season_no
        {
            get;
            set;
		}

		/// <summary>
        /// 季节
        /// </summary>
        public string season_name
        {
            get;
            set;
		}

		/// <summary>
        /// 单价
        /// </summary>
        public decimal item_price
        {
            // This and the quantities and amounts below are non-nullable decimals, so an unset
            // value reads as 0, not null.
            get;
            set;
		}

		/// <summary>
        /// 出库数量
        /// </summary>
        public decimal stock_out_num
        {
            get;
            set;
		}

		/// <summary>
        /// 出库金额
        /// </summary>
        public decimal stock_out_amt
        {
            // Kept separate from out_all_sale_amt, which totals the same outgoing stock at tag
            // price.
            get;
            set;
		}

		/// <summary>
        /// 进货数量
        /// </summary>
        public decimal stock_in_num
        {
            get;
            set;
		}

		/// <summary>
        /// 进货金额
        /// </summary>
        public decimal stock_in_amt
        {
            // Kept separate from in_all_sale_amt, which totals the same incoming stock at tag
            // price.
            get;
            set;
		}

		/// <summary>
        /// 品牌名称
        /// </summary>
        public string item_brandname
        {
            get;
            set;
		}

		/// <summary>
        /// 材质名称
        /// </summary>
        public string fabric_name
        {
            get;
            set;
		}

		/// <summary>
        /// 出库吊牌价金额
        /// </summary>
        public decimal out_all_sale_amt
        {
            get;
            set;
		}

		/// <summary>
        /// 进货吊牌价金额
        /// </summary>
        public decimal in_all_sale_amt
        {
            get;
            set;
		}


    }
}
