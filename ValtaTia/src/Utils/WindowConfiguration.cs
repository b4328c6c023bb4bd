/*
 * Persists and restores a form's position, size and window state as five integer entries in a
 * config section named after the window, read and written through CfgFileAccess under
 * Constants.CONF_SETTINGS. Constructing an instance loads the stored values with defaults and
 * lower bounds, caps the size to the virtual screen, then pulls the window back into view. The
 * static Load and Save each build a fresh instance. Load copies the adjusted values onto the form,
 * and Save records the form's current bounds unless it is minimized.
 */
using System;
using System.Windows.Forms;

using RalleTra.Utils;

namespace ValtaTia.Utils
{
    public class WindowConfiguration
    {
        int _windowTop;
        int _windowLeft;
        int _windowHeight;
        int _windowWidth;
        FormWindowState _windowState;

        public string WindowName { get; set; }

        public int WindowTop
        {
            get { return _windowTop; }
            set { _windowTop = value; }
        }

        public int WindowLeft
        {
            get { return _windowLeft; }
            set { _windowLeft = value; }
        }

        public int WindowHeight
        {
            get { return _windowHeight; }
            set { _windowHeight = value; }
        }

        public int WindowWidth
        {
            get { return _windowWidth; }
            set { _windowWidth = value; }
        }

        public System.Windows.Forms.FormWindowState WindowState
        {
            get { return _windowState; }
            set { _windowState = value; }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public WindowConfiguration(string windowName)
        {
            WindowName = windowName;
            // Order matters here: sizeToFit runs before MoveIntoView because MoveIntoView uses the
            // capped height and width to work out how far to pull top and left back.
            LoadWindowPos();
            sizeToFit();
            MoveIntoView();
        }

        /////////////////////////////////////////////////////////////////////////////////////////////
        ///   M E T H O D S
        /////////////////////////////////////////////////////////////////////////////////////////////

        /// <summary>
        /// Store windows posittion
        /// </summary>
        /// <param name="window">windows to store</param>
        public static void Save(System.Windows.Forms.Form window, string windowname)
        {
            // The constructor reads and adjusts the stored entries first, but storeWindowPosition
            // replaces all five values from the form before anything is written, so only the
            // form's state reaches the file.
            WindowConfiguration c = new WindowConfiguration(windowname);
            c.storeWindowPosition(window);
        }

        public static void Load(System.Windows.Forms.Form window, string windowname)
        {
            WindowConfiguration c = new WindowConfiguration(windowname);
            window.Left = c.WindowLeft;
            window.Top = c.WindowTop;
            window.Width = c.WindowWidth;
            window.Height = c.WindowHeight;
            window.WindowState = c.WindowState;
        }

        //////////////////////////////////////////////////////////
        // Size to fit
        //
        // Size the window to fit in the current display
        /// Doesn't account for two monitor setups
        //////////////////////////////////////////////////////////
        private void sizeToFit()
        {
            // Only oversize values are reduced; a smaller saved size is kept as it is.
            if (_windowHeight > SystemInformation.VirtualScreen.Height)
            {
                _windowHeight = SystemInformation.VirtualScreen.Height;
            }

            if (_windowWidth > SystemInformation.VirtualScreen.Width)
            {
                _windowWidth = SystemInformation.VirtualScreen.Width;
            }
        }

        //////////////////////////////////////////////////////////
        // MoveIntoView
        //
        // Move the window into the current display
        //////////////////////////////////////////////////////////
        public void MoveIntoView()
        {
            // The window is moved back only when more than half of it lies past the bottom edge.
            // For example, with a screen height of 1080, a height of 800 and a top of 700, 700 +
            // 400 = 1100 > 1080, so top becomes 1080 - 800 = 280.
            if (_windowTop + (_windowHeight / 2) > SystemInformation.VirtualScreen.Height)
            {
                _windowTop = SystemInformation.VirtualScreen.Height - _windowHeight;
            }

            if (_windowLeft + (_windowWidth / 2) > SystemInformation.VirtualScreen.Width)
            {
                _windowLeft = SystemInformation.VirtualScreen.Width - _windowWidth;
            }

            // Clamping to zero comes after the pull-back, so the final top and left are never
            // negative, even when the values were set through the public properties before this
            // call.
            if (_windowTop < 0)
            {
                _windowTop = 0;
            }

            if (_windowLeft < 0)
            {
                _windowLeft = 0;
            }
        }

        //////////////////////////////////////////////////////////
        // writeWindowData
        //
        // Write the current window position to the config file
        //////////////////////////////////////////////////////////
        private void writeWindowData()
        {
            CfgFileAccess.cfgWriteString(Constants.CONF_SETTINGS, WindowName, "WindowTop", WindowTop.ToString());
            CfgFileAccess.cfgWriteString(Constants.CONF_SETTINGS, WindowName, "WindowLeft", WindowLeft.ToString());
            CfgFileAccess.cfgWriteString(Constants.CONF_SETTINGS, WindowName, "WindowHeight", WindowHeight.ToString());
            CfgFileAccess.cfgWriteString(Constants.CONF_SETTINGS, WindowName, "WindowWidth", WindowWidth.ToString());
            // WindowState is stored as its integer value so that LoadWindowPos can parse it back
            // with Int32.TryParse.
            CfgFileAccess.cfgWriteString(Constants.CONF_SETTINGS, WindowName, "WindowState", ((int)WindowState).ToString());
        }

        //////////////////////////////////////////////////////////
        // storeWindowPosition
        //
        // Store the window position, size and state
        //////////////////////////////////////////////////////////
        private void storeWindowPosition(Form window)
        {
            // A minimized form is skipped entirely, so nothing is written and the last
            // non-minimized layout stays in the file.
            if (window.WindowState != FormWindowState.Minimized)
            {
                WindowTop = window.Top;
                WindowLeft = window.Left;
                WindowWidth = window.Width;
                WindowHeight = window.Height;
                WindowState = window.WindowState;

                writeWindowData();
            }
        }

        //////////////////////////////////////////////////////////
        // LoadWindowPos
        //
        // Read the Window position from the config file
        //////////////////////////////////////////////////////////
        private void LoadWindowPos()
        {
            // These defaults (0, 0, 1200 x 800, Normal) are also passed as the default argument of
            // each read, and each one is kept when the text read back does not parse as an
            // integer.
            _windowTop = 0;
            _windowLeft = 0;
            _windowHeight = 800;
            _windowWidth = 1200;
            _windowState = FormWindowState.Normal;
            int valueNum;

            string value = CfgFileAccess.cfgReadString(Constants.CONF_SETTINGS, WindowName, "WindowTop", _windowTop.ToString());
            if (Int32.TryParse(value, out valueNum))
            {
                // A negative saved top or left becomes 0 here, before MoveIntoView checks against
                // the screen.
                if (valueNum < 0)
                {
                    valueNum = 0;
                }
                _windowTop = valueNum;
            }

            value = CfgFileAccess.cfgReadString(Constants.CONF_SETTINGS, WindowName, "WindowLeft", _windowLeft.ToString());
            if (Int32.TryParse(value, out valueNum))
            {
                if (valueNum < 0)
                {
                    valueNum = 0;
                }
                _windowLeft = valueNum;
            }

            value = CfgFileAccess.cfgReadString(Constants.CONF_SETTINGS, WindowName, "WindowHeight", _windowHeight.ToString());
            if (Int32.TryParse(value, out valueNum))
            {
                // Height and width have minimums of 240 and 320; for example, a stored height of
                // 100 loads as 240.
                if (valueNum < 240)
                {
                    valueNum = 240;
                }
                _windowHeight = valueNum;
            }

            value = CfgFileAccess.cfgReadString(Constants.CONF_SETTINGS, WindowName, "WindowWidth", _windowWidth.ToString());
            if (Int32.TryParse(value, out valueNum))
            {
                if (valueNum < 320)
                {
                    valueNum = 320;
                }
                _windowWidth = valueNum;
            }

            // The default passed here is the enum name rather than a number, so if that text comes
            // back, TryParse fails and the preset Normal stays.
            value = CfgFileAccess.cfgReadString(Constants.CONF_SETTINGS, WindowName, "WindowState", _windowState.ToString());
            if (Int32.TryParse(value, out valueNum))
            {
                _windowState = (FormWindowState)valueNum;

                // Any parsed number other than Normal or Maximized, including Minimized or an
                // undefined value, falls back to Normal, so a restored window never opens
                // minimized.
                if ((_windowState != FormWindowState.Normal) && (_windowState != FormWindowState.Maximized))
                {
                    _windowState = FormWindowState.Normal;
                }
            }
        }
    }
}
