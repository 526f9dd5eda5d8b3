/*
 * Exposes to COM a client that sends binary payloads either over a raw TCP socket or as a base64
 * body POSTed over HTTPS, and downloads files with WebClient. Connect picks the path: for a fixed
 * gateway host, for a fixed address prefix when TestServer is set, or when UseSSL is set, it only
 * marks itself connected; otherwise it opens a TCP socket asynchronously. Send takes a hex string,
 * turns it into bytes, and either posts them or writes them to the network stream. Replies arrive
 * in async callbacks and are raised as raw bytes and as hex text. Results, progress and errors
 * reach the caller mainly through events rather than return values.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Security.Authentication;
using System.Runtime.InteropServices;
using System.IO;

namespace Mibelix.Banco.Sockets
{
    /// <summary>
    /// COM clients bind through ISocketHelper, since no class interface is generated, and receive
    /// events through ISocketHelperEvents. The event DispIds below run in the same order as that
    /// interface's methods.
    /// </summary>
    [Guid("5976B519-24CA-46DC-B4CC-6F896ABCF7D4"), 
     ComVisible(true),
     ProgId("DalvoNix8"),
     ClassInterface(ClassInterfaceType.None),
     ComSourceInterfaces(typeof(ISocketHelperEvents))]
    public class MibelixSocket : ISocketHelper
    {
        /// <summary>
        /// Used for every request built by PostDataOverHttp, whose body is the base64 text of the
        /// payload rather than the raw bytes.
        /// </summary>
        string HTTP_CONTENT_TYPE = "application/octet-stream";
        string HTTP_METHOD = "POST";

        /// <summary>
        /// Length of mReadBuffer. Each socket read takes at most this many bytes, so a longer reply
        /// reaches the caller as several receive events.
        /// </summary>
        const int BUFFERSIZE = 4096;
        /// <summary>
        /// Holds the WebClient of the current download so that CancelDownload and the progress
        /// handler can cancel it.
        /// </summary>
        WebClient m_wc;

        /// <summary>
        /// Read by Connected() only in UseSSL mode; in plain socket mode the socket's own state is
        /// reported instead.
        /// </summary>
        bool mConnected = false;
        /// <summary>
        /// Set by CancelDownload so that the completion handler raises Complete instead of OnError
        /// for the cancelled download.
        /// </summary>
        bool mCancelDL = false;
        /// <summary>
        /// Offset in mReadBuffer where the next read begins. It is reset to 0 on each Send and
        /// after each received chunk, so reads start at the front of the buffer.
        /// </summary>
        int mBytesRead = 0;
        Socket mSocket;
        NetworkStream mNetworkStream;
        SslStream mSslStream;
        /// <summary>
        /// Allocated again on each SocketConnect and reused for every read; FireOnReceive copies
        /// data out of it before the next read overwrites it.
        /// </summary>
        byte[] mReadBuffer;

        /// <summary>
        /// Proxy credentials set by ProxyData. An empty user name makes PostDataOverHttp fall back
        /// to the default Windows credentials.
        /// </summary>
        string mProxyUser = "";
        string mProxyPwd = "";
        /// <summary>
        /// Keeps Send's BeginWrite and SocketEndSend's EndWrite from running at the same time.
        /// </summary>
        readonly object mSendLock = new object();

        /// <summary>
        /// The TLS handshake starts with this protocol. After one failed handshake it drops to Ssl3
        /// and stays there for later handshakes on this instance.
        /// </summary>
        SslProtocols mCommProtocol = SslProtocols.Tls;

        //------------------------------------------------------

        [ComVisible(false)]
        public delegate void CompleteDel();
        [ComVisible(false)]
        public delegate void OnConnectDel();
        [ComVisible(false)]
        public delegate void OnDisconnectDel();
        [ComVisible(false)]
        public delegate void OnErrorDel(string description, string source);
        [ComVisible(false)]
        public delegate void OnInformationDel(string description);
        /// <summary>
        /// Not declared in ISocketHelperEvents, so only .NET subscribers can receive these raw
        /// bytes.
        /// </summary>
        [ComVisible(false)]
        public delegate void OnReceiveBytesDel(byte[] data);
        [ComVisible(false)]
        public delegate void OnReceiveDel(string data, int length);
        [ComVisible(false)]
        public delegate void OnSentDel(string data, int length);
        /// <summary>
        /// The handler decides acceptance through the ref flag, which starts false, so a handler
        /// that leaves it untouched rejects the certificate.
        /// </summary>
        [ComVisible(false)]
        public delegate void OnValidateCertificateDel(string errors, string certificate, ref bool accept);
        [ComVisible(false)]
        public delegate void ProgressDel(int percent);

        [DispId(0x60020000)]
        public event CompleteDel Complete;
        [DispId(0x60020001)]
        public event OnConnectDel OnConnect;
        [DispId(0x60020002)]
        public event OnDisconnectDel OnDisconnect;
        [DispId(0x60020003)]
        public event OnErrorDel OnError;
        [DispId(0x60020004)]
        public event OnInformationDel OnInformation;
        /// <summary>
        /// Delivers the received bytes as hex text; length is the character count, which is twice
        /// the byte count.
        /// </summary>
        [DispId(0x60020005)]
        public event OnReceiveDel OnReceive;
        /// <summary>
        /// Here data holds each sent byte cast to a char, not hex, and length is the byte count.
        /// </summary>
        [DispId(0x60020006)]
        public event OnSentDel OnSent;
        [DispId(0x60020007)]
        public event ProgressDel Progress;
        [DispId(0x60020008)]
        public event OnValidateCertificateDel OnValidateCertificate;

        //-----------------------------------------------------

        #region interface ISocketHelper

        public string URL { get; set; }

        /// <summary>
        /// Used only on the plain socket path. Connect replaces values outside 1..60000 with 3000.
        /// </summary>
        public int Port { get; set; }

        /// <summary>
        /// Selects HTTPS POST in Send and the flag-based answer in Connected(). Connect forces it
        /// to true for the fixed gateway hosts.
        /// </summary>
        public bool UseSSL { get; set; }

        /// <summary>
        /// Besides widening the host match in Connect, this makes both certificate callbacks accept
        /// certificates that have policy errors.
        /// </summary>
        public bool TestServer { get; set; }

        /// <summary>
        /// Set only by Connect. It selects the SslStream in the socket callbacks and suppresses
        /// OnDisconnect in SocketDisconnect.
        /// </summary>
        bool mCommSend { get; set; }

        public void Download(string URL, string File)
        {
            mCancelDL = false;
            try
            {
                // ServicePointManager's callback is process-wide, so this validation applies to
                // every HttpWebRequest and WebClient in the process, not just this download.
                ServicePointManager.ServerCertificateValidationCallback = CertificateValidationCallback;
                using (m_wc = new WebClient())
                {
                    m_wc.DownloadProgressChanged += wc_DownloadProgressChanged;
                    m_wc.DownloadFileCompleted += wc_DownloadFileCompleted;
                    // Returns at once; the outcome comes later through the Progress, Complete or
                    // OnError events.
                    m_wc.DownloadFileAsync(new Uri(URL), File);
                }
            }
            catch (Exception E)
            {
                // Synchronous failures, such as a malformed URL rejected by the Uri constructor,
                // are reported under the source "Download".
                FireOnError(E, "Download");
            }
        }

        public void CancelDownload()
        {
            try
            {
                mCancelDL = true;
                // If no download was ever started, m_wc is null and the empty catch absorbs the
                // resulting exception.
                m_wc.CancelAsync();
            }
            catch
            {
            }
        }

        public void Connect()
        {
            if (URL == "gateway.example")
                mCommSend = true;
            else if (URL.StartsWith("192.168.74.") && TestServer == true)
                mCommSend = true;
            else
                mCommSend = false;

            // No network connection is opened in HTTP mode. OnConnect fires synchronously, and
            // each Send later makes its own request.
            if (mCommSend)
            {
                UseSSL = true;
                mConnected = true;
                FireOnConnect();
            }
            else if (UseSSL == true)
            {
                mConnected = true;
                FireOnConnect();
            } 
            else
            {
                // For example, Port 0 or 65000 becomes 3000 before connecting.
                if (Port < 1 || Port > 60000)
                    Port = 3000;
                Status("Socket-Connect " + URL + ":" + Port);
                // Returns before the connection completes; OnConnect or OnError is raised later
                // from SocketEndConnect on a pool thread.
                SocketConnect(URL, Port);

            }
         }

        public void Disconnect()
        {
            try
            {
                // In plain UseSSL mode, without the gateway match, nothing happens here and
                // mConnected stays true.
                if (UseSSL==false ||mCommSend)
                {
                    mConnected = false;
                    SocketDisconnect();
                }
            }
            catch (Exception E)
            {
                FireOnError(E);
            }
        }

        /// <summary>
        /// The third argument is ignored. The stored values take effect on the next
        /// PostDataOverHttp.
        /// </summary>
        public void ProxyData(string UserName, string Password, string reserve)
        {
            mProxyUser = UserName;
            mProxyPwd = Password;
        }

        /// <summary>
        /// Expects two hex digits per byte, e.g. "0A1B" becomes {0x0A, 0x1B}. A trailing odd digit
        /// is dropped because the length is halved: "0A1" becomes {0x0A}.
        /// </summary>
        public void Send(string data)
        {
            try
            {
                // When the hex is invalid, ConvertFromHex reports an error and returns null, and
                // the null then raises a further OnError from Send(byte[]).
                Send(ConvertFromHex(data));
            }
            catch (Exception E)
            {
                FireOnError(E);
            }
        }

        public void Send(byte[] data)
        {
            try
            {
                // Resets the read offset so the reply is read from the start of mReadBuffer.
                mBytesRead = 0;
                if (UseSSL == true)
                {
                    // Returns before the request completes; the reply arrives through
                    // GetResponseCallback.
                    PostDataOverHttp(data);
                }
                else
                {
                    lock (mSendLock)
                    {
                        try
                        {
                            // The payload is passed as the async state so that SocketEndSend can
                            // raise OnSent with the same bytes.
                            mNetworkStream.BeginWrite(data, 0, data.Length, new AsyncCallback(SocketEndSend), data);
                        }
                        catch (Exception E)
                        {
                            FireOnError(E, "Send 2");
                            // A failed write closes the socket and raises OnDisconnect in socket
                            // mode.
                            Disconnect();
                        }
                    }
                }
            }
            catch (Exception E)
            {
                FireOnError(E);
            }
        }

        public bool Connected()
        {
            // In HTTP mode there is no live connection to test, so only the flag set by Connect is
            // returned.
            if (UseSSL == true)
                return mConnected;
            else
            {
                return (mSocket != null) && (mSocket.Connected);
            }
        }



        #endregion
        //####################################################

        #region Web-Communication

        void PostDataOverHttp(byte[] data)
        {
            try
            {
                // For example, the bytes {1, 2, 3} become "AQID", which is sent as a 4-byte body.
                string DataBase64 = Convert.ToBase64String(data);

                if (!URL.StartsWith("https"))
                {
                    // The URL property itself is rewritten. Once it starts with "https", later
                    // sends leave it alone.
                    URL = "https:\\\\" + URL;
                }
                HttpWebRequest wr = (HttpWebRequest)HttpWebRequest.Create(new Uri(URL));
                // Registered again here because the callback is process-wide and may have been
                // replaced since Download ran.
                ServicePointManager.ServerCertificateValidationCallback = CertificateValidationCallback;

                if (wr.Proxy !=null)
                {
                    Uri pu = wr.Proxy.GetProxy(new Uri(URL));
                    Status(" URI:   " + pu.ToString());
                    // By default, both the request and the proxy use the logged-on user's
                    // credentials.
                    wr.UseDefaultCredentials = true;
                    wr.Proxy.Credentials = System.Net.CredentialCache.DefaultCredentials;
                    if (!string.IsNullOrEmpty(mProxyUser))
                    {
                        Status(" UserName: " + mProxyUser);
                        Status(" Password: ****");
                        // When ProxyData supplied a user, the same NetworkCredential is used for
                        // the server and the proxy. The status log masks the password.
                        wr.UseDefaultCredentials = false;
                        wr.Credentials = new System.Net.NetworkCredential(mProxyUser, mProxyPwd);
                        wr.Proxy.Credentials = new System.Net.NetworkCredential(mProxyUser, mProxyPwd);
                        Status(" Cred Dom: " + wr.Proxy.Credentials.GetCredential(new Uri(URL), "Basic").Domain);
                        Status(" Cred Nam: " + wr.Proxy.Credentials.GetCredential(new Uri(URL), "Basic").UserName);
                        Status(" NTLM Pwd: " + wr.Proxy.Credentials.GetCredential(new Uri(URL), "NTLM").UserName);
                    }
                }

                byte[] PostData = System.Text.Encoding.UTF8.GetBytes(DataBase64);

                wr.Method = HTTP_METHOD;
                wr.ContentType = HTTP_CONTENT_TYPE;
                // Must match the number of bytes written in GetRequestStreamCallback, or the
                // request stream rejects the write.
                wr.ContentLength = PostData.Length;
                // The StateObject carries the request and its body through both async callbacks.
                wr.BeginGetRequestStream(new AsyncCallback(GetRequestStreamCallback), new StateObject() { HttpWebRequest = wr, PostData = PostData });
            }
            catch (Exception E)
            {
                FireOnError(E, "PostDataOverHttp");
                Disconnect();
            }
        }

        void SendCommData(byte[] data)
        {
            try
            {
                if (!URL.StartsWith("https"))
                {
                    URL = "https:\\\\" + URL;
                }
                WebRequest wr = WebRequest.Create(new Uri(URL));
                if (wr.Proxy != null)
                    wr.Proxy.Credentials = CredentialCache.DefaultNetworkCredentials;

                byte[] PostData = data;
                wr.BeginGetRequestStream(new AsyncCallback(GetRequestStreamCallback), new StateObject() { HttpWebRequest = (HttpWebRequest)wr, PostData = PostData });
            }
            catch (Exception E)
            {
                FireOnError(E);
                Disconnect();
            }
        }

        #endregion
        //####################################################

        #region Callbacks

        private void wc_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            if (Progress != null)
            {
                try
                {
                    // If the handler throws, the download is cancelled rather than the exception
                    // being reported.
                    Progress(e.ProgressPercentage);
                }
                catch (Exception)
                {
                    m_wc.CancelAsync();
                }
            }
        }

        private void wc_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            try
            {
                if (e.Error != null)
                {
                    // While a cancel is pending, the error is treated as the result of the cancel
                    // and reported as Complete instead of OnError.
                    if (mCancelDL)
                        Complete();
                    else
                    {
                        FireOnError(e.Error);
                    }
                }
                else
                {
                    // A successful download raises Complete only if a handler is attached.
                    if (Complete != null)
                        Complete();
                }
            }
            catch (Exception E)
            {
                FireOnError(E);
            }
        }

        void FireOnConnect()
        {
            if (OnConnect != null) OnConnect();
        }

        void FireOnDisconnect()
        {
            if (OnDisconnect != null) OnDisconnect();
        }

        void FireOnReceive(byte[] buffer, int length)
        {
            if (OnReceive != null || OnReceiveBytes != null)
            {

                // Copies only the bytes just read, because mReadBuffer is overwritten by the next
                // read. For example, {0x01, 0xAB, 0xFF} reaches OnReceive as ("01ABFF", 6).
                byte[] buffer2 = new byte[length];
                Array.Copy(buffer, buffer2, length);

                if (OnReceiveBytes != null) OnReceiveBytes(buffer2);
                if (OnReceive != null) OnReceive(ConvertToHex(buffer2), length * 2);

            }
        }

        protected void FireOnSent(byte[] buffer, int length)
        {
            if (OnSent != null)
            {
                StringBuilder sb = new StringBuilder(length);

                for (int x = 0; x < length; x++)
                {
                    // Each byte becomes the char with the same code, e.g. 0x41 becomes 'A'. This
                    // is not hex, unlike OnReceive.
                    sb.Append((char)buffer[x]);
                }

                OnSent(sb.ToString(), length);
            }
        }

        public event OnReceiveBytesDel OnReceiveBytes;


        protected void FireOnError(Exception ex)
        {
            try
            {
                // Exceptions thrown by the handler are swallowed so that error reporting never
                // breaks the calling code path. A null exception, such as a missing
                // InnerException, also ends in the catch and raises nothing.
                if (OnError != null) OnError(ex.Message, ex.Source);
            }
            catch(Exception)
            {
            }
        }
        protected void FireOnError(Exception ex, string Source)
        {
            try
            {
                if (OnError != null) OnError(ex.Message, Source);
            }
            catch (Exception)
            {
            }
        }

        void GetRequestStreamCallback(IAsyncResult asynchronousResult)
        {
            try
            {
                // Runs on a pool thread once the request stream is ready.
                StateObject stateObject = asynchronousResult.AsyncState as StateObject;
                HttpWebRequest httpWebRequest = stateObject.HttpWebRequest;

                Stream postStream = httpWebRequest.EndGetRequestStream(asynchronousResult);

                byte[] PostData = stateObject.PostData;
                postStream.Write(PostData, 0, PostData.Length);
                // The stream must be closed before BeginGetResponse so the body is complete.
                postStream.Close();

                // On the HTTP path, OnSent sees the base64 text that was posted, not the original
                // payload bytes.
                FireOnSent(PostData, PostData.Length);

                httpWebRequest.BeginGetResponse(new AsyncCallback(GetResponseCallback), stateObject);
            }
            catch (WebException WE)
            {
                string mStatusInfo = "GetRequestStreamCallback";

                // Known failures are reported under German source labels: certificate invalid, URL
                // invalid, or proxy error. The proxy case is detected by the "(407" text in the
                // message.
                if (WE.Status == WebExceptionStatus.TrustFailure)
                {
                    mStatusInfo = "Zertifikat ungültig";
                }
                else if (WE.Status == WebExceptionStatus.NameResolutionFailure)
                {
                    mStatusInfo = "URL ungültig";
                }
                else if (WE.Status == WebExceptionStatus.ProtocolError && WE.Message.Contains("(407"))
                {
                    mStatusInfo = "Proxy-Fehler";
                }

                FireOnError(WE, mStatusInfo);
                Disconnect();
            }
            catch (Exception E)
            {
                FireOnError(E, "GetRequestStreamCallback");
                Disconnect();
            }
        }

        void GetResponseCallback(IAsyncResult asynchronousResult)
        {
            try
            {
                StateObject stateObject = asynchronousResult.AsyncState as StateObject;
                HttpWebRequest httpWebRequest = stateObject.HttpWebRequest;
                HttpWebResponse httpResponse;
                try
                {
                    httpResponse = (HttpWebResponse)httpWebRequest.EndGetResponse(asynchronousResult);
                }
                catch (WebException WE)
                {
                    // An authentication failure is reported on its own, and the response check
                    // below can report the same failure a second time.
                    if (WE.InnerException != null && WE.InnerException is System.Security.Authentication.AuthenticationException)
                    {
                        FireOnError(WE.InnerException, "HTTPS Exception");
                    }

                    if (WE.Response == null)
                    {
                        FireOnError(WE, "Respons = null");
                    }
                    else
                    {
                        HttpWebResponse webResponse = WE.Response as HttpWebResponse;
                        // A non-OK status is reported under the source "URL". The method then
                        // returns without calling Disconnect.
                        if (webResponse != null && webResponse.StatusCode != HttpStatusCode.OK)
                            FireOnError(WE,"URL");
                    }

                    return;
                }

                using (Stream responseStream = httpResponse.GetResponseStream())
                {
                    using (StreamReader sr = new StreamReader(responseStream))
                    {
                        // The whole body is read as text and expected to be base64. Text that is
                        // not valid base64 makes FromBase64String throw, which the outer catch
                        // reports before calling Disconnect.
                        string strResponse = sr.ReadToEnd();
                        responseStream.Close();
                        sr.Close();
                        httpResponse.Close();

                        byte[] recBuffer =
                            Convert.FromBase64String(strResponse);

                        // The decoded bytes are raised both as OnReceiveBytes and as hex text
                        // through OnReceive.
                        FireOnReceive(recBuffer, recBuffer.Length);
                    }
                }

            }
            catch (Exception E)
            {
                FireOnError(E);
                Disconnect();
            }
        }

        public  bool CertificateValidationCallback(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            try
            {
                bool AcceptNeeded = false;

                // A certificate without policy errors is accepted without raising any events.
                if (sslPolicyErrors == SslPolicyErrors.None)
                    return true;

                Status("PolicyError: " + sslPolicyErrors.ToString());

                // Logs each chain status through OnInformation before deciding.
                for (int i = 0; i < chain.ChainStatus.Length; i++)
                    Status("Chain-Status " + i.ToString() + " :" + chain.ChainStatus[i].Status.ToString());

                if (AcceptNeeded == false)
                {
                    // A test server accepts any certificate error without asking the handler.
                    if (TestServer)
                        return true;

                    if (OnValidateCertificate != null)
                    {
                        // Summarizes the certificate as subject~issuer~valid-from~valid-to~hash
                        // for the handler.
                        string mCertif = certificate.Subject + "~" +
                                         certificate.Issuer + "~" +
                                         certificate.GetEffectiveDateString() + "~" +
                                         certificate.GetExpirationDateString() + "~" +
                                         certificate.GetCertHashString();

                        bool mAccept = false;
                        string mErrors = sslPolicyErrors.ToString();
                        // Each chain status is appended and the growing text is logged, e.g.
                        // "RemoteCertificateChainErrors | UntrustedRoot".
                        for (int i = 0; i < chain.ChainStatus.Length; i++)
                            Status(mErrors += " | " + chain.ChainStatus[i].Status.ToString());

                        // The handler runs synchronously on the validation thread, and its answer
                        // is returned as the verdict.
                        OnValidateCertificate(mErrors, mCertif, ref mAccept);
                        return mAccept;

                    }
                }
                // Reached only when there is no handler and TestServer is off; AcceptNeeded is
                // still false here, so the certificate is rejected.
                return AcceptNeeded;
            }

            catch
            {
                // Any exception during validation rejects the certificate.
                return false;
            }
        }

        void Status(string Text)
        {
            if (OnInformation != null)
                OnInformation(Text);
        }
        #endregion
        //##################################################################

        #region Socket-Communication

        void SocketConnect(string address, int port)
        {
            mReadBuffer = null;
            mReadBuffer = new byte[BUFFERSIZE];
            try
            {
                Status("SocketConnect " + address + ":" + port);

                IPAddress ipAddress;
                // A host name is resolved through DNS, and the first address returned is used.
                if (!IPAddress.TryParse(address, out ipAddress))
                {
                    IPHostEntry hostEntry = Dns.GetHostEntry(address);
                    ipAddress = hostEntry.AddressList[0];
                }

                IPEndPoint endpoint = new IPEndPoint(ipAddress, port);

                // The socket family must match the endpoint's address family, or BeginConnect
                // fails.
                if (Socket.OSSupportsIPv6 && endpoint.AddressFamily == AddressFamily.InterNetworkV6)
                    mSocket = new Socket(AddressFamily.InterNetworkV6, SocketType.Stream, ProtocolType.Tcp);
                else
                    mSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

                mSocket.BeginConnect(endpoint, new AsyncCallback(SocketEndConnect), null);
            }
            catch (Exception E)
            {
                // DNS failures and empty address lists end here; OnConnect is never raised for
                // them.
                FireOnError(E, "SocketConnect");
            }
        }

        void SocketEndConnect(IAsyncResult ar)
        {
            // Records the current step so the error source names it, e.g. "SocketEndConnect NW
            // Stream".
            string mLocation = "Start";

            try
            {
                mSocket.EndConnect(ar);

                mLocation = "NW Stream";
                // With ownsSocket set to false, closing the stream leaves the socket open;
                // SocketDisconnect closes the socket itself.
                mNetworkStream = new NetworkStream(mSocket, false);

                if (mCommSend == true)
                {
                    mLocation = "CommSend";
                    mSslStream = new SslStream(mNetworkStream, false, ValidateServerCertificate, null);

                    try
                    {
                        // Authenticates with URL as the server name, no client certificates and no
                        // revocation check.
                        mSslStream.AuthenticateAsClient(URL, new X509CertificateCollection(), mCommProtocol, false);
                    }
                    catch (Exception E3)
                    {
                        // The first failed handshake retries once on a new socket with Ssl3. A
                        // second failure is reported without reading.
                        if (mCommProtocol == SslProtocols.Tls)
                        {
                            mCommProtocol = SslProtocols.Ssl3;
                            SocketConnect(URL, Port);
                            return;
                        }

                        FireOnError(E3, "SocketEndConnect AuthenticateAsClient");
                        FireOnError(E3.InnerException, "InnerException ");
                        return;
                    }

                }

                mLocation = "FireOnConnect";

                // OnConnect is raised before the first read starts, so the caller can send as soon
                // as it fires.
                FireOnConnect();
                mLocation = "Receive";
                SocketReceive();
            }
            catch (Exception E)
            {
                FireOnError(E, "SocketEndConnect " + mLocation);
            }
        }

        void SocketDisconnect()
        {
            if (mSocket == null)
                return;
            try
            {
                Status("SocketDisConnect");
                // Exceptions here, such as on a socket that never connected, are swallowed, and
                // OnDisconnect is still raised below.
                mSocket.Shutdown(SocketShutdown.Both);
                mSocket.Close();
                mConnected = false;
            }
            catch
            {
            }
            // OnDisconnect is not raised in gateway mode.
            if (mCommSend == false)
                FireOnDisconnect();
        }

        void SocketEndSend(IAsyncResult ar)
        {
            // Takes the same lock as Send, so OnSent is raised only after the write has finished.
            lock (mSendLock)
            {
                try
                {
                    if (mCommSend)
                    {
                        mSslStream.EndWrite(ar);
                    }
                    else
                        mNetworkStream.EndWrite(ar);
                    byte[] PostData = ar.AsyncState as byte[];
                    FireOnSent(PostData, PostData.Length);
                }
                catch (Exception E)
                {
                    FireOnError(E);
                    Disconnect();
                }
            }
        }

        void SocketReceive()
        {
            try
            {
                if (mCommSend)
                {
                    if (mSslStream.CanRead)
                    {
                        // Reads into the buffer from mBytesRead, up to the space left; with an
                        // offset of 0 this is up to 4096 bytes.
                        mSslStream.BeginRead(mReadBuffer, mBytesRead, (BUFFERSIZE - mBytesRead), new AsyncCallback(SocketEndReceive), null);

                    }
                }
                else if (mNetworkStream.CanRead)
                {
                    mNetworkStream.BeginRead(mReadBuffer, mBytesRead, (BUFFERSIZE - mBytesRead), new AsyncCallback(SocketEndReceive), null);
                }
                else
                {
                    // If the stream cannot be read, no further reads are scheduled and nothing is
                    // received.
                    Status("CanRead = false");
                }
            }
            catch (Exception E)
            {
                FireOnError(E, "SocketReceive");
                Disconnect();
            }
        }

        void SocketEndReceive(IAsyncResult ar)
        {
            // An ObjectDisposedException, which can occur when the stream is closed under a
            // pending read, is dropped silently.
            try
            {
                int bytesRead = 0;
                if (mCommSend)
                    bytesRead = mSslStream.EndRead(ar);
                else
                    bytesRead = mNetworkStream.EndRead(ar);

                // A read of zero bytes means the peer closed the connection, so the socket is shut
                // down.
                if (bytesRead == 0)
                {
                    Disconnect();
                    return;
                }

                FireOnReceive(mReadBuffer, bytesRead);

                // Each completed read starts the next one while the socket stays connected, which
                // forms the receive loop.
                if (Connected())
                {
                    mBytesRead = 0;
                    SocketReceive();
                }
            }
            catch (System.ObjectDisposedException)
            {
            }
            catch (Exception E)
            {
                FireOnError(E);
                Disconnect();
            }
        }

        void CommConnect(string address, int port)
        {
            try
            {
                Status("CommConnect " + address + ":" + port);

                IPAddress ipAddress;
                if (!IPAddress.TryParse(address, out ipAddress))
                {
                    IPHostEntry hostEntry = Dns.GetHostEntry(address);
                    ipAddress = hostEntry.AddressList[0];
                }

                IPEndPoint endpoint = new IPEndPoint(ipAddress, port);

                if (Socket.OSSupportsIPv6 && endpoint.AddressFamily == AddressFamily.InterNetworkV6)
                    mSocket = new Socket(AddressFamily.InterNetworkV6, SocketType.Stream, ProtocolType.Tcp);
                else
                    mSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

                mSocket.BeginConnect(endpoint, new AsyncCallback(SocketEndConnect), null);

                TcpClient client = new TcpClient(address, port);
                SslStream sslStream = new SslStream(client.GetStream(), false, new RemoteCertificateValidationCallback(ValidateServerCertificate), null);
                sslStream.AuthenticateAsClient(address.ToString());
                // Send hello message to the server. 
                byte[] message = System.Text.Encoding.UTF8.GetBytes("Hello from the client.");
                sslStream.Write(message);
                sslStream.Flush();
                client.Close();
                Console.WriteLine("Client closed.");
            }
            catch (Exception E)
            {
                FireOnError(E, "Comm Connect");
            }
        }

        /// <summary>
        /// Used by the SslStream handshakes. Unlike CertificateValidationCallback, it raises no
        /// events and offers the handler no choice.
        /// </summary>
        bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            if (sslPolicyErrors == SslPolicyErrors.None)
                return true;

            if (TestServer)
                return true;

            // For all other cases, indicate that the certificate is not valid.
            return false;
        }
        #endregion
        //#############################################################

        #region Helper
        private byte[] ConvertFromHex(string sHex)
        {
            try
            {
                // For example, "FF10" gives two bytes {0xFF, 0x10}, and an empty string gives an
                // empty array.
                var nRes = new byte[sHex.Length / 2];
                var locn = 0;

                for (int ln = 0; ln < sHex.Length / 2; ln++)
                {
                    // Upper and lower case hex digits are both accepted. A pair such as "G1"
                    // throws a FormatException, which is reported, and null is returned.
                    nRes[ln] = byte.Parse(sHex.Substring(locn, 2), System.Globalization.NumberStyles.HexNumber);
                    locn += 2;
                }

                return nRes;
            }
            catch (Exception E)
            {
                FireOnError(E, "SocketNet.ConvertFromHex");
                return null;
            }
        }

        private string ConvertToHex(byte[] ba)
        {
            try
            {
                // Logs a timestamp through OnInformation on every conversion.
                Status("ConvertToHex: " + DateTime.Now.ToString());
                // BitConverter produces text such as "01-AB-FF"; removing the dashes gives
                // "01ABFF".
                string nRes = BitConverter.ToString(ba);
                nRes = nRes.Replace("-", "");
                return nRes;
            }
            catch (Exception E)
            {
                // Shows a message box before raising the error event.
                System.Windows.MessageBox.Show(E.Message, "SocketNet.ConvertToHex");
                FireOnError(E, "SocketNet.ConvertToHex");
                return null;
            }
        }
        #endregion
    }


    /// <summary>
    /// Carries the request and its body from BeginGetRequestStream to the response callback.
    /// </summary>
    public class StateObject
    {
        public HttpWebRequest HttpWebRequest { get; set; }
        public byte[] PostData { get; set; }

    }

    /// <summary>
    /// Late-bound COM clients receive events through this interface. Raw bytes are delivered only
    /// through the .NET OnReceiveBytes event, which is not declared here.
    /// </summary>
    [ComVisible(true)]
    [Guid("BF09BD6D-4E04-4985-91E4-AEFDE319CE14")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ISocketHelperEvents
    {
        void Complete();
        void OnConnect();
        void OnDisconnect();
        void OnError(string description, string source);
        void OnInformation(string description);
        void OnReceive(string data, int length);
        void OnSent(string data, int length);
        void Progress(int percent);
        void OnValidateCertificate(string errors, string certificate, ref bool accept);
    }



    /// <summary>
    /// The explicit DispIds are what COM clients bind to by id, so they must stay unchanged. Only
    /// the hex-string Send is exposed here.
    /// </summary>
    [ComVisible(true)]
    [Guid("FF706FD8-382A-4501-9360-1FA4706B4D98")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ISocketHelper
    {
        [DispId(0x60020000)]
        string URL { get; set; }

        [DispId(0x60020002)]
        int Port { get; set; }

        [DispId(0x60020004)]
        bool UseSSL { get; set; }

        [DispId(0x60020006)]
        void Download(string URL, string File);

        [DispId(0x60020007)]
        void Connect();

        [DispId(0x60020008)]
        void Disconnect();

        [DispId(0x60020009)]
        void Send(string data);

        [DispId(0x6002000a)]
        bool Connected();

        [DispId(0x6002000b)]
        void CancelDownload();

        [DispId(0x6002000c)]
        bool TestServer { get; set; }

        [DispId(0x6002000e)]
        void ProxyData(string UserName, string pwd, string reserve);
    }

}
