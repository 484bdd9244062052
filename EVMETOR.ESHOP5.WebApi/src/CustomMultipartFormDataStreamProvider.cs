/*
 * Saves each uploaded multipart file under the given directory with a random 32-hex-digit GUID
 * name that keeps the client's extension.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;

namespace EVMETOR.ESHOP5.WebApi
{
    public class CustomMultipartFormDataStreamProvider : MultipartFormDataStreamProvider
    {
        public CustomMultipartFormDataStreamProvider(string path) : base(path) { }

        public override string GetLocalFileName(HttpContentHeaders headers)
        {
            // Quotes are stripped before taking the extension, so "\"photo.jpg\"" yields ".jpg".
            return Guid.NewGuid().ToString("N") + Path.GetExtension(headers.ContentDisposition.FileName.Replace("\"", string.Empty));
        }
    }
}
