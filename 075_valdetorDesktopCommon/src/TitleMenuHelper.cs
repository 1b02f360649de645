using System;
using System.Runtime.InteropServices;

namespace valdetor.Desktop.Common
{
    /// <summary>
    /// Provides helper functions to add new menu items to the main title bar menu
    /// </summary>
    public class TitleMenuHelper
    {
        #region Win 32 API values

        /// <summary>
        /// A menu item was selected.
        /// </summary>
        public const int WM_SYSCOMMAND = 0x112;
        /// <summary>
        /// A separation
        /// </summary>
        private const uint MF_SEPARATOR = 0x00000800;
        /// <summary>
        /// Change the item string
        /// </summary>
        public const int MIIM_STRING = 0x00000040;
        /// <summary>
        /// Changes the SubMenu
        /// </summary>
        public const int MIIM_SUBMENU = 0x00000004;
        /// <summary>
        /// Change the ID
        /// </summary>
        public const int MIIM_ID = 0x00000002;
        /// <summary>
        /// Change the Bitmap
        /// </summary>
        public const int MIIM_BITMAP = 0x00000080;

        #endregion

        /// <summary>
        /// Identifier for Server Information
        /// </summary>
        public const uint WID_Server = 1;

        /// <summary>
        /// Identifier for Application Information
        /// </summary>
        public const uint WID_ApplicationInformation = 2;

        /// <summary>
        /// Identifier for License Information
        /// </summary>
        public const uint WID_License = 3;

        /// <summary>
        /// Identifier for Database Information
        /// </summary>
        public const uint WID_Database = 4;

        /// <summary>
        /// Identifier for the Uninstall command
        /// </summary>
        public const uint WID_Uninstall = 5;

        /// <summary>
        /// Identifier for the Check for Updates command
        /// </summary>
        public const uint WID_CheckForUpdates = 6;

        /// <summary>
        /// Information about a menu item
        /// </summary>
        public struct MENUITEMINFO
        {
            /// <summary>
            /// Size
            /// </summary>
            public uint cbSize;
            /// <summary>
            /// Mask
            /// </summary>
            public uint fMask;
            /// <summary>
            /// Type
            /// </summary>
            public uint fType;
            /// <summary>
            /// State
            /// </summary>
            public uint fState;
            /// <summary>
            /// Id
            /// </summary>
            public uint wID;
            /// <summary>
            /// Sub Menu
            /// </summary>
            public IntPtr hSubMenu;
            /// <summary>
            /// Bitmap
            /// </summary>
            public IntPtr hbmpChecked;
            /// <summary>
            /// Additional images
            /// </summary>
            public IntPtr hbmpUnchecked;
            /// <summary>
            /// Item Code
            /// </summary>
            public IntPtr dwItemData;
            /// <summary>
            /// Text
            /// </summary>
            public string dwTypeData;
            /// <summary>
            /// Length of the text
            /// </summary>
            public uint cch;
            /// <summary>
            /// Image to use
            /// </summary>
            public IntPtr hbmpItem;
        }

        /// <summary>
        /// Get a reference to the system menu
        /// </summary>
        /// <param name="hWnd"></param>
        /// <param name="bRevert"></param>
        /// <returns></returns>
        [DllImport("user32.dll")]
        static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

        /// <summary>
        /// Redraws the menu bar after a change
        /// </summary>
        /// <param name="hWnd"></param>
        /// <returns></returns>
        [DllImport("user32.dll")]
        static extern bool DrawMenuBar(IntPtr hWnd);

        /// <summary>
        /// Inserts a menu item by position
        /// </summary>
        /// <param name="hMenu"></param>
        /// <param name="uItem"></param>
        /// <param name="fByPosition"></param>
        /// <param name="lpmii"></param>
        /// <returns></returns>
        [DllImport("user32.dll")]
        static extern bool InsertMenuItem(IntPtr hMenu, uint uItem, bool fByPosition, [In] ref MENUITEMINFO lpmii);

        /// <summary>
        /// Inserts a menu item by position
        /// </summary>
        /// <param name="hMenu"></param>
        /// <param name="uItem"></param>
        /// <param name="fByPosition"></param>
        /// <param name="lpmii"></param>
        /// <returns></returns>
        [DllImport("user32.dll")]
        static extern bool InsertMenu(IntPtr hMenu, uint uItem, bool fByPosition, [In] ref MENUITEMINFO lpmii);

        /// <summary>
        /// Initialize a toolbar by adding a series of menu items
        /// </summary>
        /// <param name="Handle"></param>
        public static void InitializeNewToolbarMenu(IntPtr Handle)
        {
            // Passing false returns the window's own modifiable copy of the system menu. Passing
            // true would reset the menu to the default and discard added items.
            IntPtr hMenu = GetSystemMenu(Handle, false);
            
            // Check that it worked
            if (hMenu != IntPtr.Zero)
            {
                MENUITEMINFO itemLicense = new MENUITEMINFO();
                // cbSize must hold the marshalled size of the struct. Windows uses it to decide
                // which MENUITEMINFO layout it was given.
                itemLicense.cbSize = (uint) Marshal.SizeOf(typeof(MENUITEMINFO));
                // When an item is inserted, the text length comes from the null-terminated
                // dwTypeData rather than from cch.
                itemLicense.cch = 255;
                itemLicense.dwTypeData = "License";
                // 0x13 combines MIIM_STATE (0x1), MIIM_ID (0x2) and MIIM_TYPE (0x10), so
                // InsertMenuItem reads fState, wID, fType and dwTypeData. Keeping MIIM_TYPE is
                // what makes dwTypeData count as the item text.
                itemLicense.fMask = 0x13;
                itemLicense.fState = 0;
                // The window gets this value back through WM_SYSCOMMAND when the item is chosen.
                // It must stay equal to the WID_ constant the window compares against.
                itemLicense.wID = WID_License;
                // An fType of 0 is MFT_STRING: a plain text item whose label comes from
                // dwTypeData.
                itemLicense.fType = 0;

                MENUITEMINFO itemApplicationInfo = new MENUITEMINFO();
                itemApplicationInfo.cbSize = (uint) Marshal.SizeOf(typeof(MENUITEMINFO));
                itemApplicationInfo.cch = 255;
                itemApplicationInfo.dwTypeData = "Application Information";
                itemApplicationInfo.fMask = 0x13;
                itemApplicationInfo.fState = 0; 
                itemApplicationInfo.wID = WID_ApplicationInformation;
                itemApplicationInfo.fType = 0;

                MENUITEMINFO itemCheckForUpdates = new MENUITEMINFO();
                itemCheckForUpdates.cbSize = (uint) Marshal.SizeOf(typeof(MENUITEMINFO));
                itemCheckForUpdates.cch = 255;
                itemCheckForUpdates.dwTypeData = "Check for Updates";
                itemCheckForUpdates.fMask = 0x13;
                itemCheckForUpdates.fState = 0;
                itemCheckForUpdates.wID = WID_CheckForUpdates;
                itemCheckForUpdates.fType = 0;
                
                // Despite the variable name, this item is the Uninstall command.
                MENUITEMINFO itemTermsOfUse = new MENUITEMINFO();
                itemTermsOfUse.cbSize = (uint) Marshal.SizeOf(typeof(MENUITEMINFO));
                itemTermsOfUse.cch = 255;
                itemTermsOfUse.dwTypeData = "Uninstall";
                itemTermsOfUse.fMask = 0x13;
                itemTermsOfUse.fState = 0;
                itemTermsOfUse.wID = WID_Uninstall;
                itemTermsOfUse.fType = 0;
                
                // Only fType is set to mark this item as a separator. It has no text or ID.
                MENUITEMINFO itemSeparator = new MENUITEMINFO();
                itemSeparator.cbSize = (uint)Marshal.SizeOf(typeof(MENUITEMINFO));
                itemSeparator.cch = 255;
                itemSeparator.fMask = 0x10;
                itemSeparator.fType = MF_SEPARATOR;
                
                // Each insert goes by position at i and then advances it. Items therefore appear
                // in call order at the top of the system menu, ahead of the standard Restore, Move
                // and Close entries. Reordering these calls reorders the menu.
                uint i = 0;
                InsertMenuItem(hMenu, i++, true, ref itemLicense);
                InsertMenuItem(hMenu, i++, true, ref itemApplicationInfo);
                InsertMenuItem(hMenu, i++, true, ref itemCheckForUpdates);
                InsertMenuItem(hMenu, i++, true, ref itemSeparator);
                InsertMenuItem(hMenu, i++, true, ref itemTermsOfUse);
                // The same separator struct is passed twice. The second one sits between the
                // custom items and the standard system commands below them.
                InsertMenuItem(hMenu, i++, true, ref itemSeparator);
               
                // This repaints the window's non-client area so the changed menu is shown without
                // waiting for another redraw.
                DrawMenuBar(Handle);
            }
        }
    }
}
