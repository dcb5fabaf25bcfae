// Stand-in for the Google Data client library (Google.GData.Client and Google.GData.Documents) and
// the Google Docs service behind it, which no registry serves and which is gone. It holds only what
// mmGoogleDataProvider calls. The sign-in accepts any non-empty user and password; each user's
// documents are files in a folder of that user's own under the system temp folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Google.GData.Client;

namespace Google.GData.Client
{
    public class AtomContent
    {
        public string AbsoluteUri { get; set; }
    }

    public class AtomEntry
    {
        /// <summary>
        /// The file holding the document: its first line is the title, the rest its text.
        /// </summary>
        internal string FilePath { get; set; }
        public DateTime Updated { get; set; }
        public AtomContent Content { get; set; }

        public void Delete()
        {
            File.Delete(FilePath);
        }
    }

    public class AtomFeed
    {
        public List<AtomEntry> Entries { get; set; }
    }
}

namespace Google.GData.Documents
{
    public class DocumentsListQuery
    {
        public string Title { get; set; }
        public bool TitleExact { get; set; }
    }

    public class DocumentsService
    {
        string _mFolder;

        public DocumentsService(string applicationName)
        {
        }

        public void setUserCredentials(string user, string password)
        {
            if (string.IsNullOrEmpty(user) || string.IsNullOrEmpty(password))
                throw new ArgumentException("Sign-in refused: user and password are required.");
            var name = string.Concat(user.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c));
            _mFolder = Path.Combine(Path.GetTempPath(), "gdata-documents", name);
            Directory.CreateDirectory(_mFolder);
        }

        public AtomFeed Query(DocumentsListQuery query)
        {
            var entries = new List<AtomEntry>();
            foreach (var file in Directory.GetFiles(UserFolder(), "*.doc"))
            {
                var title = File.ReadLines(file).First();
                if (query.TitleExact ? title != query.Title : !title.Contains(query.Title ?? string.Empty))
                    continue;
                entries.Add(new AtomEntry
                {
                    FilePath = file,
                    // File names begin with the upload time in ticks.
                    Updated = new DateTime(long.Parse(Path.GetFileName(file).Split('_')[0])),
                    Content = new AtomContent { AbsoluteUri = new Uri(file).AbsoluteUri }
                });
            }
            return new AtomFeed { Entries = entries };
        }

        public void UploadDocument(string fileName, string documentName)
        {
            var path = Path.Combine(UserFolder(), string.Format("{0}_{1}.doc", DateTime.Now.Ticks, Guid.NewGuid()));
            File.WriteAllText(path, documentName + "\n" + File.ReadAllText(fileName));
        }

        /// <summary>
        /// Gives the document as the service exports it: HTML with a style block ahead of the text.
        /// </summary>
        public Stream Query(Uri uri)
        {
            var text = string.Join("\n", File.ReadLines(uri.LocalPath).Skip(1));
            var html = string.Format("<html><head><style type=\"text/css\">body{{margin:0}}</style></head><body><p>{0}</p></body></html>",
                WebUtility.HtmlEncode(text));
            return new MemoryStream(Encoding.UTF8.GetBytes(html));
        }

        string UserFolder()
        {
            if (_mFolder == null)
                throw new InvalidOperationException("Not signed in.");
            return _mFolder;
        }
    }
}
