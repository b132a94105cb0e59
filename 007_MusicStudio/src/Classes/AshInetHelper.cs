/*
 * Wraps native ainet_ calls for licensing: it reports whether the copy runs as full or trial, and
 * fills a WPF context menu with items whose text and PNG icon path come from native strings.
 * Native wide strings are copied into managed strings and then freed. Each created item stores its
 * menu ID in Tag and shares one click handler, which routes through ExecuteAshInetMenuID. That
 * method handles contact-us and upgrade in managed code and passes every other ID to
 * ainet_ProcessMenuItem with the interop window handle. When processing reports an expired product
 * or nag, the click handler shuts the application down.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using Ash_Inet;
using Common;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using MusicStudio;
using MusicStudio.Classes;
using static Ash_Inet.Ash_Inet2;
using static MusicStudio.AppInfo;

namespace MusicStudio.Classes;

public static class AshInetHelper
{
    public enum VersionFeatures
    {
        Unknown,
        TRIAL,
        FULL
    }

    private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

    /// <summary>
    /// Maps the native flag so that only a return value of exactly 1 means FULL and any other value
    /// means TRIAL; a thrown exception yields Unknown and is logged at Info level rather than
    /// rethrown.
    /// </summary>
    public static VersionFeatures GetVersionFeatures()
    {
        VersionFeatures result = VersionFeatures.Unknown;
        try
        {
            if (ainet_RegistrationManagerIsFullVersion() == 1)
            {
                result = VersionFeatures.FULL;
            }
            else
            {
                result = VersionFeatures.TRIAL;
            }
        }
        catch (Exception ex)
        {
            log.Info("WARNING: Can not get Version features\n" + ex.Message + "\n" + ex.StackTrace);
            result = VersionFeatures.Unknown;
        }
        return result;
    }

    /// <summary>
    /// True only for the four VNR shareware types listed; every other type, including values not
    /// named here, returns false.
    /// </summary>
    public static bool IsVNR()
    {
        switch (ainet_RegistrationManagerGetSharewareType())
        {
            case AinetSharewarType.AinetSharewareTypeVNR:
            case AinetSharewarType.AinetSharewareTypeVNR3Day:
            case AinetSharewarType.AinetSharewareTypeVNR7Day:
            case AinetSharewarType.AinetSharewareTypeVNR28Day:
                return true;
            default:
                return false;
        }
    }

    public static string GetMenuItemText(AinetMenuID nMenuId)
    {
        return GetMenuItemText((int)nMenuId);
    }

    /// <summary>
    /// The native string is copied before ainet_FreeWideString releases its buffer, so the returned
    /// text stays valid afterwards.
    /// </summary>
    public static string GetMenuItemText(int nMenuId)
    {
        IntPtr intPtr = ainet_GetMenuItemsTextByMenuID(nMenuId);
        string result = Marshal.PtrToStringUni(intPtr);
        ainet_FreeWideString(intPtr);
        return result;
    }
    public static void CreateAshInetMenu(ContextMenu menu, AinetMenuType type)
    {
        // The item count is queried again on every pass, and index i selects the item in each
        // per-item native call.
        for (int i = 0; i < ainet_GetMenuItemsCount(type); i++)
        {
            AinetMenuID aichrMenuItemID = ainet_GetMenuItemsID(type, i);
            // Separators get no text, icon or handler, so nothing is fetched or freed for them.
            if (aichrMenuItemID == AinetMenuID.AinetMenuIDSeparator)
            {
                menu.Items.Add(new Separator());
                continue;
            }
            IntPtr intPtr = ainet_GetMenuItemsText(type, i);
            string text = Marshal.PtrToStringUni(intPtr);
            ainet_FreeWideString(intPtr);
            IntPtr intPtr2 = ainet_GetMenuItemsImagePNG(type, i);
            string path = Marshal.PtrToStringUni(intPtr2);
            ainet_FreeWideString(intPtr2);

            MenuItem menuItem = new MenuItem();
            menuItem.Click += addAshInetMenuItem_OnClick;
            // The click handler casts Tag back to AinetMenuID, so Tag must hold that type.
            menuItem.Tag = aichrMenuItemID;
            menuItem.Header = text;
            // A path that is not an absolute URI, or an image that fails during EndInit, is only
            // logged; the item is still added, just without an icon.
            try
            {
                BitmapImage image = new BitmapImage();
                image.BeginInit();
                image.UriSource = new Uri(path, UriKind.Absolute);
                image.EndInit();

                System.Windows.Controls.Image icon = new System.Windows.Controls.Image();
                icon.Source = image;
                icon.Width = 16;
                icon.Height = 16;
                menuItem.Icon = icon;
            }
            catch (Exception exc)
            {
                log.Exception(exc);
            }
            menu.Items.Add(menuItem);
        }
    }

    public static AinetResult ExecuteAshInetMenuID(AinetMenuID menuID)
    {
        log.Info("AinetMenuID: " + menuID);
        // Contact-us and upgrade never reach ainet_ProcessMenuItem directly from here; upgrade
        // goes through the buy-now path with a fixed position parameter.
        if (menuID == AinetMenuID.AinetMenuIDContactUs)
        {
            AppInfo.MainWindow.SendReport(true, true);
            return AinetResult.AinetResultOK;
        }
        else if (menuID == AinetMenuID.AinetMenuIDUpgrade)
        {
            return ExecuteAshInetMenuIdBuyNow("x-pos=ai_menu");
        }
        // EnsureHandle creates the interop window's handle if it does not exist yet, so native
        // processing always receives a window handle.
        return ainet_ProcessMenuItem(AppInfo.MainWindow.AshInetInteropWindow.EnsureHandle(), (int)menuID);
    }

    public static AinetResult ExecuteAshInetInAppMessageIndex(int index)
    {
        return ainet_ProcessInAppMessage(AppInfo.MainWindow.AshInetInteropWindow.EnsureHandle(), index);
    }

    public static AinetResult ExecuteAshInetMenuIdBuyNow(string sPosParam)
    {
        AshInetManager.OpenWebTargetInBrowser2("buynow", sPosParam);
        // Opens the buy-now web target first, then passes the literal ID 23 to native processing
        // and returns that call's result.
        return ainet_ProcessMenuItem(AppInfo.MainWindow.AshInetInteropWindow.EnsureHandle(), 23);
    }

    public static void ExecuteAshInetFeedbackFunction(string sPosParam)
    {
        AshInetManager.OpenWebTargetInBrowser2("feedback", sPosParam);
    }

    public static void OpenLegalLink(AboutDialog.LinkType type)
    {
        switch (type)
        {
            case AboutDialog.LinkType.EULA:
                AshInetManager.OpenWebTargetInBrowser("eula");
                break;
            case AboutDialog.LinkType.PrivacyPolicy:
                AshInetManager.OpenWebTargetInBrowser("privacypolicy");
                break;
            // Any link type other than EULA or privacy policy throws.
            default:
                throw new ArgumentException();
        }
    }

    private static void addAshInetMenuItem_OnClick(object sender, RoutedEventArgs e)
    {
        AinetMenuID aichrMenuItemID = (AinetMenuID)(sender as MenuItem).Tag;
        AinetResult ainetResult = ExecuteAshInetMenuID(aichrMenuItemID);
        // Only these two expiry results end the application; all other results, including other
        // failures, leave it running.
        if (ainetResult == AinetResult.AinetResultProductOrProductsExpired || ainetResult == AinetResult.AinetResultNagExpired)
        {
            System.Windows.Application.Current.Shutdown();
        }
    }
}
