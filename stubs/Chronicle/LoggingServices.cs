// Stand-in for the outside Chronicle logging library, which cannot be had here: only the members
// this project calls, written from its callers. Errors go to the host's ILogger.
using Microsoft.Extensions.Logging;

namespace Chronicle.Services
{
    public interface IErrorLoggingService
    {
        /// <summary>
        /// Records an error with the data it happened on (JSON) and the request path.
        /// </summary>
        Task LogErrorAsync(Exception exception, string data, string path);
    }

    /// <summary>
    /// Logger of the calls made to outside APIs; this project makes none through it.
    /// </summary>
    public interface IExternalApiLoggingService
    {
    }

    public class ErrorLoggingService : IErrorLoggingService
    {
        private readonly ILogger<ErrorLoggingService> logger;

        public ErrorLoggingService(ILogger<ErrorLoggingService> logger)
        {
            this.logger = logger;
        }

        public Task LogErrorAsync(Exception exception, string data, string path)
        {
            logger.LogError(exception, "Error at {Path} with {Data}", path, data);
            return Task.CompletedTask;
        }
    }

    public class ExternalApiLoggingService : IExternalApiLoggingService
    {
    }
}
