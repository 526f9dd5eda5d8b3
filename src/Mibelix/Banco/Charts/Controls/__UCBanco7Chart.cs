using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Win32;

namespace Mibelix.Banco.Charts.Controls
{
    /// <summary>COM event interface of UCBanco7Chart; the control raises no COM events.</summary>
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface __UCBanco7Chart
    {
    }
}

namespace Mibelix.Banco.Charts.Classes
{
    /// <summary>
    /// Registers the chart as ActiveX control (regasm calls UCBanco7Chart.Register): the CLSID key gets
    /// "Control", "MiscStatus" and "TypeLib" entries; UnregisterControl removes them again.
    /// </summary>
    public static class ComRegistration
    {
        public static void RegisterControl(Type t)
        {
            using (RegistryKey k = Registry.ClassesRoot.CreateSubKey(@"CLSID\" + t.GUID.ToString("B")))
            {
                k.CreateSubKey("Control").Close();
                using (RegistryKey m = k.CreateSubKey("MiscStatus")) m.SetValue("", "131457");
                using (RegistryKey l = k.CreateSubKey("TypeLib")) l.SetValue("", Marshal.GetTypeLibGuidForAssembly(t.Assembly).ToString("B"));
                using (RegistryKey v = k.CreateSubKey("Version"))
                    v.SetValue("", t.Assembly.GetName().Version.Major + "." + t.Assembly.GetName().Version.Minor);
            }
        }

        public static void UnregisterControl(Type t)
        {
            using (RegistryKey k = Registry.ClassesRoot.OpenSubKey(@"CLSID\" + t.GUID.ToString("B"), true))
            {
                if (k == null) return;
                foreach (string s in new[] { "Control", "MiscStatus", "TypeLib", "Version" })
                    k.DeleteSubKeyTree(s, false);
            }
        }
    }

    /// <summary>Focus handling of a control hosted as ActiveX.</summary>
    public static class ActiveXControlHelpers
    {
        public enum WindowsMessage
        {
            WM_DESTROY = 0x0002,
            WM_SETFOCUS = 0x0007,
            WM_LBUTTONDOWN = 0x0201,
            WM_RBUTTONDOWN = 0x0204,
            WM_PARENTNOTIFY = 0x0210
        }

        /// <summary>When focus left the control and none of its children has it, the container gets it back.</summary>
        public static void HandleFocus(UserControl ctl)
        {
            if (!ctl.ContainsFocus && ctl.Parent != null)
                ctl.Parent.Focus();
        }

        /// <summary>Hands the LostFocus of the control and of all its children to handler.</summary>
        public static void WireUpHandlers(Control ctl, EventHandler handler)
        {
            if (ctl == null) return;
            ctl.LostFocus += handler;
            foreach (Control c in ctl.Controls) WireUpHandlers(c, handler);
        }
    }
}

namespace Mibelix.Banco.Charts.Properties
{
    /// <summary>Images of the chart library; the print preview icon is a blank placeholder.</summary>
    internal static class Resources
    {
        internal static Icon BanCo8 { get { return Icon.FromHandle(new Bitmap(16, 16).GetHicon()); } }
    }
}
