using System.Xml;

namespace EVMETOR.ESHOP5.Common
{
    /// <summary>
    /// 读取 XML 文件
    /// </summary>
    public class XmlHelper
    {
        private readonly XmlDocument _doc = new XmlDocument();

        public XmlHelper(string filePath)
        {
            _doc.Load(filePath);
        }

        /// <summary>
        /// 取节点文本：path 为相对根节点的路径（如 MENU3/MENU12），也可从根节点名起（如 ALL）；节点不存在时返回空串
        /// </summary>
        public string GetXmlNodeText(string path)
        {
            XmlNode node = (_doc.DocumentElement == null ? null : _doc.DocumentElement.SelectSingleNode(path)) ?? _doc.SelectSingleNode(path);
            return node == null ? string.Empty : node.InnerText;
        }
    }
}
