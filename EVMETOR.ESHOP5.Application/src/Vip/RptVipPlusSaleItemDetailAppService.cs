/*
 * Supplies the total columns and the default order for the PLUS sale item-detail report, the DTO
 * for its rows, and a grid-column controller that adds cost-related columns according to operator
 * rights. The report service sums sale quantity, sale amount and reference gross profit, and sorts
 * by sale amount descending. The column controller first lets its base class apply operator rights
 * to the column list. It then appends the reference cost price and reference gross profit columns,
 * but only when the operator holds the cost-price or the gross-profit price right. The DTO's
 * oper_date and birthday are serialized through EvmetorDateTimeConverter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 会员-PLUS业绩明细（详细）表AppService
    /// </summary>  
    public partial class RptVipPlusSaleItemDetailAppService : Core.BaseReportAppService<RptVipPlusSaleItemDetailDTO>
    {
        /// <summary>
        /// Member-setting service, created once per report-service instance in the constructor.
        /// </summary>
        private IVipSettingService _sysVipSet; //会员系统设置相关服务

        public RptVipPlusSaleItemDetailAppService()
        {
            _sysVipSet = new VipSettingService();
        }

        /// <summary>
        /// 获取SQL合计字符串
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            //需要统计(合计)的列
            return "SUM(sale_qnty) AS sale_qnty,SUM(sale_money) AS sale_money,SUM(avg_amt) AS avg_amt";
        }

        /// <summary>
        /// 获取默认排序语句（format：A desc）
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            // The largest sale amount comes first; this sort needs sale_money as an output column
            // of the report query.
            return "sale_money desc";
        }
    }

    /// <summary>
    /// 会员-PLUS业绩明细（详细）表DTO
    /// </summary>
    public class RptVipPlusSaleItemDetailDTO : Core.BaseReportDTO
    {
        /// <summary>
        /// 门店(公司)编码
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// 门店(公司)
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// 流水账号
        /// </summary>
        public string flow_no { get; set; }
        /// <summary>
        /// 日期
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }
        /// <summary>
        /// 品牌
        /// </summary>
        public string item_brandname { get; set; }
        /// <summary>
        /// 分类
        /// </summary>
        public string item_clsname { get; set; }

        /// <summary>
        /// 商品编码
        /// </summary>
        public string item_no { get; set; }
        /// <summary>
        /// 商品名称
        /// </summary>
        public string item_name { get; set; }
        /// <summary>
        /// 条码
        /// </summary>
        public string item_barcode { get; set; }
        /// <summary>
        /// 生产日期
        /// </summary>
        public string produce_date { get; set; }
        /// <summary>
        /// 有效期
        /// </summary>
        public string valid_date { get; set; }
        /// <summary>
        /// 原价
        /// </summary>
        public decimal? source_price { get; set; }
        /// <summary>
        /// 业绩金额
        /// </summary>
        public decimal? sale_price { get; set; }
        /// <summary>
        /// 数量
        /// </summary>
        public decimal? sale_qnty { get; set; }
        /// <summary>
        /// 销售金额
        /// </summary>
        public decimal? sale_money { get; set; }
        /// <summary>
        /// 营业员(销售员)编码
        /// </summary>
        public string oper_id { get; set; }
        /// <summary>
        /// 营业员姓名
        /// </summary>
        public string oper_name { get; set; }
        /// <summary>
        /// 会员引荐人
        /// </summary>
        public string sale_man { get; set; }
        /// <summary>
        /// 会员卡卡号
        /// </summary>
        public string card_no { get; set; }
        /// <summary>
        /// 会员姓名
        /// </summary>
        public string vip_name { get; set; }
        /// <summary>
        /// 生日
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? birthday { get; set; }
        /// <summary>
        /// 地址
        /// </summary>
        public string vip_add { get; set; }
        /// <summary>
        /// 电话
        /// </summary>
        public string vip_tel { get; set; }
        /// <summary>
        /// 移动电话
        /// </summary>
        public string mobile { get; set; }
        /// <summary>
        /// 创建员工编码
        /// </summary>
        public string oper_name1 { get; set; }
        /// <summary>
        /// 会员发卡公司
        /// </summary>
        public string card_issuer_branch_name { get; set; }
        /// <summary>
        /// 销售员姓名/编码
        /// </summary>
        public string sale_name { get; set; }
        /// <summary>
        /// 参考成本价
        /// </summary>
        public decimal? cost_amt { get; set; }
        /// <summary>
        /// 参考毛利
        /// </summary>
        public decimal? avg_amt { get; set; }
        /// <summary>
        /// 日期时分秒
        /// </summary>
        public DateTime? oper_dtdate { get; set; }
        /// <summary>
        /// 颜色
        /// </summary>
        public string color_name { get; set; }
        /// <summary>
        /// 尺码
        /// </summary>
        public string size_name { get; set; }
    }

    /// <summary>
    /// 会员-PLUS业绩明细(详细)表查询列显示设置
    /// </summary>
    public partial class RptVipPlusSaleItemDetailGridColumnCtrl : BaseGridColumnCtrl
    {
        /// <summary>
        /// Copied into the flag of both columns added below.
        /// </summary>
        string gridFlag;

        /// <summary>
        /// 处理表格列权限
        /// </summary>
        public override void DealColumnsWithOperRights(string operId, List<Entity.t_sys_grid_column_setting> cols)
        {
            // The base rights handling runs first, so the two columns added below come after
            // whatever the base keeps or removes and are not affected by it.
            base.DealColumnsWithOperRights(operId, cols);

            //添加可生成的表格列
            const int maxOrderIndex = 15;//第几个位置开始!
            // The operator's price rights, fetched here, decide below whether the cost columns are
            // shown.
            Domain.Admin.Implement.OperGrantService opergrantsrv = new Domain.Admin.Implement.OperGrantService();
            List<Domain.Admin.Contract.PriceGrantType> priceRights = opergrantsrv.GetPriceRights(operId);
            //参考成本价,参考毛利
            Entity.t_sys_grid_column_setting gridCost = new Entity.t_sys_grid_column_setting { flag = gridFlag, field = "cost_amt", title = "参考成本价", width = 90, align = GridAlignType.right.ToString(), halign = GridAlignType.center.ToString(), formatter = FormatterType.price.ToString(), editor = "", sortable = EnableType.是.GetEnableString(), hidden = EnableType.否.GetEnableString(), checkbox = EnableType.否.GetEnableString(), isPrint = EnableType.是.GetEnableString(), styler = "", orderIndex = maxOrderIndex, operId = "" };
            // Gross profit takes orderIndex maxOrderIndex + 1 = 16, right after the cost column at
            // 15. It uses the amount formatter and is not sortable, while the cost column uses the
            // price formatter and is sortable.
            Entity.t_sys_grid_column_setting gridAvgamt = new Entity.t_sys_grid_column_setting { flag = gridFlag, field = "avg_amt", title = "参考毛利", width = 90, align = GridAlignType.right.ToString(), halign = GridAlignType.center.ToString(), formatter = FormatterType.amount.ToString(), editor = "", sortable = EnableType.否.GetEnableString(), hidden = EnableType.否.GetEnableString(), checkbox = EnableType.否.GetEnableString(), isPrint = EnableType.是.GetEnableString(), styler = "", orderIndex = maxOrderIndex + 1, operId = "" };
            ////拥有成本价权限
            if (priceRights.Contains(Domain.Admin.Contract.PriceGrantType.CostPrice) || priceRights.Contains(Domain.Admin.Contract.PriceGrantType.GrossProfitPrice))
            {
                // Either right alone adds both columns; with neither, cols keeps only what the
                // base call left. The columns are appended without checking whether cols already
                // holds these fields.
                cols.Add(gridCost);
                cols.Add(gridAvgamt);
            }
        }
    }
}
