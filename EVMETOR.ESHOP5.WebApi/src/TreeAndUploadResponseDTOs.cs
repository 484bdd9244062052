/*
 * Response shapes for tree and file-upload endpoints. A tree response carries two separate node
 * lists, each with its own parent id, and each node pairs an id, text and state with a payload of
 * type T. The upload types carry the stored file's extension and server path, plus the column
 * names found in the file.
 */
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.WebApi
{
    /// <summary>
    /// Tree返回数据
    /// </summary>
    public class TreeResponseDTO<T> : BaseResponseDTO
    {
        /// <summary>
        /// Both node lists start empty so callers can add nodes without null checks; pid and
        /// secondPid stay null until they are set.
        /// </summary>
        public TreeResponseDTO()
        {
            nodes = new List<TreeNode<T>>();
            secondNodes = new List<TreeNode<T>>();
        }

        public string pid { get; set; }
        public List<TreeNode<T>> nodes { get; set; }

        /// <summary>
        /// 第二柱分类ID
        /// </summary>
        public string secondPid { get; set; }

        /// <summary>
        /// 第二支分类节点
        /// </summary>
        public List<TreeNode<T>> secondNodes { get; set; }
    }

    public class TreeNode<T>
    {
        public string id { get; set; }
        public string text { get; set; }
        public string state { get; set; }
        public T data { get; set; }
        /// <summary>
        /// Factory that sets all four node properties in one call.
        /// </summary>
        public static TreeNode<T> NewNode(string id, string text, string state, T data)
        {
            return new TreeNode<T>() { id = id, text = text, state = state, data = data };
        }
    }
    /// <summary>
    /// 导入上传响应数据
    /// </summary>
    public class UploadFileResponseDTO : BaseResponseDTO
    {
        public UploadFileResponseDTO()
        {
            // Starts empty so callers can append column names directly.
            columns = new List<string>();
        }
        public string fileExtension { get; set; }
        public string fileServerPath { get; set; }
        public List<string> columns { get; set; }
    }

    /// <summary>
    /// Declares its own success and message fields instead of inheriting them, and has both
    /// fileServerPath and ServerPath.
    /// </summary>
    public class UploadResult
    {
        public string fileExtension { get; set; }
        public string fileServerPath { get; set; }
        public bool success { get; set; }
        public string message { get; set; }
        public string ServerPath { get; set; }
    }
}
