using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Bas
{
    /// <summary>
    /// 门店商品查询 的数据传输对象类
    /// </summary>
    public class RptBranchItemQueryDTO : BaseReportDTO
    {
        /// <summary>
        /// 商品图片
        /// </summary>
        public string item_picture { get; set; }
        /// <summary>
        /// 商品条码
        /// </summary>
        public string item_no { get; set; }
        /// <summary>
        /// 副条码
        /// </summary>
        public string item_subno { get; set; }
        /// <summary>
        /// 规格
        /// </summary>
        public string item_size { get; set; }
        /// <summary>
        /// 商品名称
        /// </summary>
        public string item_name { get; set; }

        /// <summary>
        /// 规格的简称
        /// </summary>
        public string item_subname { get; set; }

        /// <summary>
        /// 门店编号
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// 门店名称
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// 进货价
        /// </summary>
        public decimal? price { get; set; }
        /// <summary>
        /// 零售价
        /// </summary>
        public decimal? sale_price { get; set; }
        /// <summary>
        /// 批发价
        /// </summary>
        public decimal? base_price { get; set; }

        /// <summary>
        /// 会员价
        /// </summary>
        public decimal? vip_price { get; set; }

        /// <summary>
        /// 配送价
        /// </summary>
        public decimal? scheme_price { get; set; }

        /// <summary>
        /// 最低限价
        /// </summary>
        public decimal? sale_min_price { get; set; }

        /// <summary>
        /// 会员价2
        /// </summary>
        public decimal? vip_price2 { get; set; }

        /// <summary>
        /// 会员价3
        /// </summary>
        public decimal? vip_price3 { get; set; }

        /// <summary>
        /// 会员价4
        /// </summary>
        public decimal? vip_price4 { get; set; }

        /// <summary>
        /// 会员价5
        /// </summary>
        public decimal? vip_price5 { get; set; }

        /// <summary>
        /// 会员价2(原价)
        /// </summary>
        public decimal? old_vip2 { get; set; }

        /// <summary>
        /// 会员价2(新价)
        /// </summary>
        public decimal? new_vip2 { get; set; }

        /// <summary>
        /// 会员价3(原价)
        /// </summary>
        public decimal? old_vip3 { get; set; }

        /// <summary>
        /// 会员价3(新价)
        /// </summary>
        public decimal? new_vip3 { get; set; }

        /// <summary>
        /// 会员价4(原价)
        /// </summary>
        public decimal? old_vip4 { get; set; }

        /// <summary>
        /// 会员价4(新价)
        /// </summary>
        public decimal? new_vip4 { get; set; }

        /// <summary>
        /// 会员价5(原价)
        /// </summary>
        public decimal? old_vip5 { get; set; }

        /// <summary>
        /// 会员价5(新价)
        /// </summary>
        public decimal? new_vip5 { get; set; }
        /// <summary>
        /// 品牌编号
        /// </summary>
        public string item_brand { get; set; }
        /// <summary>
        /// 商品类别
        /// </summary>
        public string item_clsno { get; set; }
        /// <summary>
        /// 产地
        /// </summary>
        public string product_area { get; set; }

        /// <summary>
        /// 单位
        /// </summary>
        public string unit_no { get; set; }
        /// <summary>
        /// 称重
        /// </summary>
        public string measure_flag { get; set; }
        /// <summary>
        /// 是否供应商品
        /// </summary>
        public string item_sup_flag { get; set; }
        /// <summary>
        /// 是否零售商品
        /// </summary>
        public string sale_flag { get; set; }
        /// <summary>
        /// 套装商品
        /// </summary>
        public string combine_sta { get; set; }
        /// <summary>
        /// 进项税
        /// </summary>
        public decimal? purchase_tax { get; set; }
        /// <summary>
        /// 销项税
        /// </summary>
        public decimal? sale_tax { get; set; }
        /// <summary>
        /// 会员卡折
        /// </summary>
        public string vip_acc_flag { get; set; }
        /// <summary>
        /// 会员卡折扣数
        /// </summary>
        public decimal? vip_acc_num { get; set; }
        /// <summary>
        /// 促销标记
        /// </summary>
        public string promote_flag { get; set; }
        /// <summary>
        /// 允许库存
        /// </summary>
        public string item_stock { get; set; }
        /// <summary>
        /// 允许赠品
        /// </summary>
        public string en_gift { get; set; }
        /// <summary>
        /// 允许改价
        /// </summary>
        public string change_price { get; set; }
        /// <summary>
        /// 允许折扣
        /// </summary>
        public string en_dis { get; set; }
        /// <summary>
        /// 门店商品状态
        /// </summary>
        public string branch_price { get; set; }

        /// <summary>
        /// 自定义类别1
        /// </summary>
        public string pro_code1 { get; set; }
        /// <summary>
        /// 自定义类别2
        /// </summary>
        public string pro_code2 { get; set; }
        /// <summary>
        /// 自定义类别3
        /// </summary>
        public string pro_code3 { get; set; }
        /// <summary>
        /// 自定义类别4
        /// </summary>
        public string pro_code4 { get; set; }
        /// <summary>
        /// 自定义类别5
        /// </summary>
        public string pro_code5 { get; set; }
        /// <summary>
        /// 自定义类别6
        /// </summary>
        public string pro_code6 { get; set; }
        /// <summary>
        /// 录入人
        /// </summary>
        public string build_man { get; set; }
        /// <summary>
        /// 录入日期
        /// </summary>
        public string build_date { get; set; }
        /// <summary>
        /// 修改人
        /// </summary>
        public string last_modi_man { get; set; }
        /// <summary>
        /// 修改日期
        /// </summary>
        public string modify_date { get; set; }

    }

}
