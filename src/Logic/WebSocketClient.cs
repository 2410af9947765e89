/*
 * Keeps a WebSocket connection to a URI open while Program._IsRunning is true. A thread started by
 * the constructor connects, sends a setIdentifier registration carrying _Id, and starts a
 * one-second timer that sends the text "2" whenever _PeriodEcho has passed. It then reads whole
 * text messages and hands each to the caller's callback until the socket closes or reading fails.
 * After each session it closes the socket, disposes the timer, reports disconnected through
 * eStatusConnected and waits 5 seconds. Close takes a lock because the session's end, a failed
 * send and StopProcess can all call it.
 */
using System;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using NLog;
using SoundAgent.Models;

namespace SoundAgent.Logic
{
    public class WebSocketClient
    {
        private static readonly Logger _Logger = LogManager.GetCurrentClassLogger();

        private readonly string _Uri = "";

        private ClientWebSocket? _Client;
        /// <summary>
        /// Minimum milliseconds between echo messages; the timer itself ticks every second.
        /// </summary>
        private int _PeriodEcho = 10000;
        private System.Timers.Timer? _TimerEcho = null;
        /// <summary>
        /// Time of the last echo, reset at each connect so the first echo waits a full period.
        /// </summary>
        private DateTime _LastTimeTimer = DateTime.MinValue;
        /// <summary>
        /// Inserted into the registration JSON without quotes, so it must already be a valid JSON
        /// value: "17" gives "identifier":17.
        /// </summary>
        private readonly string _Id;

        private readonly Action<string, Action<bool>> dMessageReceivedCallback;
        private Thread? _Thread = null;
        private object _LockClose = new object();

        public event EventHandler<bool> eStatusConnected;

        public WebSocketClient(string uri, string id, Action<string, Action<bool>> messageReceivedCallback)
        {
            _Id = id;
            dMessageReceivedCallback = messageReceivedCallback;
            _Uri = uri;
            _Thread = new Thread(StartWork);
            _Thread.Start();
        }

        /// <summary>
        /// Each session blocks this thread until the connection ends, so _IsRunning is checked only
        /// between sessions.
        /// </summary>
        private void StartWork()
        {
            while (Program._IsRunning)
            {
                Task.Run(() => ConnectAsync()).Wait();
                if (_TimerEcho != null)
                {
                    _TimerEcho.Elapsed -= OnTimedEvent;
                    _TimerEcho.Stop();
                    _TimerEcho.Dispose();
                }
                eStatusConnected?.Invoke(this, false);
                Thread.Sleep(5000);
            }
        }

        public void StopProcess()
        {
            _Thread?.Abort();
            _TimerEcho?.Stop();
            _TimerEcho?.Dispose();
            Close();
        }

        /// <summary>
        /// Awaits a normal close handshake and logs any failure rather than throwing it.
        /// </summary>
        public async Task CloseAsync()
        {
            try
            {
                await _Client?.CloseAsync(WebSocketCloseStatus.NormalClosure, string.Empty, CancellationToken.None);
            }
            catch (Exception ex)
            {
                _Logger.Error("Failed to close WebSocket (async) " + ex.Message);
            }
        }

        /// <summary>
        /// Does nothing when the socket is already closed or aborted, or when there is no client.
        /// Otherwise it waits up to 5 seconds for a normal close and aborts the socket if the wait
        /// times out.
        /// </summary>
        public void Close()
        {
            lock (_LockClose) // пыталась выполняться одновременно из разных потоков!
            {
                if(_Client?.State == WebSocketState.Closed || _Client?.State == WebSocketState.Aborted)
                {
                    return;
                }
                try
                {
                    if (_Client?.CloseAsync(WebSocketCloseStatus.NormalClosure, string.Empty, CancellationToken.None).Wait(TimeSpan.FromSeconds(5)) == false)
                    {
                        _Client?.Abort();
                    }
                }
                catch (Exception ex)
                {
                    _Logger.Error("Failed to close WebSocket " + ex.Message);
                }
            }
        }

        /// <summary>
        /// With ticks every second and a 10000 ms period, ticks at 1 to 9 seconds after connect
        /// send nothing and the tick at 10 seconds sends the echo.
        /// </summary>
        private void OnTimedEvent(Object? source, ElapsedEventArgs e)
        {
            if ((DateTime.Now - _LastTimeTimer) >= TimeSpan.FromMilliseconds(_PeriodEcho))
            {
                _LastTimeTimer = DateTime.Now;
                SendMessage("2");
            }
        }

        /// <summary>
        /// The connect is cancelled after 5 seconds. Any failure, including that cancellation, is
        /// logged, and the finally block closes the socket whether the session ended normally or
        /// not.
        /// </summary>
        private async Task ConnectAsync()
        {
            try
            {
                var cts = new CancellationTokenSource();
                cts.CancelAfter(TimeSpan.FromSeconds(5));
                {
                    // A ClientWebSocket can connect only once, so each session disposes the old
                    // instance and creates a new one.
                    _Client?.Dispose();
                    _Client = new ClientWebSocket();
                    var uri = new Uri(_Uri);
                    await _Client.ConnectAsync(uri, cts.Token);
                    string message = "42[\"setIdentifier\",{\"clientKey\":\"electron-beep\",\"identifier\":" + _Id + "}]";
                    SendMessage(message);
                    _TimerEcho = new System.Timers.Timer(1000);
                    _LastTimeTimer = DateTime.Now;
                    _TimerEcho.Elapsed += OnTimedEvent;
                    _TimerEcho.Start();
                    eStatusConnected?.Invoke(this, true);

                    _Logger.Debug("Success connected to WebSocket server");
                }
                // Called synchronously, so the async method does not complete until reading stops.
                ReceiveMessage();
            }
            catch (Exception ex)
            {
                _Logger.Error("Error connecting to web socket server " + ex.Message);
            }
            finally
            {
                Close();
            }
        }

        /// <summary>
        /// Joins receive chunks of up to 8192 bytes until EndOfMessage, so a 20000-byte message
        /// could arrive as 8192, 8192 and 3616 bytes. A per-message decoder keeps UTF-8 characters
        /// intact across chunks. A close frame returns null.
        /// </summary>
        private string ReadMessage()
        {
            var buffer = new ArraySegment<byte>(new byte[8192]);
            WebSocketReceiveResult? result;
            StringBuilder sb = new StringBuilder();
            // One decoder per message keeps a character split between chunks whole.
            Decoder decoder = Encoding.UTF8.GetDecoder();
            do
            {
                // Blocking on Result wraps receive failures in AggregateException, which
                // ReceiveMessage's IOException handler does not catch, so they reach
                // ConnectAsync's catch.
                result = Task.Run(() => _Client.ReceiveAsync(buffer, CancellationToken.None)).Result;
                char[] chars = new char[decoder.GetCharCount(buffer.Array, 0, result.Count)];
                string message = new string(chars, 0, decoder.GetChars(buffer.Array, 0, result.Count, chars, 0));

                if (result.CloseStatus.HasValue)
                {                
                    return null;
                }
                sb.Append(message);
            }
            while (!result.EndOfMessage);
            return sb.ToString();
        }

        /// <summary>
        /// Stops when the socket is closed or aborted or a close frame arrives, pausing 10 ms after
        /// each handled message.
        /// </summary>
        private void ReceiveMessage()
        {
            try
            {
                while (true)
                {
                    if (_Client?.State == WebSocketState.Closed)
                    {
                        break;
                    }
                    if (_Client?.State == WebSocketState.Aborted)
                    {
                        break;
                    }
                    string message = ReadMessage();
                    if (message == null)
                    {
                        break;
                    }
                    HandlerMessage(message);
                    Thread.Sleep(10);
                }
            }
            catch (System.IO.IOException ioe)
            {
                _Logger.Error("Connection interrupted " + ioe.Message);
            }
        }

        private void HandlerMessage(string message)
        {
            if (message == null || message == "")
                return;
            dMessageReceivedCallback.Invoke(message, ProcessResult);
        }

        /// <summary>
        /// Passed to the callback as its completion action; the result it receives has no effect.
        /// </summary>
        private void ProcessResult(bool result)
        {
        }

        /// <summary>
        /// Returns Object for an empty message and Success when the send completes within 5
        /// seconds. A missing, closed or aborted socket, a timeout or an exception all return
        /// Connection, and an exception also closes the socket.
        /// </summary>
        public SendState SendMessage(string message)
        {          
            if (message == "")
                return SendState.Object;

            try
            {
                byte[] decodedByteArray = Encoding.UTF8.GetBytes(message);
                if (_Client == null)
                    return SendState.Connection;
                if (_Client?.State == WebSocketState.Closed)
                {
                    return SendState.Connection;
                }
                if (_Client?.State == WebSocketState.Aborted)
                {
                    return SendState.Connection;
                }
                if (_Client?.SendAsync(new ArraySegment<byte>(decodedByteArray), WebSocketMessageType.Text, true, CancellationToken.None).Wait(TimeSpan.FromSeconds(5)) == true)
                {
                    return SendState.Success;
                }
            }
            catch (Exception ex)
            {
                _Logger.Error("Failed to send Web server " + ex.Message);
                Close();
            }
            return SendState.Connection;
        }

        private void Reconnect()
        {
            if (_TimerEcho != null)
            {
                _TimerEcho.Elapsed -= OnTimedEvent;
                _TimerEcho.Stop();
                _TimerEcho.Dispose();
            }
            Thread.Sleep(5000);
            Task.Run(() => ConnectAsync()).Wait();
        }
    }
}
