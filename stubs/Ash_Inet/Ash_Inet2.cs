// Stand-in for the maker's Ash_Inet library: Ash_Inet2, the licence and service-menu calls. This copy is never a
// full version, and every purchase or registration is refused; no key exists that changes that.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Ash_Inet
{
    public static class Ash_Inet2
    {
        public enum AinetMenuID
        {
            AinetMenuIDSeparator,
            AinetMenuIDContactUs,
            AinetMenuIDUpgrade
        }

        public enum AinetMenuType
        {
            AinetMenuTypeService
        }

        public enum AinetResult
        {
            AinetResultOK,
            AinetResultFailed,
            AinetResultProductOrProductsExpired,
            AinetResultNagExpired
        }

        public enum AinetSharewarType
        {
            AinetSharewareTypeNone,
            AinetSharewareTypeVNR,
            AinetSharewareTypeVNR3Day,
            AinetSharewareTypeVNR7Day,
            AinetSharewareTypeVNR28Day
        }

        /// <summary>
        /// An in-app message of the maker's service; the stand-in has none.
        /// </summary>
        public class InAppMessageType
        {
        }

        /// <summary>
        /// The buy-now request the program sends with this number.
        /// </summary>
        private const int BuyNowMenuId = 23;

        private static readonly Dictionary<AinetMenuID, string> serviceMenu = new Dictionary<AinetMenuID, string>
        {
            { AinetMenuID.AinetMenuIDUpgrade, "Upgrade" },
            { AinetMenuID.AinetMenuIDContactUs, "Contact us" }
        };

        public static int ainet_RegistrationManagerIsFullVersion()
        {
            return 0;
        }

        public static AinetSharewarType ainet_RegistrationManagerGetSharewareType()
        {
            return AinetSharewarType.AinetSharewareTypeNone;
        }

        public static int ainet_GetMenuItemsCount(AinetMenuType type)
        {
            return serviceMenu.Count;
        }

        public static AinetMenuID ainet_GetMenuItemsID(AinetMenuType type, int index)
        {
            return new List<AinetMenuID>(serviceMenu.Keys)[index];
        }

        /// <summary>
        /// The text is a UTF-16 string the caller frees with ainet_FreeWideString.
        /// </summary>
        public static IntPtr ainet_GetMenuItemsText(AinetMenuType type, int index)
        {
            return ainet_GetMenuItemsTextByMenuID((int)ainet_GetMenuItemsID(type, index));
        }

        public static IntPtr ainet_GetMenuItemsTextByMenuID(int menuId)
        {
            string text;
            return serviceMenu.TryGetValue((AinetMenuID)menuId, out text) ? Marshal.StringToHGlobalUni(text) : IntPtr.Zero;
        }

        /// <summary>
        /// No item has an icon.
        /// </summary>
        public static IntPtr ainet_GetMenuItemsImagePNG(AinetMenuType type, int index)
        {
            return IntPtr.Zero;
        }

        public static void ainet_FreeWideString(IntPtr text)
        {
            if (text != IntPtr.Zero)
                Marshal.FreeHGlobal(text);
        }

        /// <summary>
        /// Purchase and registration are refused; the other items need nothing from the service.
        /// </summary>
        public static AinetResult ainet_ProcessMenuItem(IntPtr hwnd, int menuId)
        {
            if (menuId == BuyNowMenuId || menuId == (int)AinetMenuID.AinetMenuIDUpgrade)
                return AinetResult.AinetResultFailed;
            return AinetResult.AinetResultOK;
        }

        public static AinetResult ainet_ProcessInAppMessage(IntPtr hwnd, int index)
        {
            return AinetResult.AinetResultFailed;
        }
    }
}
