/*
 * Carries the outcome of a file operation in public fields, set through fluent methods that each
 * return the same instance, so a caller can write new FileResult().Fail(msg) in one expression.
 */
namespace SYTANOR.Hosted.Client.Service.FileDownloader.Models
{
    public class FileResult
    {
        public bool Failed;
        public string Message;
        public string MessageDetails;
        public string FilePath;
        public FileResult Fail(string message)
        {
            Failed = true;
            Message = message;
            return this;
        }
        /// <summary>
        /// Clears Failed and sets FilePath but leaves any earlier Message and MessageDetails in
        /// place.
        /// </summary>
        public FileResult Success(string path)
        {
            Failed = false;
            FilePath = path;

            return this;
        }
        public FileResult Exception(string message, string messageDetails)
        {
            Failed = true;
            Message = message;
            MessageDetails = messageDetails;

            return this;
        }

       
    }
}
