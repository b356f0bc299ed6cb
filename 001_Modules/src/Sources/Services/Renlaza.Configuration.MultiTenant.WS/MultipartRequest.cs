namespace Renlaza.Configuration.Ws
{
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Threading.Tasks;
    using System.IO;
    using System.Text;

    /// <summary>
    /// Representa un archivo recibido en una petición multipart.
    /// </summary>
    public class MultipartFile
    {
        /// <summary>
        /// Gets or sets tamaño del archivo
        /// </summary>
        public long ContentLength { get; set; }

        /// <summary>
        /// Gets or sets tipo del archivo
        /// </summary>
        public string ContentType { get; set; }

        /// <summary>
        /// Gets or sets Nombre del archivo
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// Gets or sets stream data
        /// </summary>
        public Stream InputStream { get; set; }
    }

    /// <summary>
    /// Representa parsea datos del mutipart request.
    /// </summary>
    public class MultipartRequest
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MultipartRequest" /> class.
        /// </summary>
        public MultipartRequest()
        {
            this.Form = new NameValueCollection();
            this.Files = new Dictionary<string, MultipartFile>();
        }

        /// <summary>
        /// Gets files
        /// </summary>
        public Dictionary<string, MultipartFile> Files { get; private set; }

        /// <summary>
        /// Gets form
        /// </summary>
        public NameValueCollection Form { get; private set; }

        /// <summary>
        /// Parser
        /// </summary>
        /// <param name="data">Stream con la info</param>
        /// <param name="contentType">tipo del parseo</param>
        /// <returns>Request parseado</returns>
        public static async Task<MultipartRequest> Parse(Stream data, string contentType)
        {
            // Buffers the whole body in memory and splits it into parts. Parts with a file name go
            // to Files and the rest go to Form.
            var request = new MultipartRequest();
            using (var streamContent = new StreamContent(data))
            {
                // The header value must be a multipart type with a boundary, which
                // ReadAsMultipartAsync uses to split the body.
                streamContent.Headers.ContentType = MediaTypeHeaderValue.Parse(contentType);
                var form = await streamContent.ReadAsMultipartAsync();
                foreach (var httpContent in form.Contents)
                {
                    var fileData = new MultipartFile();
                    // Every part must carry a Content-Disposition header with a name, or the lines
                    // below throw.
                    fileData.FileName = httpContent.Headers.ContentDisposition.FileName;
                    var name = httpContent.Headers.ContentDisposition.Name;
                    // Header values can arrive quoted, so the quotes are stripped from names and
                    // file names.
                    name = name.Trim('"');
                    if (!string.IsNullOrWhiteSpace(fileData.FileName))
                    {
                        fileData.FileName = fileData.FileName.Trim('"');
                        fileData.InputStream = await httpContent.ReadAsStreamAsync();
                        // Length can be read because the part content is buffered in memory.
                        fileData.ContentLength = fileData.InputStream.Length;
                        // File parts must also send a Content-Type header.
                        fileData.ContentType = httpContent.Headers.ContentType.MediaType;
                        // A repeated file name puts this part under its field name instead,
                        // replacing any entry already under that name.
                        if (!request.Files.ContainsKey(fileData.FileName))
                        {
                            request.Files.Add(fileData.FileName, fileData);
                        }
                        else
                        {
                            request.Files[name] = fileData;
                        }
                    }
                    else
                    {
                        using (var stream = await httpContent.ReadAsStreamAsync())
                        {
                            // Decoded as UTF-8 unless a byte order mark says otherwise.
                            using (StreamReader reader = new StreamReader(stream, Encoding.UTF8, true))
                            {
                                var sValue = reader.ReadToEnd();
                                // Repeated field names are kept, and NameValueCollection joins
                                // their values with commas when read.
                                request.Form.Add(name, sValue);
                            }
                        }
                    }
                }

                return request;
            }
        }
    }
}
