/*
 * Sends the request taken from a WebRequestTool, then records the status code, content type and
 * length of the reply. Error replies that arrive as a WebException are kept the same way, while a
 * failure with no reply leaves the code at 0. The body is read once into a cached byte array,
 * either at construction or on the first call to bodyBytes or bodyString, and the response is
 * closed after that read. bodyString and bodyJson then decode the cached array.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Net;
using System.Text;

namespace UtilsCommon
{
    public class WebRequestToolResponse
    {
        public static int DEF_ERR_CODE = -1;

        private WebRequestTool _source;
        private HttpWebResponse _response;
        private int _httpCode;
        private long _contentLength;
        private string _contentType;
        private byte[] _bytes;
        private bool _isParsed;
        private string _string;
        
        /// <summary>
        /// When readBody is true the body is read eagerly and the connection closed; when false the
        /// caller reads the body later and must close it.
        /// </summary>
        public WebRequestToolResponse(WebRequestTool source, bool readBody = true)
        {
            this._source = source;
            try
            {
                this._response = (HttpWebResponse)source.request().GetResponse();
                this._httpCode = (int)this._response.StatusCode;
                this._contentType = this._response.ContentType;
                this._contentLength = this._response.ContentLength;
                this._bytes = (readBody ? this.bodyBytes() : null);
            }
            catch (WebException e)
            {
                Console.WriteLine("[WebRequestToolResponse] - get response exception: " + e.Message);
                // e.Response is null when no reply arrived at all, such as on a connection
                // failure, hence the null checks that fall back to code 0, no type and length 0.
                this._response = (HttpWebResponse)e.Response;
                this._httpCode = ((this._response == null) ? 0 : (int)this._response.StatusCode);
                this._contentType = ((this._response == null) ? null : this._response.ContentType);
                this._contentLength = ((this._response == null) ? 0L : this._response.ContentLength);
                this._bytes = (readBody ? this.bodyBytes() : null);
            }
        }

        public HttpWebResponse response()
        {
            return this._response;
        }

        public int httpCode()
        {
            return this._httpCode;
        }

        public bool isSuccessful()
        {
            // Treats only 2xx codes as success, so the 0 used when no reply arrived counts as
            // failure.
            return this._httpCode >= 200 && this._httpCode < 300;
        }

        public string bodyContentType()
        {
            return this._contentType;
        }

        public long bodyContentLength()
        {
            return this._contentLength;
        }

        public Stream bodyStream()
        {
            return this._response.GetResponseStream();
        }

        private void bodyStreamReadToBytesArray()
        {
            // Marks the body as parsed before reading, so a later bodyBytes call returns the
            // cached result instead of reading a closed stream again.
            checkParsedAndSet();
            try
            {
                byte[] buffer = new byte[1024];
                int bytesRead;
                using (MemoryStream ms = new MemoryStream())
                {
                    while ((bytesRead = bodyStream().Read(buffer, 0, buffer.Length)) > 0)
                    {
                        ms.Write(buffer, 0, bytesRead);
                    }
                    this._bytes = ms.ToArray();
                    this.close();
                }
            }
            catch (Exception)
            {
                // Any read failure, including a null response, leaves the bytes as they were (null
                // unless set) and still closes the response.
                this.close();
            }
        }

        public byte[] bodyBytes()
        {
            if (!this._isParsed)
            {
                bodyStreamReadToBytesArray();
            }
            return this._bytes;
        }

        /// <summary>
        /// Replaces the body with the given bytes and marks it parsed, so the stream is never read
        /// afterward; the cached string is cleared so bodyString decodes the new bytes.
        /// </summary>
        public WebRequestToolResponse bodyBytes(byte[] bytes)
        {
            this._isParsed = true;
            this._bytes = bytes;
            this._string = null;
            return this;
        }

        public string bodyString()
        {
            if (this._string == null)
            {
                // Skips decoding when the body yields no bytes, in which case null is returned.
                if (this._bytes != null || (!this._isParsed && bodyBytes() != null))
                {
                    // Decodes as UTF-8, whatever charset the content type names.
                    this._string = Encoding.UTF8.GetString(bodyBytes());
                }
            }
            return this._string;
        }

        /// <summary>
        /// Gives null both for malformed JSON and for a missing body, since parsing a null string
        /// throws ArgumentNullException.
        /// </summary>
        public JToken bodyJson()
        {
            try
            {
                return JToken.Parse(bodyString());
            }
            catch (JsonReaderException)
            {
                return null;
            }
            catch (ArgumentNullException)
            {
                return null;
            }
        }

        private void checkParsedAndSet()
        {
            if (!this._isParsed)
            {
                this._isParsed = true;
                return;
            }
            throw new Exception("[FunResponseBody] Disallow repeated parsing");
        }

        public void close()
        {
            if (this._response != null)
            {
                this._response.Close();
            }
        }

        public override string ToString()
        {
            return "WebRequestToolResponse{httpCode=" + this._httpCode + ", contentType='" + this._contentType + "', contentLength=" + this._contentLength + "}";
        }
    }
}
