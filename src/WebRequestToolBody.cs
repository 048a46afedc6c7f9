/*
 * Holds an outgoing request body as a content type plus a byte array, built through chained
 * setters that each return the same instance. The static factories pick the content type and fill
 * the bytes, either directly or by encoding text as UTF-8, and writeTo then sends those bytes to a
 * stream.
 */
using System.IO;
using System.Text;

namespace UtilsCommon
{
    public class WebRequestToolBody
    {
        private string _contentType;
        private byte[] _bytes;
        private string _string;

        public string contentType()
        {
            return this._contentType;
        }

        public WebRequestToolBody contentType(string contentType)
        {
            this._contentType = contentType;
            return this;
        }

        public byte[] bytes()
        {
            return this._bytes;
        }

        public WebRequestToolBody bytes(byte[] bytes)
        {
            this._bytes = bytes;
            return this;
        }

        public string @string()
        {
            return this._string;
        }

        /// <summary>
        /// Stores the text and its UTF-8 bytes together, so contentLength and writeTo see the
        /// encoded length; for example "é" gives two bytes, not one. The text must not be null,
        /// since the encoder throws on null.
        /// </summary>
        public WebRequestToolBody @string(string text)
        {
            this._string = text;
            this._bytes = Encoding.UTF8.GetBytes(text);
            return this;
        }

        /// <summary>
        /// Counts bytes, not characters, and gives 0 when no bytes are set.
        /// </summary>
        public long contentLength()
        {
            return (_bytes == null?0:_bytes.Length);
        }

        /// <summary>
        /// Closes the stream after writing, so nothing more can be written to it.
        /// </summary>
        public void writeTo(Stream outputStream)
        {
            outputStream.Write(this.bytes(), 0, this.bytes().Length);
            outputStream.Close();
        }

        public override string ToString()
        {
            return "WebRequestToolBody{contentType=" + this.contentType() + ", text=" + this._string + "}";
        }

        public static WebRequestToolBody createBytesBody(byte[] bytes)
        {
            WebRequestToolBody httpBody = new WebRequestToolBody();
            httpBody.contentType("application/octet-stream");
            httpBody.bytes(bytes);
            return httpBody;
        }

        public static WebRequestToolBody createTextBody(string text)
        {
            WebRequestToolBody httpBody = new WebRequestToolBody();
            httpBody.contentType("text/plain; charset=utf-8");
            httpBody.@string(text);
            return httpBody;
        }

        public static WebRequestToolBody createJsonBody(string json)
        {
            WebRequestToolBody httpBody = new WebRequestToolBody();
            httpBody.contentType("application/json");
            httpBody.@string(json);
            return httpBody;
        }
    }
}
