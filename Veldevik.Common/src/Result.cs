namespace Veldevik.Common
{
    /// <summary>
    /// The outcome of an operation that can fail with a message.
    /// </summary>
    public class Result
    {
        protected Result(bool isSuccess, string error)
        {
            IsSuccess = isSuccess;
            Error = error;
        }

        public bool IsSuccess { get; }

        public string Error { get; }

        public static Result<T> Ok<T>(T value) => new Result<T>(true, value, null);

        public static Result<T> Fail<T>(string error) => new Result<T>(false, default(T), error);
    }

    /// <summary>
    /// The outcome of an operation that gives a value or fails with a message.
    /// </summary>
    public class Result<T> : Result
    {
        private readonly T value;

        internal Result(bool isSuccess, T value, string error)
            : base(isSuccess, error)
        {
            this.value = value;
        }

        /// <summary>
        /// The value of a successful result; a failed one throws InvalidOperationException.
        /// </summary>
        public T Value => IsSuccess ? value : throw new System.InvalidOperationException(Error);
    }
}
