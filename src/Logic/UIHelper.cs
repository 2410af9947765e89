/*
 * Holds the tray NotifyIcon as a process-wide singleton for showing balloon messages; Init must
 * run before Instance is used, or Instance is null.
 */
using System.Windows.Forms;

namespace SoundAgent.Logic
{
    public class UIHelper
    {
        private readonly NotifyIcon _notifyIcon;

        public static UIHelper Instance { get; private set; }

        public static void Init(NotifyIcon notifyIcon)
        {
            Instance = new UIHelper(notifyIcon);
        }

        private UIHelper(NotifyIcon notifyIcon)
        {
            _notifyIcon = notifyIcon;
        }

        public void Notify(string message)
        {
            _notifyIcon.BalloonTipText = message;
            _notifyIcon.ShowBalloonTip(60000);
        }
    }
}
