using Microsoft.AspNetCore.Identity;

namespace HealthyPlusCore.Helpers
{
    public static class DateTimeHelper
    {
        /// <summary>
        /// The same day at the given time of day; null stays null.
        /// </summary>
        public static DateTime? ChangeTime(DateTime? value, int hours, int minutes, int seconds, int milliseconds)
        {
            return value?.Date.Add(new TimeSpan(0, hours, minutes, seconds, milliseconds));
        }
    }

    /// <summary>
    /// Password hashes in ASP.NET Core Identity's format.
    /// </summary>
    public static class IdentityHelper
    {
        private static readonly PasswordHasher<object> hasher = new();

        public static string HashPassword(string password)
        {
            return hasher.HashPassword(null, password);
        }

        public static bool VerifyHashedPassword(string hashedPassword, string password)
        {
            return hasher.VerifyHashedPassword(null, hashedPassword, password) != PasswordVerificationResult.Failed;
        }
    }
}
