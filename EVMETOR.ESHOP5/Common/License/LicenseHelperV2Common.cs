using System.Configuration;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;

namespace EVMETOR.ESHOP5.Common
{
    /// <summary>
    /// 许可服务的公共设置与通讯：
    /// 许可服务主机取 appSettings 的 LicenseServerHost（指向本机），数据库地址与库名取仓储的连接串
    /// </summary>
    public static class LicenseHelperV2Common
    {
        /// <summary>保存动态口令的系统参数</summary>
        private const string DynamicKeyVarId = "dynamic_key";

        /// <summary>许可服务主机</summary>
        public static string DB_HOST
        {
            get { return ConfigurationManager.AppSettings["LicenseServerHost"] ?? "127.0.0.1"; }
        }

        /// <summary>数据库服务器地址</summary>
        public static string DB_ADDR
        {
            get { return Builder == null ? string.Empty : Builder.DataSource; }
        }

        /// <summary>数据库名</summary>
        public static string DB_NAME
        {
            get { return Builder == null ? string.Empty : Builder.InitialCatalog; }
        }

        /// <summary>数据库版本标识（appSettings 的 DbVersion，可为空）</summary>
        public static string Db_V
        {
            get { return ConfigurationManager.AppSettings["DbVersion"] ?? string.Empty; }
        }

        /// <summary>许可服务下发的最新动态口令</summary>
        public static string DynamicKey { get; set; } = string.Empty;

        private static SqlConnectionStringBuilder Builder
        {
            get
            {
                if (ConfigurationManager.ConnectionStrings[EvmetorRepository.ConnectionStringName] == null) return null;
                using (EvmetorRepository rep = new EvmetorRepository())
                {
                    return new SqlConnectionStringBuilder(rep.Database.Connection.ConnectionString);
                }
            }
        }

        /// <summary>
        /// 把动态口令写入系统参数表（t_sys_system 的 dynamic_key）
        /// </summary>
        public static void DbDynamicKey(string dynamicKey)
        {
            using (EvmetorRepository rep = new EvmetorRepository())
            {
                t_sys_system row = rep.t_sys_system.FirstOrDefault(t => t.sys_var_id == DynamicKeyVarId);
                if (row == null) return;
                row.sys_var_value = dynamicKey ?? string.Empty;
                rep.SaveChanges();
            }
        }

        /// <summary>
        /// 以 JSON 正文 POST 到许可服务，返回应答正文
        /// </summary>
        public static string Post(string url, string content)
        {
            HttpWebRequest rq = (HttpWebRequest)WebRequest.Create(url);
            rq.Method = "POST";
            rq.Timeout = 8000;
            rq.ContentType = "application/json;charset=utf-8";
            byte[] body = Encoding.UTF8.GetBytes(content ?? string.Empty);
            rq.ContentLength = body.Length;
            using (Stream s = rq.GetRequestStream())
            {
                s.Write(body, 0, body.Length);
            }
            using (WebResponse wp = rq.GetResponse())
            using (StreamReader sr = new StreamReader(wp.GetResponseStream(), Encoding.UTF8))
            {
                return sr.ReadToEnd();
            }
        }
    }
}
