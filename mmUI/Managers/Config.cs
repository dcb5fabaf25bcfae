/*
 * Exposes the application's persisted user settings as static properties. Each setter stores the
 * value and saves the settings store at once, so every change is written as soon as it is made.
 * The password is kept only in encrypted form and passes through mmCrypt.AesCrypt on every read
 * and write. PrepareFolders builds the covers folder from the executable's directory and CoverDir,
 * and the application's startup handler calls it.
 */
using System.IO;

namespace mmUI.Managers
{
  public class Config
  {
    public const string AppVersion = "0.54";

    public static bool SavePassword
    {
      get { return Properties.Settings.Default.savePassword; }
      set 
      {
        Properties.Settings.Default.savePassword = value;
        Properties.Settings.Default.Save();
      }
    }
    /// <summary>
    /// Decrypts on each get, so callers never see the stored ciphertext; a new AesCrypt instance is
    /// made for every access.
    /// </summary>
    public static string Password
    {
      get
      {
        var crypt = new mmCrypt.AesCrypt();
        return crypt.DecryptString(Properties.Settings.Default.password);
      }
      set  
      {
        var crypt = new mmCrypt.AesCrypt();
        Properties.Settings.Default.password = crypt.EncryptToString(value);
        Properties.Settings.Default.Save();
      }
    }
    public static string CoverDir
    {
      get { return Properties.Settings.Default.coverDir; }
      set
      {
        Properties.Settings.Default.coverDir = value;
        Properties.Settings.Default.Save();
      }
    }
    public static string FilestubeArg
    {
      get { return Properties.Settings.Default.filestubeArg; }
      set
      {
        Properties.Settings.Default.filestubeArg = value;
        Properties.Settings.Default.Save();
      }
    }
    public static string JdownloaderExe
    {
      get { return Properties.Settings.Default.jdownloaderExe; }
      set
      {
        Properties.Settings.Default.jdownloaderExe = value;
        Properties.Settings.Default.Save();
      }
    }
    public static string GoogleLogin
    {
      get { return Properties.Settings.Default.gmail; }
      set
      {
        Properties.Settings.Default.gmail = value;
        Properties.Settings.Default.Save();
      }
    }
    public static bool ShowUpdatesNotifications
    {
      get { return Properties.Settings.Default.updatesNotifications; }
      set
      {
        Properties.Settings.Default.updatesNotifications = value;
        Properties.Settings.Default.Save();
      }
    }
    public static ProviderType ProviderType
    {
      get { return Properties.Settings.Default.providerType; }
      set
      {
        Properties.Settings.Default.providerType = value;
        Properties.Settings.Default.Save();
      }
    }

    public static string AppDir
    {
      get
      {
        return Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
      }
    }
    /// <summary>
    /// With AppDir "C:\app" and CoverDir "covers" this gives "C:\app\covers"; Path.Combine returns
    /// CoverDir alone if it is an absolute path.
    /// </summary>
    public static void PrepareFolders()
    {
      var coversDir = Path.Combine(AppDir, CoverDir);
      if (!Directory.Exists(coversDir))
      {
        Directory.CreateDirectory(coversDir);
      }
    }
  }
}
