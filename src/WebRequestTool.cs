/*
 * Wraps HttpWebRequest in a fluent builder: each setter stores a value on the instance and returns
 * the instance, so calls chain. send turns the stored values into one request and writes the body
 * for non-GET methods. It records a WebExceptionStatus, builds a WebRequestToolResponse and passes
 * it to every registered interceptor. Headers and the body come from WebRequestToolHeader and
 * WebRequestToolBody objects. The request and response stay on the instance between sends.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace UtilsCommon {
    public class WebRequestTool {

        /**
         * host timeout (default 5000ms)
         */
        private static int DEFAULT_TIMEOUT_MILLIS = 5000;

        /// <summary>
        /// In milliseconds. send copies it to HttpWebRequest.Timeout, which bounds GetRequestStream
        /// and GetResponse.
        /// </summary>
        private int _timeoutMillis;
        
        private string _url;
        private string _proxy_url;
        private string _userAgent;
        private string _method;
        private string _accept;
        private WebExceptionStatus _status;
        /// <summary>
        /// Starts at the enum default, DecompressionMethods.None, so responses are not decompressed
        /// until one of the use methods is called.
        /// </summary>
        private  DecompressionMethods _decompressionMethods;

        /// <summary>
        /// Non-null once a send has created a request; send uses this as its sign that a request
        /// was already made.
        /// </summary>
        private HttpWebRequest _request;

        private WebRequestToolHeader _headers;
        private WebRequestToolBody _body;

        private WebRequestToolResponse _response;
        private List<Action<WebRequestToolResponse>> _responseInterceptors 
                            = new List<Action<WebRequestToolResponse>>();
        
        /*
         * ### Builder methods ###
         */
        public WebRequestTool() {
            _timeoutMillis = DEFAULT_TIMEOUT_MILLIS;
            _headers = new WebRequestToolHeader();
        }
        
        /*
         * ### Builder methods ###
         */

        /*
         * ### GETTERS & SETTERS ###
         */
        public int timeout() {
            return _timeoutMillis;
        }

        public WebRequestTool timeout(int timeoutMillis) {
            this._timeoutMillis = timeoutMillis;
            return this;
        }

        public string proxy() {
            return _proxy_url;
        }

        public WebRequestTool proxy(string proxy_url) {
            this._proxy_url = proxy_url;
            return this;
        }

        /// <summary>
        /// Each of these three methods replaces the setting rather than adding to it: calling
        /// useGzip and then useDeflate leaves Deflate only.
        /// </summary>
        public WebRequestTool useGzip() {
            this._decompressionMethods = DecompressionMethods.GZip;
            return this;
        }
        
        public WebRequestTool useDeflate() {
            this._decompressionMethods = DecompressionMethods.Deflate;
            return this;
        }
        
        public WebRequestTool useGzipDeflate() {
            this._decompressionMethods = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            return this;
        }
        
        public string accept() {
            return _accept;
        }

        public WebRequestTool accept(string accept) {
            this._accept = accept;
            return this;
        }

        public string url() {
            return _url;
        }

        public WebRequestTool url(string url) {
            this._url = url;
            return this;
        }

        public string userAgent() {
            return _userAgent;
        }

        public WebRequestTool userAgent(string userAgent) {
            this._userAgent = userAgent;
            return this;
        }

        public string method() {
            return _method;
        }

        public WebRequestTool method(string method) {
            this._method = method;
            return this;
        }

        public WebExceptionStatus status() {
            return _status;
        }

        public WebRequestTool get() {
            _method = "GET";
            _body = null;
            return this;
        }

        public WebRequestTool get(WebRequestToolBody body) {
            _method = "GET";
            this._body = body;
            return this;
        }

        public WebRequestTool post(WebRequestToolBody body) {
            _method = "POST";
            this._body = body;
            return this;
        }

        public WebRequestToolHeader headers() {
            return _headers;
        }

        /// <summary>
        /// Accepts null, in which case send adds no custom headers.
        /// </summary>
        public WebRequestTool headers(WebRequestToolHeader headers) {
            this._headers = headers;
            return this;
        }

        public WebRequestTool setHeader(string name, string value) {
            _headers.set(name, value);
            return this;
        }

        public WebRequestTool addHeader(string name, string value) {
            _headers.add(name, value);
            return this;
        }

        public WebRequestTool removeHeader(string name) {
            _headers.removeAll(name);
            return this;
        }

        public WebRequestToolBody body() {
            return _body;
        }

        public WebRequestTool body(WebRequestToolBody body) {
            this._body = body;
            return this;
        }

        public HttpWebRequest request() {
            return _request;
        }

        public WebRequestToolResponse response() {
            return _response;
        }

        /// <summary>
        /// Returns the live list, so changes made through it affect later sends.
        /// </summary>
        public List<Action<WebRequestToolResponse>> responseInterceptors() {
            return _responseInterceptors;
        }

        public WebRequestTool responseInterceptor(Action<WebRequestToolResponse> action) {
            this._responseInterceptors.Add(action);
            return this;
        }

        /*
        * ### GETTERS & SETTERS ###
        */


        public WebRequestToolResponse send(bool ignorePreviousResponse = false) {
            
            // After the first send, later calls return the stored _response without a new request
            // unless ignorePreviousResponse is true. That stored value stays null if the last
            // send failed writing the body.
            if (_request != null) {

                if (!ignorePreviousResponse) {
                    return _response;
                }
                _request = null;
                _response = null;
            }

            // A fresh request is built from the current settings only on a real send. Builder
            // changes made after the first send therefore take effect only with
            // ignorePreviousResponse.
            _request = WebRequest.Create(_url) as HttpWebRequest;

            _request.Method = _method;
            _request.ContentType = _body?.contentType();
            _request.AutomaticDecompression = _decompressionMethods;
            _request.UserAgent = _userAgent;
            _request.Accept = _accept;
            _request.KeepAlive = true;
            // Charset is added to every request, in addition to any custom headers that follow.
            _request.Headers.Add("Charset", "UTF-8");

            _request.Timeout = _timeoutMillis;

            if (_headers != null) {

                // Reads all() as a flat list of alternating name and value, so index i is a name
                // and i + 1 is its value. Headers.Add keeps both values when a name repeats.
                // Restricted headers such as User-Agent throw here, so they go through the
                // builder's own setters.
                for (int i = 0; i < _headers.all().Count; i += 2) {

                    var key = _headers.all()[i].ToString();
                    var value = _headers.all()[i + 1].ToString();

                    _request.Headers.Add(key, value);
                }
            }

            if (_proxy_url != null) {

                // With bypassOnLocal false, local addresses also go through the proxy. Default
                // credentials are off, so the proxy receives none.
                WebProxy myProxyItem = new WebProxy(_proxy_url, false);
                myProxyItem.UseDefaultCredentials = false;

                _request.Proxy = myProxyItem;
            }

            // A WebException while writing the body records its status and returns null. Any other
            // exception returns null with _status UnknownError. HttpWebRequest sends no body with
            // GET, so get(body) writes none.
            if (_body != null && _method != "GET") {

                try {
                    using (var stream = _request.GetRequestStream()) {
                        _body.writeTo(stream);
                    }
                } catch (WebException ex) when (ex.Status == WebExceptionStatus.Timeout) {
                    _status = WebExceptionStatus.Timeout;
                    Console.WriteLine("[WebRequestTool] - write to stream WebException - The operation has timed out (proxy: "+_proxy_url+"): " + ex.Message);
                    return null;
                } catch (WebException ex) {
                    _status = ex.Status;
                    Console.WriteLine("[WebRequestTool] - write to stream WebException (proxy: "+_proxy_url+"): " + ex.Message);
                    return null;
                } catch(Exception) {
                    _status = WebExceptionStatus.UnknownError;
                    return null;
                }
            }

            // Set before the response object is built; this method records no status from the
            // response side.
            _status = WebExceptionStatus.Success;
            _response = new WebRequestToolResponse(this, true);

            // Interceptors run in registration order and receive the same object that is returned.
            // An exception from one propagates out of send after _response is already stored.
            if (_responseInterceptors?.Count > 0) {

                foreach (var item in _responseInterceptors) {
                    item.Invoke(_response);
                }
            }
            return _response;
        }

        /// <summary>
        /// A summary for logs; _body and _headers appear through their own ToString.
        /// </summary>
        public override string ToString() {
            return "WebRequestTool{" +
                    "url='" + _url + '\'' +
                    ", method='" + _method + '\'' +
                    ", body=" + _body +
                    ", headers=" + _headers +
                    ", timeoutMillis=" + _timeoutMillis +
                    '}';
        }
    }
}
