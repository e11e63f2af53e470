namespace Drarivel.Updates.Client.Domain.Exceptions
{
    /// <summary>
    /// The container could not be mounted.
    /// </summary>
    public class ContainerException : Exception
    {
        public ContainerException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// The IPC server of a Process or Service host could not be started.
    /// </summary>
    public class IpcServerException : Exception
    {
        public IpcServerException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// A request to the cloud did not finish within its time limit.
    /// </summary>
    public class TimeoutRequestException : Exception
    {
        public TimeoutRequestException(string message) : base(message)
        {
        }
    }
}
