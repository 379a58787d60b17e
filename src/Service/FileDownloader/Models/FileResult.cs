namespace SYTANOR.Hosted.Client.Service.FileDownloader.Models
{
    public class FileResult
    {
        public bool Failed;
        public string Message;
        public string MessageDetails;
        public string FilePath;
        public FileResult Fail(string m)
        {
            Failed = true;
            Message = m;
            return this;
        }
        public FileResult Success(string path)
        {
            Failed = false;
            FilePath = path;

            return this;
        }
        public FileResult Exception(string m, string d)
        {
            Failed = true;
            Message = m;
            MessageDetails = d;

            return this;
        }

       
    }
}
