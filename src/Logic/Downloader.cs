/*
 * Downloads one HTTPS resource through the native WinINet API and writes the body to file.zip in
 * the current working directory, sending a Basic Authorization header. FileDownload opens the
 * WinINet handles in a fixed chain: session, then connection, then request. It sends the request,
 * copies the response in 4 KB chunks, and closes the handles in reverse order. Each failing step
 * closes the handles opened so far, prints a console message and returns.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace SoundAgent.Logic
{
    public class Downloader
    {
        private string user = "<USER>";
        private string password = "<PASSWORD>";

        /// <summary>
        /// These imports use CharSet.Auto, which binds to the Unicode entry points on current
        /// Windows. SetLastError keeps the native error code for Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("wininet.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern IntPtr InternetOpen(
            string lpszAgent,
            int dwAccessType,
            string lpszProxyName,
            string lpszProxyBypass,
            int dwFlags
        );

        [DllImport("wininet.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern IntPtr InternetConnect(
            IntPtr hInternet,
            string lpszServerName,
            int nServerPort,
            string lpszUsername,
            string lpszPassword,
            int dwService,
            int dwFlags,
            IntPtr dwContext
        );

        [DllImport("wininet.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern IntPtr HttpOpenRequest(
            IntPtr hConnect,
            string lpszVerb,
            string lpszObjectName,
            string lpszVersion,
            string lpszReferrer,
            string[] lplpszAcceptTypes,
            int dwFlags,
            IntPtr dwContext
        );

        [DllImport("wininet.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool HttpSendRequest(
            IntPtr hRequest,
            string lpszHeaders,
            int dwHeadersLength,
            IntPtr lpOptional,
            int dwOptionalLength
        );

        /// <summary>
        /// Returns true with zero bytes read once the response body is exhausted.
        /// </summary>
        [DllImport("wininet.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool InternetReadFile(
            IntPtr hFile,
            byte[] lpBuffer,
            int dwNumberOfBytesToRead,
            out int lpdwNumberOfBytesRead
        );

        [DllImport("wininet.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool InternetCloseHandle(IntPtr hInternet);

        /// <summary>
        /// Static and parameterless: the URL, the credentials and the output file name are all
        /// fixed inside the method.
        /// </summary>
        public static void FileDownload()
        {
            string url = "https://downloads.example/protected/";
            string user = "<USER>"; // Ваше имя пользователя
            string password = "<PASSWORD>"; // Ваш пароль

            // Опции заголовков
            string authHeaders =
                "Authorization: Basic " +
                    Convert.ToBase64String(Encoding.Default.GetBytes(user + ":" + password)) + "\r\n"
            ;

            // 1. Инициализация WinINet
            IntPtr hInternet = InternetOpen("MyAgent", 1, null, null, 0);
            // Every WinINet open call signals failure with a null handle, so each result is
            // checked before the next step uses it.
            if (hInternet == IntPtr.Zero)
            {
                Console.WriteLine("InternetOpen failed");
                return;
            }

            // 2. Установление соединения
            Uri uri = new Uri(url);
            // Host and port come from the parsed URI; an https URI without an explicit port yields
            // port 443.
            IntPtr hConnection = InternetConnect(
                hInternet,
                uri.Host,
                uri.Port,
                null,
                null,
                3, // INTERNET_SERVICE_HTTP
                0,
                IntPtr.Zero
            );

            if (hConnection == IntPtr.Zero)
            {
                Console.WriteLine("InternetConnect failed");
                InternetCloseHandle(hInternet);
                return;
            }

            // 3. Создание запроса
            IntPtr hRequest = HttpOpenRequest(
                hConnection,
                "GET",
                uri.PathAndQuery,
                null,
                null,
                null,
                8388608 /* INTERNET_FLAG_RELOAD */,
                IntPtr.Zero
            );

            if (hRequest == IntPtr.Zero)
            {
                Console.WriteLine("HttpOpenRequest failed");
                InternetCloseHandle(hConnection);
                InternetCloseHandle(hInternet);
                return;
            }

            // 4. Отправка запроса
            if (!HttpSendRequest(hRequest, authHeaders, authHeaders.Length, IntPtr.Zero, 0))
            {
                Console.WriteLine("HttpSendRequest failed");
                InternetCloseHandle(hRequest);
                InternetCloseHandle(hConnection);
                InternetCloseHandle(hInternet);
                return;
            }

            // 5. Получение и сохранение файла
            using (FileStream fs = new FileStream("file.zip", FileMode.Create, FileAccess.Write))
            {
                // The loop ends when a read fails or reports zero bytes, and each chunk is written
                // as soon as it arrives.
                byte[] buffer = new byte[4096];
                int bytesRead;
                while (InternetReadFile(hRequest, buffer, buffer.Length, out bytesRead) && bytesRead > 0)
                {
                    fs.Write(buffer, 0, bytesRead);
                }
            }

            // 6. Освобождение ресурсов
            InternetCloseHandle(hRequest);
            InternetCloseHandle(hConnection);
            InternetCloseHandle(hInternet);

            Console.WriteLine("Файл успешно скачан и сохранен как file.zip");
        }
    }
}
