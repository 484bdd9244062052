using System;
using System.Configuration;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using System.Web.Hosting;

namespace EVMETOR.ESHOP5.Application.Yun
{
    /// <summary>
    /// 站点路径
    /// </summary>
    public class WebHelper
    {
        /// <summary>
        /// 虚拟路径（~/...）转物理路径；不在站点中运行时相对程序目录
        /// </summary>
        public string MapPath(string virtualPath)
        {
            string path = HostingEnvironment.IsHosted ? HostingEnvironment.MapPath(virtualPath) : null;
            return path ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, (virtualPath ?? "").TrimStart('~', '/').Replace('/', Path.DirectorySeparatorChar));
        }
    }

    /// <summary>
    /// 解压云端下载的报表压缩包
    /// </summary>
    public static class UnZipClass
    {
        /// <summary>
        /// 解压到目录（已有文件覆盖）；不支持加密压缩包，password 须为空。成功返回 true
        /// </summary>
        public static bool DecompressFile(string zipFile, string targetDir, string password)
        {
            if (!string.IsNullOrEmpty(password) || !File.Exists(zipFile))
            {
                return false;
            }
            string temp = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            try
            {
                ZipFile.ExtractToDirectory(zipFile, temp);
                foreach (string file in Directory.GetFiles(temp, "*", SearchOption.AllDirectories))
                {
                    string target = Path.Combine(targetDir, file.Substring(temp.Length + 1));
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    File.Copy(file, target, true);
                }
            }
            finally
            {
                if (Directory.Exists(temp))
                {
                    Directory.Delete(temp, true);
                }
            }
            return true;
        }
    }

    /// <summary>
    /// 云平台接口的公共设置
    /// </summary>
    public class BaseApiModel
    {
        /// <summary>
        /// 云平台发给本店的 RSA 公钥（XML），取 appSettings 的 YunSecretKey，未配置为空
        /// </summary>
        public static string GetSecretKey()
        {
            return ConfigurationManager.AppSettings["YunSecretKey"] ?? string.Empty;
        }
    }

    /// <summary>
    /// 云平台认证信息的加密
    /// </summary>
    public static class RsaHelper
    {
        /// <summary>
        /// 用云平台的 RSA 公钥（XML）加密，结果为 Base64；没有公钥时返回空串
        /// </summary>
        public static string YunPlatformEncrypt(string text, string publicKey)
        {
            if (string.IsNullOrWhiteSpace(publicKey) || string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }
            using (var rsa = new RSACryptoServiceProvider())
            {
                rsa.FromXmlString(publicKey);
                return Convert.ToBase64String(rsa.Encrypt(Encoding.UTF8.GetBytes(text), false));
            }
        }
    }
}
