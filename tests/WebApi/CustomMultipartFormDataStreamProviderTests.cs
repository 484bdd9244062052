using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using EVMETOR.ESHOP5.WebApi;
using Xunit;

namespace EVMETOR.Tests.WebApi
{
    /// <summary>
    /// The provider that the upload actions (Excel and text imports, licence images, register keys, screen material)
    /// hand a multipart body to: it stores each file part in the given folder and names the stored file.
    /// </summary>
    public class CustomMultipartFormDataStreamProviderTests
    {
        /// <summary>
        /// Two imports of a file both called items.xlsx are two stored files, each with its own content, and keep the
        /// .xlsx extension that the upload actions check.
        /// </summary>
        [Fact]
        public void Upload_OfTwoFilesOfOneName_StoresBothWithTheirExtension()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                var body = new MultipartFormDataContent();
                body.Add(new ByteArrayContent(Encoding.UTF8.GetBytes("first")), "file", "items.xlsx");
                body.Add(new ByteArrayContent(Encoding.UTF8.GetBytes("second")), "file", "items.xlsx");
                var provider = new CustomMultipartFormDataStreamProvider(folder);

                body.ReadAsMultipartAsync(provider).Wait();

                string[] stored = provider.FileData.Select(f => f.LocalFileName).ToArray();
                Assert.Equal(2, stored.Distinct().Count());
                Assert.All(stored, f => Assert.Equal(".xlsx", Path.GetExtension(f)));
                Assert.All(stored, f => Assert.Equal(folder, Path.GetDirectoryName(f)));
                Assert.Equal(new[] { "first", "second" }, stored.Select(File.ReadAllText));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
