/*
 * View model for the settings window that reads and writes the static Config properties directly,
 * so each change a binding pushes is saved at once; each setter then raises change notifications,
 * including for the derived PasswordEnabled. The Dispatcher passed in is used to show the
 * executable file dialog on the UI thread. A chosen file goes through JdownloaderLocation, so it
 * is saved like any typed value.
 */
using System;
using System.Windows;
using System.Windows.Forms;
using mmCore.Common;
using mmUI.Managers;
using mmUI.UiUtils;
using Dispatcher = System.Windows.Threading.Dispatcher;

namespace mmUI.ViewModels
{
  public class SettingsWindowVm : NotifyPropertyChangedBase
  {
    private Dispatcher _mDispatcher;

    public SettingsWindowVm(Dispatcher dispatcher)
    {
      _mDispatcher = dispatcher;
    }

    /// <summary>
    /// use google account for saving/restoring movie informations
    /// </summary>
    public bool UseGoogleAccount
    {
      set
      {
        // Only GoogleAccount and XmlFile are written here; unchecking stores XmlFile, so this
        // setter never sets the Unknown state that triggers the startup question.
        Config.ProviderType = value ? ProviderType.GoogleAccount : ProviderType.XmlFile;
        RaisePropertyChanged(() => UseGoogleAccount);
        // PasswordEnabled depends on this value, so its notification is raised too; otherwise
        // bound controls would keep the old enabled state.
        RaisePropertyChanged(() => PasswordEnabled);
      }
      get { return Config.ProviderType == ProviderType.GoogleAccount; }
    }

    /// <summary>
    /// google user id (email)
    /// </summary>
    public string GoogleUserId
    {
      get { return Config.GoogleLogin; }
      set
      {
        Config.GoogleLogin = value;
        RaisePropertyChanged(() => GoogleUserId);
      }
    }

    public bool PasswordEnabled 
    {
      // For example, UseGoogleAccount true with RememberPassword false gives false, as does
      // UseGoogleAccount false with any RememberPassword.
      get { return UseGoogleAccount && RememberPassword; }
    }

    public bool RememberPassword
    {
      get
      {
        return Config.SavePassword;
      }
      set
      {
        Config.SavePassword = value;
        RaisePropertyChanged(() => RememberPassword);
        RaisePropertyChanged(() => PasswordEnabled);
      }
    }

    public string Password
    {
      get { return Config.Password; }
      set
      {
        Config.Password = value;
        RaisePropertyChanged(() => Password);
      }
    }

    public bool ShowUpdatesNotifications
    {
      get { return Config.ShowUpdatesNotifications; }
      set
      {
        Config.ShowUpdatesNotifications = value;
        RaisePropertyChanged(() => ShowUpdatesNotifications);
      }
    }

    public string JdownloaderLocation
    {
      set
      {
        Config.JdownloaderExe = value;
        RaisePropertyChanged(() => JdownloaderLocation);
      }
      get
      {
        return Config.JdownloaderExe;
      }
    }
    public string FilesTubeArgument
    {
      get { return Config.FilestubeArg; }
      set
      {
        Config.FilestubeArg = value;
        RaisePropertyChanged(() => FilesTubeArgument);
      }
    }

    public RelayCommand BrowseForJdownloader
    {
      get
      {
        // A new command object is built on each get.
        return new RelayCommand(o =>
                                {
                                  _mDispatcher.Invoke(new Action(() =>
                                    {
                                      var ofd = new OpenFileDialog
                                                  {
                                                    DefaultExt = "exe",
                                                    CheckFileExists = true,
                                                    Multiselect = false
                                                  };
                                      // The owner handle comes from the application's main window,
                                      // so the dialog belongs to it; a result other than OK leaves
                                      // the stored path unchanged.
                                      if (ofd.ShowDialog(System.Windows.Application.Current.MainWindow.GetIWin32Window()) ==
                                          DialogResult.OK)
                                      {
                                        JdownloaderLocation = ofd.FileName;
                                      }
                                    }));
                                });
      }
    }
  }
}
