using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Domain.Admin.Contract
{
    /// <summary>
    /// 系统参数服务：参数存放在 t_sys_system，按参数号读写
    /// </summary>
    public interface ISysSettingService
    {
        /// <summary>读取参数值，参数不存在或值为空时返回 defVal</summary>
        string GetSystemValByVarId(string varId, string defVal = null, bool fromCache = true);
        /// <summary>读取门店参数(t_sys_branch_option)，门店未设置时返回 defaultVal</summary>
        string GetWxSystemValByVarId(string branchNo, string varId, string defaultVal = null);
        /// <summary>参数值为 "1" 时返回 true</summary>
        bool ShowSysVarId(string varId);
        /// <summary>新增或修改参数值</summary>
        void SetSystemValByVarId(string varId, string varValue);
        /// <summary>修改已存在参数的值，参数不存在时不做任何事</summary>
        void UpdateSystemValByVarId(string varId, string varValue);
        /// <summary>新增或修改一条参数记录</summary>
        void UpdateOrAddSystemValByVarId(t_sys_system sys);
        /// <summary>是否启用价格数据权限(price_data_grant)</summary>
        bool UsePriceDataAuthorization();
        /// <summary>是否启用商品自定义属性(item_pro_code1..6 任一已命名)</summary>
        bool IsProCodeOpen();
        /// <summary>是否启用批次管理(item_batch)</summary>
        bool ItemBatch();
        /// <summary>入库数量是否不能超过订单(check_over_order_in)</summary>
        bool IsCheckOverOrderIn();
        /// <summary>弹出选择框每页条数(pop_pagesize_set)</summary>
        int PopPageSizeSet();
        /// <summary>报表查询的最大天数(rpt_query_day_range)</summary>
        int ReportQueryDayRange();
        /// <summary>单据查询的最大天数(sheet_query_day_range)</summary>
        int SheetQueryDayRange();
        /// <summary>单据打印明细字号(print_detail_font_size)</summary>
        int PrintDetailFontSize();
        string GetDateFormat();
        string GetQtyFormat();
        string GetPriceFormat();
        string GetAmountFormat();
        string GetRateFormat();
        /// <summary>商品列表中编码、名称、规格、自编码列的显示：0 隐藏，1 默认宽度，大于 1 为列宽</summary>
        int ItemNoSetting();
        int ItemNameSetting();
        int ItemSizeSetting();
        int ItemSubnoSetting();
        GlobalSetting GetGlobalSetting();
    }
}
