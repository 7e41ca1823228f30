/*
 * Runs a system tray icon for the workspace services, with an Exit menu item that stops the
 * services, and shows balloon tips at start, on request and at shutdown. A setting read once in
 * the constructor, defaulting to true, gates the start, info and shutdown tips, while error tips
 * show whenever the icon exists. Dispose releases the icon, menu and item once and clears the icon
 * field, which the info and error methods check before use.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using EvmeDex.Platform.WorkspaceServices.Properties;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.WorkspaceServices
{
    /// <summary>
    /// Provides methods for creating tray icons and for displaying information to the user via
    /// balloon tips.
    /// </summary>
    internal sealed class TrayIconApplicationContext : ApplicationContext
    {
        /// <summary>
        /// Instantiate a new tray icon and optionally display a notification that WS is running.
        /// </summary>
        internal TrayIconApplicationContext()
        {
            _showNotifications = Util.GetHDRegBool(@"Window", @"Show Workspace Services Notifications", true);
            _menuExitItem = new MenuItem(Resources.ExitCommandName);
            _menuExitItem.Click += MenuExit_Click;
            _menu = new ContextMenu();
            _menu.MenuItems.Add(0, _menuExitItem);
            // SystemIcons.Asterisk is the fallback, kept when the embedded tray icon cannot be
            // loaded.
            _notificationIcon = new NotifyIcon
            {
                Icon = SystemIcons.Asterisk,
                ContextMenu = _menu,
                Text = Resources.WorkspaceServicesName
            };
            var icon = GetTrayIconResource();
            if (icon != null)
                _notificationIcon.Icon = icon;
            _notificationIcon.BalloonTipTitle = Resources.WorkspaceServicesTipTitle;
            _notificationIcon.BalloonTipText = Resources.WorkspaceServicesTipText;
            // The icon is made visible before the start tip, which uses the BalloonTipTitle and
            // BalloonTipText set just above.
            _notificationIcon.Visible = true;
            if (_showNotifications)
                _notificationIcon.ShowBalloonTip(1);
        }

        public void DisplayNotification(string message)
        {
            if (_showNotifications && _notificationIcon != null)
            {
                _notificationIcon.ShowBalloonTip(1,
                    Resources.WorkspaceServicesTipTitle,
                    message,
                    ToolTipIcon.Info);
            }
        }

        public void DisplayErrorNotification(string message)
        {
            if (_notificationIcon != null)
            {
                _notificationIcon.ShowBalloonTip(1,
                    Resources.WorkspaceServicesTipTitle,
                    message,
                    ToolTipIcon.Error);
            }
        }

        public void DisplayShutdownNotification()
        {
            if (_showNotifications)
            {
                // This replaces the stored tip text so that the parameterless ShowBalloonTip shows
                // the shutdown message instead of the start one.
                _notificationIcon.BalloonTipText = Resources.WorkspaceServicesTipText_Shutdown;
                _notificationIcon.ShowBalloonTip(1);
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The flag keeps a second Dispose from touching the icon and menu that are already
            // disposed, while the base call still runs each time.
            if (!_disposed)
            {
                _notificationIcon.Dispose();
                _notificationIcon = null;
                // Detaching the handler before disposing the item drops the item's reference to
                // this context.
                _menuExitItem.Click -= MenuExit_Click;
                _menuExitItem.Dispose();
                _menu.Dispose();
            }
            base.Dispose(disposing);
            _disposed = true;
        }

        private void MenuExit_Click(object sender, EventArgs e)
        {
            Program.StopServices();
        }

        private Icon GetTrayIconResource()
        {
            try
            {
                const string prefix = "EvmeDex.Platform.WorkspaceServices.Images.";
                const string trayIconFileName = prefix + "HD_TrayIcon.ico";

                var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(trayIconFileName);
                // This requests the 40 by 40 image from the icon resource. A missing resource
                // gives null, and any load error is caught and also gives null, which leaves the
                // default icon in place.
                return stream == null ? null : new Icon(stream, 40, 40);
            }
            catch
            {
                return null;
            }
        }

        private MenuItem _menuExitItem;
        private NotifyIcon _notificationIcon;
        private bool _showNotifications, _disposed;
        private ContextMenu _menu;
    }
}
