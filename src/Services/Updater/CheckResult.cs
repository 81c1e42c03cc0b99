/*
 * Wraps a ResultCode, optionally with a message, in a CheckResult object, and adds extension
 * methods that build one straight from a code.
 */
namespace ObtaTro.Services.Updater
{
    public static class ResultCodeExtension
    {
        public static CheckResult AsCheckResult(this ResultCode code) => new(code);
        public static CheckResult AsCheckResult(this ResultCode code, string message) => new(code, message);
    }

    public class CheckResult
    {
        public ResultCode Code { get; }
        public string Message { get; }

        /// <summary>
        /// With this constructor Message is never assigned and stays null.
        /// </summary>
        public CheckResult(ResultCode code)
        {
            Code = code;
        }

        public CheckResult(ResultCode code, string message)
        {
            Code = code;
            Message = message;
        }
    }
}
