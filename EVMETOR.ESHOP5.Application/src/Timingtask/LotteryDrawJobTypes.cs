using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Quartz;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Common;
using System.Xml.Linq;
using System.Net;
using System.Security.Cryptography;

namespace EVMETOR.ESHOP5.Application.Timingtask
{
    public class DrawCondition
    {
        public long AwardId { get; set; }

        public decimal Amount { get; set; }

        public int Num { get; set; }
    }
    public class DrawResult
    {
        public int ErrorNo { get; set; }

        public string ErrorInfo { get; set; }

        public string Data { get; set; }
    }

    public class EvmetorDES
    {
        /// <summary>
        /// DES加密，返回十六进制字符串
        /// </summary>
        /// <param name="Text">要加密的原文</param>
        /// <returns>加密后的密文</returns>
        public static string TEncrypt(string Text)
        {
            return TEncrypt(Text, "DES_KEY_PLACEHOLDER");
        }

        /// <summary>
        /// DES加密，返回十六进制字符串
        /// </summary>
        /// <param name="Text">要加密的原文</param>
        /// <param name="sKey">密钥</param>
        /// <returns>加密后的密文</returns>
        public static string TEncrypt(string Text, string sKey)
        {
            DESCryptoServiceProvider des = new DESCryptoServiceProvider();
            byte[] inputByteArray;
            inputByteArray = Encoding.Default.GetBytes(Text);
            des.Key = System.Text.Encoding.ASCII.GetBytes(System.Web.Security.FormsAuthentication.HashPasswordForStoringInConfigFile(sKey, "md5").Substring(0, 8));
            des.IV = System.Text.Encoding.ASCII.GetBytes(System.Web.Security.FormsAuthentication.HashPasswordForStoringInConfigFile(sKey, "md5").Substring(0, 8));
            System.IO.MemoryStream ms = new System.IO.MemoryStream();
            CryptoStream cs = new CryptoStream(ms, des.CreateEncryptor(), CryptoStreamMode.Write);
            cs.Write(inputByteArray, 0, inputByteArray.Length);
            cs.FlushFinalBlock();
            StringBuilder ret = new StringBuilder();
            foreach (byte b in ms.ToArray())
            {
                ret.AppendFormat("{0:X2}", b);
            }
            return ret.ToString();
        }

        public static string simEncrypt(string strSource)
        {
            if (strSource.Length == 0)
            {
                return "";
            }
            char[] c = strSource.ToCharArray();
            for (int j = 0; j < c.Length; j++)
            {
                if (j <= c.Length / 2 - 1)
                {
                    char c1 = c[j];
                    c[j] = c[c.Length - 1 - j];
                    c[c.Length - 1 - j] = c1;
                }
            }
            StringBuilder sb = new StringBuilder();
            string i = new string(c);
            byte[] array = System.Text.Encoding.GetEncoding("gb2312").GetBytes(i);
            for (int iLoop = 0; iLoop < array.Length; iLoop++)
            {
                sb.AppendFormat("{0:X2}", array[iLoop]);
            }
            return sb.ToString();
        }

        public static string simDecrypt(string strSource)
        {
            if (strSource.Length == 0)
            {
                return "";
            }
            int k = strSource.Length;

            StringBuilder sb = new StringBuilder();
            k = strSource.Length / 2;
            byte[] array = new byte[k];
            for (int i = 0; i < k; i++)
            {
                int t = Convert.ToInt32(strSource.Substring(i * 2, 2), 16);
                array[i] = (byte)t;
            }
            char[] c = System.Text.Encoding.GetEncoding("gb2312").GetChars(array);
            for (int j = 0; j < c.Length; j++)
            {
                if (j <= c.Length / 2 - 1)
                {
                    char c1 = c[j];
                    c[j] = c[c.Length - 1 - j];
                    c[c.Length - 1 - j] = c1;
                }
            }
            return new string(c);
        }
    }
}
