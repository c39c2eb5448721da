using AutoMapper;
using Chronicle.Services;
using DoctorService;
using HealthyPlusCore.Enums;
using HealthyPlusModel;
using HealthyPlusModel.ClinicSection;
using Microsoft.AspNetCore.Http;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace DoctorService.Tests
{
    /// <summary>
    /// A fresh SQLite database in memory with the schema, and what the services take besides it.
    /// </summary>
    public sealed class TestDb : IDisposable
    {
        private readonly SqliteConnection connection;
        public HealthyPlusContext Db { get; }
        public IMapper Mapper { get; } = new MapperConfiguration(c => c.AddProfile<MappingProfile>()).CreateMapper();
        public ListLogger<ErrorLoggingService> Log { get; } = new();
        public IErrorLoggingService ErrorLogger { get; }
        public IExternalApiLoggingService ExternalLog { get; } = new ExternalApiLoggingService();
        public IHttpContextAccessor Accessor { get; } = new HttpContextAccessor();

        public TestDb()
        {
            connection = new SqliteConnection("Data Source=:memory:");
            connection.Open();
            Db = NewContext();
            Db.Database.EnsureCreated();
            ErrorLogger = new ErrorLoggingService(Log);
        }

        /// <summary>
        /// Another context on the same database, to read what was stored without the first one's
        /// tracked rows.
        /// </summary>
        public HealthyPlusContext NewContext()
        {
            return new HealthyPlusContext(new DbContextOptionsBuilder<HealthyPlusContext>().UseSqlite(connection).Options);
        }

        public T Add<T>(T entity) where T : class
        {
            Db.Add(entity);
            Db.SaveChanges();
            return entity;
        }

        public void Config(int clinicId, ClinicConfigTypeEnum type, string json)
        {
            Add(new ClinicConfig { ClinicId = clinicId, TypeId = type, Json = json });
        }

        public void Dispose()
        {
            Db.Dispose();
            connection.Dispose();
        }
    }

    /// <summary>
    /// Keeps what was logged, so a test can see that an error reached the log.
    /// </summary>
    public class ListLogger<T> : ILogger<T>
    {
        public List<string> Entries { get; } = new();

        public IDisposable BeginScope<TState>(TState state) => null;

        public bool IsEnabled(LogLevel logLevel) => true;

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
        {
            Entries.Add(formatter(state, exception) + " " + exception?.Message);
        }
    }
}
