/*
 * Holds the lists of available episode and movie extensions; the constructor registers one
 * FilestubeExtension for episodes and leaves the movie list empty.
 */
using System.Collections.Generic;
using mmCore.Interfaces;
using mmFilestubeExtension;

namespace mmUI.Managers
{
  public class ExtensionManager
  {
    public List<IEpisodeExtension> EpisodeExtensions { get; private set; }
    public List<IMovieExtension> MovieExtensions { get; private set; }

    public ExtensionManager()
    {
      EpisodeExtensions = new List<IEpisodeExtension>();
      MovieExtensions = new List<IMovieExtension>();

      EpisodeExtensions.Add(new FilestubeExtension());
    }
  }
}
