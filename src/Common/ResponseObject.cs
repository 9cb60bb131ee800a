namespace GarroVia.Core.Common
{
    /// <summary>
    /// The envelope the services return: the server's own for wrapped calls, built by the service
    /// for the others.
    /// </summary>
    public class ResponseObject<T>
    {
        public bool IsSuccess { get; set; }
        public string Message { get; set; }
        public T Data { get; set; }
    }
}
