/*
 * Holds field-only payloads for the hosted API. SytanorAPI serializes an argument object to JSON,
 * Base64-encodes it into Request.Body, posts the Request as JSON and reads the reply back as
 * Result<T>. Result<T> also builds local failures with fluent methods that set Failed and Message
 * and return the same instance.
 */
using System;
using System.Net;

namespace SYTANOR.Hosted.Client.Service.SytanorAPI.Models
{
    internal class GetVersionPropertyArgs
    {
        public Guid? ProductID;
        public string CurrentVersion;
        public string PropertyName;
    }

    public class GetVersionPropertyResult
    {
        public string Value;
    }

    public class CheckUpdateArgs
    {
        public Guid? ProductID;
        public string DeviceKey;
        public string CurrentVersion;
        public string OSVersion;
        /// <summary>
        /// CheckForUpdate fills this with XML of the SCHANNEL client protocol settings, or with
        /// exception text if building it throws.
        /// </summary>
        public string Protocols;
        public string HostName;
        public string SYTANORWorkstation;
    }

    public class CheckUpdateResult
    {
        public string Version;
        public string VersionURL;
        public DateTime? EnforcedInstallDate;
        public int? EnforcedInstallWarningDays;

    }
    public class Request
    {
        public string ADuserName;
        public string ADPassword;
        public string SYTANORWorkstation;
        public string RequestType;
        public string Body;
    }

    public class Result<T>
    {
        public string Version;
        public bool Failed;
        public string Message;
        public string MessageDetails;
        public T  ReturnObject;
        public Result<T> ExceptionFailure(string message, string messageDetails)
        {
            this.Failed = true;
            this.Message = message;
            this.MessageDetails = messageDetails;

            return this;
        }

        public Result<T> UnknownFailure(string message)
        {
            this.Failed = true;
            this.Message = message;
            return this;
        }

        public Result<T> HTTPFailure(HttpStatusCode status, string message)
        {
            this.Failed = true;
            // The status formats as its enum name, so NotFound with reason "Not Found" gives "HTTP
            // Error: NotFound - Not Found".
            this.Message = string.Format("HTTP Error: {0} - {1}", status, message);
            return this;
        }
    }
}
