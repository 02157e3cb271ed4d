/*
 * Carries an operation's outcome as a success flag and error text, plus a typed value in the
 * generic form. The constructors are not public, so instances come from the static factories.
 */
namespace RalveZo.Licensing.DotNet.Models
{
    public class Result
    {
        public bool Success { get; }

        public string Error { get; }

        protected Result(bool success, string error)
        {
            Success = success;
            Error = error;
        }

        /// <summary>
        /// A success carries an empty string as Error, not null.
        /// </summary>
        public static Result CreateSuccessfulResult() => new Result(true, "");

        public static Result CreateFailedResult(string error) => new Result(false, error);
    }

    public class Result<T> : Result
    {
        public T Value { get; }

        private Result(bool success, T value, string error) : base(success, error)
        {
            Value = value;
        }

        public static Result<T> CreateSuccessfulResult(T value) => new Result<T>(true, value, "");

        /// <summary>
        /// A failed typed result holds default(T), so callers check Success before reading Value.
        /// </summary>
        public static Result<T> CreateFailedResult(string error) => new Result<T>(false, default(T), error);
    }
}
