namespace EVMETOR.Common.ComFun
{
    /// <summary>
    /// 数据库备份恢复业务。监控服务只创建它，不调用任何成员，故此处不含成员。
    /// </summary>
    public class BackupRestoreBll
    {
    }
}
