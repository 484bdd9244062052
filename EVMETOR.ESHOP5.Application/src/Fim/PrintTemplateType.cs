namespace EVMETOR.ESHOP5.Application.Fim
{
    /// <summary>
    /// 旧版列设置的用途(LoadOldSettingCols 的 settingType)
    /// </summary>
    public static class PrintTemplateType
    {
        /// <summary>
        /// 按菜单、操作员保存的页面显示列设置(与 LY、基类控制器传入的 1 相同)
        /// </summary>
        public const int View = 1;
    }
}
