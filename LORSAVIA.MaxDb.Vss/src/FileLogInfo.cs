/*
 * Plain data holder for a log file's media, file path, file name and Autolog flag. Each property
 * stores whatever is assigned, with no validation, and starts null or false.
 */
namespace LORSAVIA.MaxDb.Vss
{
    public class FileLogInfo
    {
        private string media;
        private string filePath;
        private string fileName;
        private bool autolog;

        public FileLogInfo()
        {
        }

        public string Media {
            get { return media; }
            set { media = value; }
        }
        public string FilePath {
            get { return filePath; }
            set { filePath = value; }
        }
        public string FileName {
            get { return fileName; }
            set { fileName = value; }
        }
        public bool Autolog {
            get { return autolog; }
            set { autolog = value; }
        }
    }
}
