// Stand-in for the host (nopCommerce): base entity and core helpers. Not the real host.
namespace Nop.Core
{
    public abstract class BaseEntity
    {
        public int Id { get; set; }
    }

    public class NopException : Exception
    {
        public NopException(string message) : base(message) { }
    }

    public static class MimeTypes
    {
        public const string TextPlain = "text/plain";
    }

    public static class CommonHelper
    {
        /// <summary>
        /// Looser than nopCommerce's e-mail regex: non-space text, one @, then a dot.
        /// </summary>
        public static bool IsValidEmail(string email)
        {
            if (string.IsNullOrWhiteSpace(email))
                return false;
            return System.Text.RegularExpressions.Regex.IsMatch(email.Trim(), @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        }
    }
}

namespace Nop.Core.Configuration
{
    public interface ISettings { }
}
