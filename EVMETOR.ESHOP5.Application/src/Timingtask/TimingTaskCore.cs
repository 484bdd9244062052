using System;
using System.IO;
using System.Linq;
using System.Text;
using Quartz;
using Quartz.Impl;
using Quartz.Impl.Calendar;
using System.Net.Mail;

namespace EVMETOR.ESHOP5.Application.Timingtask
{
    [DisallowConcurrentExecution]
    public partial class CheckJob : IJob
    {
        private string PublicKey()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<RSAKeyValue><Modulus>y9xBxni4SMEBAIHSANPa+Dd0gsO5VEDY50ge5vvoJb9PVHNuEJwDUyd7DQdzXi6BpeJyglKvcNZgmZQzF4W/VbXafTg/OQRKJGUATm4ovp4IM9nf+K9P5yqYlpuRKe4e/94xiQ01PTgZ0p9H9p+SqMCzgi1vXdZGN4Z5Lh1sOlk=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>");
            return sb.ToString();
        }
        private string RSAEncrypt(string rawInput, string publicKey)
        {
            if (string.IsNullOrEmpty(rawInput))
            {
                return string.Empty;
            }

            if (string.IsNullOrWhiteSpace(publicKey))
            {
                throw new ArgumentException("Invalid Public Key");
            }

            using (var rsaProvider = new System.Security.Cryptography.RSACryptoServiceProvider())
            {
                var inputBytes = System.Text.Encoding.UTF8.GetBytes(rawInput);//有含义的字符串转化为字节流
                rsaProvider.FromXmlString(publicKey);//载入公钥
                int bufferSize = (rsaProvider.KeySize / 8) - 11;//单块最大长度
                var buffer = new byte[bufferSize];
                using (MemoryStream inputStream = new MemoryStream(inputBytes), outputStream = new MemoryStream())
                {
                    while (true)
                    { //分段加密
                        int readSize = inputStream.Read(buffer, 0, bufferSize);
                        if (readSize <= 0)
                        {
                            break;
                        }

                        var temp = new byte[readSize];
                        Array.Copy(buffer, 0, temp, 0, readSize);
                        var encryptedBytes = rsaProvider.Encrypt(temp, false);
                        outputStream.Write(encryptedBytes, 0, encryptedBytes.Length);
                    }
                    return Convert.ToBase64String(outputStream.ToArray());//转化为字符串
                }
            }
        }
    }

    public partial class TimingTaskCore
    {
        private static ISchedulerFactory sf = new StdSchedulerFactory();
        private static IScheduler scheduler;

        public static void ShutDown()
        {
            if (scheduler != null && !scheduler.IsShutdown)
            {
                scheduler.Shutdown();
            }
        }

        /// <summary>
        /// 只运行一次
        /// </summary>
        public static void StartOne()
        {
            CheckJob cj = new CheckJob();
            cj.Execute(null);
        }
    }
}
