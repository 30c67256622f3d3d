namespace Zentevik.Obtedex.TherapyDataContainers.Exception
{
    /// <summary>
    /// Thrown when an Encore Pro XML import cannot be read.
    /// </summary>
    public class XMLImportException : System.Exception
    {
        /// <summary>
        /// What went wrong with the import.
        /// </summary>
        public enum ErrorCodes
        {
            XMLFileMalformed,
            XmlImportMissingUTCBiasNode,
            DownloadTypeNotSupported,
            UnableToAssigninteraction
        }

        public XMLImportException(string message, ErrorCodes errorCode)
            : base(message)
        {
            this.ErrorCode = errorCode;
        }

        public XMLImportException(string message, ErrorCodes errorCode, System.Exception innerException)
            : base(message, innerException)
        {
            this.ErrorCode = errorCode;
        }

        public ErrorCodes ErrorCode { get; private set; }
    }
}
