using EVMETOR.ESHOP5.WebApi.Timingtask;

namespace EVMETOR.ESHOP5.WebApi
{
    /// <summary>
    /// 应用启动时开启定时任务，停止时关闭（TimingtaskControl）
    /// </summary>
    public partial class WebApiApplication
    {
        partial void StartTimingtask()
        {
            TimingtaskControl.Start();
        }

        partial void ShutDownTimingtask()
        {
            TimingtaskControl.ShutDown();
        }
    }
}
