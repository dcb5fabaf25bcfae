/*
 * Lets WinForms dialogs take a WPF element's window as owner by wrapping the window handle of the
 * element's HwndSource in a minimal IWin32Window.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using IWin32Window = System.Windows.Forms.IWin32Window;

namespace mmUI.UiUtils
{
  public static class WpfExtensions
  {
    /// <summary>
    /// Carries only the handle, exposed through the explicit interface member.
    /// </summary>
    private class OldWindow : IWin32Window
    {
      // IWin32Window.
      IntPtr IWin32Window.Handle
      {
        get { return _handle; }
      }

      public OldWindow(IntPtr handle)
      {
        _handle = handle;
      }

      private readonly IntPtr _handle;
    }

    public static IWin32Window GetIWin32Window(this Visual visual)
    {
      var source = PresentationSource.FromVisual(visual) as HwndSource;
      return new OldWindow(source.Handle);
    }
  }
}
