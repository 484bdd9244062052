/*
 * Action result that sends a stream as a 200 response with the given media type. When a file name
 * is supplied, it is URL-encoded as UTF-8 and sent as an attachment Content-Disposition.
 * ExecuteAsync only wraps the synchronous Execute in a completed task and ignores the cancellation
 * token. The stream is handed to StreamContent, which disposes it together with the response.
 * Execute therefore does not read or close it.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using System.Net.Http.Headers;



namespace System.Web.Http
{
    public class FileStreamResult : IHttpActionResult
    {
        private readonly System.IO.Stream _stream;
        private readonly string _mediaType;
        private readonly string _fileName;

        /// <summary>
        /// With no file name, no Content-Disposition header is written.
        /// </summary>
        public FileStreamResult(System.IO.Stream stream, string mediaType)
            : this(stream, mediaType, null) { }
        public FileStreamResult(System.IO.Stream stream, string mediaType, string fileName)
        {
            _stream = stream;
            _mediaType = mediaType;
            _fileName = fileName;
        }

        /// <summary>
        /// Creates an <see cref="T:System.Net.Http.HttpResponseMessage"/> asynchronously.
        /// </summary>
        /// <param name="cancellationToken">The token to monitor for cancellation requests.</param>
        /// <returns>
        /// A task that, when completed, contains the <see cref="T:System.Net.Http.HttpResponseMessage"/>.
        /// </returns>
        public System.Threading.Tasks.Task<System.Net.Http.HttpResponseMessage> ExecuteAsync(System.Threading.CancellationToken cancellationToken)
        {
            return System.Threading.Tasks.Task.FromResult(Execute());
        }

        /// <summary>
        /// Creates an <see cref="T:System.Net.Http.HttpResponseMessage"/> synchronously.
        /// </summary>
        /// <returns>An <see cref="T:System.Net.Http.HttpResponseMessage"/>.</returns>
        private System.Net.Http.HttpResponseMessage Execute()
        {
            var response = new System.Net.Http.HttpResponseMessage(System.Net.HttpStatusCode.OK);
            try
            {
                response.Content = new System.Net.Http.StreamContent(_stream);
                response.Content.Headers.ContentType = new MediaTypeHeaderValue(_mediaType);
                // Null and empty names are both skipped.
                if (!String.IsNullOrEmpty(_fileName))
                {
                    response.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment")
                    {
                        FileName = HttpUtility.UrlEncode(_fileName, System.Text.Encoding.UTF8)
                    };
                }
                return response;
            }
            catch
            {
                response.Dispose();
                throw;
            }
        }
    }
}
