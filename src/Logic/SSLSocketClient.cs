/*
 * Keeps a TLS connection to a server given as "host:port" and exchanges newline-terminated JSON
 * messages. The constructor starts a thread that loops forever. Each round connects and
 * authenticates, sends a registration carrying m_kkm, starts a 10-second echo timer, and blocks
 * reading until the connection ends. It then disposes the timer, reports disconnected and waits 5
 * seconds. Each received ResponseSample goes to the caller's callback together with ProcessResult,
 * which sends an acknowledgement when the callback passes true. The echo timer and the reading
 * thread write to the same stream, serialized by m_lockSend.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using NLog;
using SoundAgent.Models;
using SoundAgent.Properties;

namespace SoundAgent.Logic
{
    public class SSLSocketClient
    {
        private static readonly Logger m_logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Stays 0 when the connection string has no port part.
        /// </summary>
        private readonly int m_port;
        private readonly string m_server = "";
        private TcpClient? m_client;
        private SslStream? m_sslStream;
        /// <summary>
        /// Echo interval in milliseconds.
        /// </summary>
        private int m_periodEcho = 10000;
        private System.Timers.Timer? m_timerEcho = null;
        private readonly string m_kkm = "";
        /// <summary>
        /// Id of the message most recently handed to the callback; ProcessResult acknowledges
        /// whatever id is stored when it runs.
        /// </summary>
        private string m_uniqIdMessage = "";
        // Принятые, но ещё не разобранные данные и декодер, хранящий символ, разрезанный между чтениями
        private readonly StringBuilder m_received = new StringBuilder();
        private readonly Decoder m_decoder = Encoding.UTF8.GetDecoder();
        private readonly object m_lockSend = new object();

        /// <summary>
        /// Receives each parsed message and an action the callback calls with true to trigger an
        /// acknowledgement.
        /// </summary>
        private readonly Action<ResponseSample, Action<bool>> d_MessageReceivedCallback;
        private Thread? m_thread = null;

        /// <summary>
        /// Raised with true after registration succeeds and with false after every connection round
        /// ends.
        /// </summary>
        public event EventHandler<bool> e_StatusConnected;

        /// <summary>
        /// "srv" sets only the server and leaves the port 0; "srv:7000" sets both; a string with
        /// two or more colons matches neither branch and leaves the server empty. A non-numeric
        /// port makes int.Parse throw before the thread starts. The worker starts here, so handlers
        /// attached to e_StatusConnected after construction can miss the first status.
        /// </summary>
        public SSLSocketClient(string a_connect, string a_kkm, Action<ResponseSample, Action<bool>> a_messageReceivedCallback)
        {
            m_kkm = a_kkm;
            d_MessageReceivedCallback = a_messageReceivedCallback;

            char delimiter = ':';
            string[] splitted = a_connect.Split(delimiter);

            if (splitted.Length < 2)
            {
                m_server = splitted[0];
            }

            if(splitted.Length == 2)
            {
                m_port = int.Parse(splitted[1]);
                m_server = splitted[0];
            }
            m_thread = new Thread(StartWork);
            m_thread.Start();
        }

        /// <summary>
        /// Connect blocks for the whole life of a connection, so each round runs only after the
        /// previous connection has ended. The loop has no exit condition; only StopProcess ends it.
        /// </summary>
        private void StartWork()
        {
            while (true)
            {
                Connect();
                if (m_timerEcho != null)
                {
                    m_timerEcho.Elapsed -= OnTimedEvent;
                    m_timerEcho.Stop();
                    m_timerEcho.Dispose();
                }
                e_StatusConnected?.Invoke(this, false);
                Thread.Sleep(5000);
            }
        }

        /// <summary>
        /// Aborts the worker first so it cannot reconnect, then stops the timer and closes the
        /// stream and socket.
        /// </summary>
        public void StopProcess()
        {
            m_thread?.Abort();
            m_timerEcho?.Stop();
            m_timerEcho?.Dispose();
            m_sslStream?.Close();
            m_client?.Close();
        }

        /// <summary>
        /// Each tick sends an echo request with Info 0 and an empty payload.
        /// </summary>
        private void OnTimedEvent(Object? source, ElapsedEventArgs e)
        {
            RequestSample request = new RequestSample()
            {
                Type = "echo",
                Info = 0,
                DataString = ""
            };
            SendMessage(request);
        }

        /// <summary>
        /// Reads until the stream can no longer read or ReadMessage throws an IOException, which
        /// includes the server closing the connection. Null results from blank lines or undecodable
        /// JSON are skipped. Other exceptions propagate to Connect's catch.
        /// </summary>
        private void ReceiveMessage()
        {
            try
            {
                while (true)
                {
                    if(m_sslStream.CanRead == false)
                    {
                        break;
                    }
                    ResponseSample response = ReadMessage(m_sslStream);
                    if (response != null)
                    {
                        HandlerMessage(response);
                        m_logger.Debug("Connection interrupted " + response.Data);
                        Thread.Sleep(1);
                    }
                    
                }
            }
            catch(System.IO.IOException ioe)
            {
                m_logger.Error("Connection interrupted " + ioe.Message);
            }
        }

        private void HandlerMessage(ResponseSample a_message)
        {
            if (a_message == null)
                return;
            // The id is stored before the callback runs, so a synchronous call to ProcessResult
            // from inside the callback sees it.
            m_uniqIdMessage = a_message.UniqIdMessage;
            d_MessageReceivedCallback.Invoke(a_message, ProcessResult);
        }

        /// <summary>
        /// A false result sends nothing; true sends a system request with Info 1 carrying the
        /// stored message id.
        /// </summary>
        private void ProcessResult(bool a_result)
        {
            if (a_result == false)
                return;
            RequestSample request = new RequestSample()
            {
                Type = "system",
                Info = 1,
                DataString = m_uniqIdMessage
            };
            SendMessage(request);
        }

        /// <summary>
        /// Returns one line of input per call, keeping any bytes after the newline for the next
        /// call. With buffered text {"Id":"1"}\n{"Id" the call returns the first object and keeps
        /// {"Id". The shared decoder carries a UTF-8 character split across reads.
        /// </summary>
        private ResponseSample? ReadMessage(SslStream sslStream)
        {
            ResponseSample? message = null;
            byte[] buffer = new byte[2048];
            // Считываем поток, пока в принятых данных нет конца сообщения; данные после него ждут следующего вызова
            int bytes = -1;
            while (m_received.ToString().IndexOf("\n") == -1 && bytes != 0)
            {
                // Читаем данные из клиента до тех пор, пока в потоке есть данные
                bytes = sslStream.Read(buffer, 0, buffer.Length);
                char[] chars = new char[m_decoder.GetCharCount(buffer, 0, bytes)];
                m_decoder.GetChars(buffer, 0, bytes, chars, 0);
                m_received.Append(chars);
            }
            // Сервер закрыл соединение, и данных больше нет
            if (bytes == 0 && m_received.Length == 0)
                throw new IOException("Connection closed by server");
            // When the stream has ended without a final newline, end is -1 and the whole remaining
            // text is returned as the last message; the next call then reads zero bytes with
            // nothing buffered and throws.
            int end = m_received.ToString().IndexOf("\n");
            string text = end == -1 ? m_received.ToString() : m_received.ToString(0, end);
            m_received.Remove(0, end == -1 ? m_received.Length : end + 1);
            // An empty line yields null, and undecodable JSON is logged and also yields null.
            if (text != "")
            {
                try
                {
                    message = Newtonsoft.Json.JsonConvert.DeserializeObject<ResponseSample>(text);
                }
                catch (Exception ex)
                {
                    m_logger.Error(string.Format("Failed to decode JSON to object {0}, object: {1}", ex.Message, text));
                }
                return message;
            }
            return message;          
        }
        

        /// <summary>
        /// Runs one complete connection round and swallows every failure into the log after closing
        /// the stream and socket. The TcpClient constructor connects synchronously; only the
        /// SslStream creation is bounded by the 5-second token. A cancellation leaves m_sslStream
        /// null, which the check below turns into an exception.
        /// </summary>
        private void Connect()
        {
            try
            {
                var cts = new CancellationTokenSource();
                cts.CancelAfter(TimeSpan.FromSeconds(5));
                try
                {
                    m_client = new TcpClient(m_server, m_port);
                    Task.Factory.StartNew(() =>
                    {
                        m_sslStream = new SslStream(m_client.GetStream(), false, ValidateCertificate);
                    }, cts.Token).Wait(cts.Token);
                }
                catch (OperationCanceledException)
                {
                    m_client = null;
                    m_sslStream = null;
                }
                catch (Exception)
                {
                    m_client = null;
                    m_sslStream = null;
                    throw;
                }

                if (m_sslStream == null)
                    throw new Exception();

                // Authenticates with this fixed target host name rather than m_server, so the
                // server certificate must match that name for ValidateCertificate to see no policy
                // errors.
                m_sslStream?.AuthenticateAsClient("seltefen");

                RequestSample request = new RequestSample()
                {
                    Type = "system",
                    Info = 0,
                    DataString = m_kkm
                };
                SendMessage(request);

                m_timerEcho = new System.Timers.Timer(m_periodEcho);
                m_timerEcho.Elapsed += OnTimedEvent;
                m_timerEcho.Start();
                e_StatusConnected?.Invoke(this, true);
                // Any partial data and decoder state left from the previous connection are
                // discarded before reading starts.
                m_received.Clear();
                m_decoder.Reset();
                ReceiveMessage();
                m_sslStream.Close();
                m_client.Close();
            }
            catch (Exception ex)
            {
                m_logger.Error("Error connecting to socket server " + ex.Message);
                m_sslStream?.Close();
                m_client?.Close();
            }
        }

        /// <summary>
        /// The newline terminator delimits messages, matching the framing ReadMessage expects on
        /// input. A message that fails to serialize, or a send while no stream exists, is dropped
        /// without an error to the caller.
        /// </summary>
        public void SendMessage(RequestSample a_message)
        {
            string jsonRequest = "";
            try
            {
                jsonRequest = Newtonsoft.Json.JsonConvert.SerializeObject(a_message) + '\n';
            }
            catch (Exception ex)
            {
                m_logger.Error("Failed to encode object to JSON " + ex.Message);
            }

            if (jsonRequest == "")
                return;
            if(m_sslStream != null)
            {
                byte[] message = Encoding.UTF8.GetBytes(jsonRequest);
                // Эхо таймера и подтверждение из потока чтения пишут в один поток
                lock (m_lockSend)
                {
                    m_sslStream.Write(message, 0, message.Length);
                }
            }
        }

        private void Reconnect()
        {
            if (m_timerEcho != null)
            {
                m_timerEcho.Elapsed -= OnTimedEvent;
                m_timerEcho.Stop();
                m_timerEcho.Dispose();
            }
            Thread.Sleep(5000);
            Connect();
        }

        /// <summary>
        /// Accepts the server certificate only when there are no policy errors. Otherwise it logs
        /// the errors and rejects, which makes AuthenticateAsClient throw into Connect's catch.
        /// </summary>
        private bool ValidateCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            if (sslPolicyErrors == SslPolicyErrors.None)
                return true;
            m_logger.Error("Server certificate validation failed: " + sslPolicyErrors);
            return false;
        }
    }
}
