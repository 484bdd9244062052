using System.Data.Entity.ModelConfiguration;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using EVMETOR.ESHOP5.Application.Core;
namespace EVMETOR.ESHOP5.Application.Stm
{
   //自定义查询表头DTO类，包括需要展示的字段
    public class RptBranchStockQueryNewDTO : BaseReportDTO
	{

		  /// <summary>
        /// 款号
        /// </summary>
        public string item_no
        {
            get;
            set;
		}
		/// <summary>
        /// 货号
        /// </summary>
        public string item_subno
        {
            get;
            set;
		}
		/// <summary>
        /// 商品名称
        /// </summary>
        public string item_name
        {
            get;
            set;
		}
		/// <summary>
        /// 店铺代码
        /// </summary>
        public string branch_no
        {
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
        /// 分类代码
        /// </summary>
        public string item_clsno
        {
            get;
            set;
		} 
		/// <summary>
        /// 分类名称
        /// </summary>
        public string item_clsname
        {
            get;
            set;
		}
		/// <summary>
        /// 品牌代码
        /// </summary>
        public string item_brand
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
        /// 进价
        /// </summary>
        public decimal? in_price
        {
            get;
            set;
		}

		/// <summary>
        /// 售价
        /// </summary>
        public decimal? sale_price
        {
            get;
            set;
		}

		/// <summary>
        /// 颜色id
        /// </summary>
        public string color_id
        {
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
        /// 库存数量
        /// </summary>
        public decimal? qty
        {
            get;
            set;
		}

		/// <summary>
        /// 品牌名称
        /// </summary>
        public string brand_name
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
        /// 总库存
        /// </summary>
        public decimal? total_qty
        {
            get;
            set;
		}



    }
}
