/*
 * Outcome of an operation: Ok and a message. ObjectResult also carries the object produced.
 */
namespace ObreFen.Common
{
    /// <summary>
    /// Carries an outcome as Ok plus a message. Result's factories build plain outcomes, and
    /// ObjectResult adds the produced object, but only in successful form.
    /// </summary>
    public interface IResult
    {
        bool Ok { get; }
        string Message { get; }
    }

    public class Result : IResult
    {
        protected Result(bool ok, string message)
        {
            Ok = ok;
            Message = message;
        }

        public bool Ok { get; }
        public string Message { get; }

        public static Result GenerateSuccess() => new Result(true, string.Empty);

        public static Result GenerateSuccess(string message) => new Result(true, message);

        public static Result GenerateFail(string message) => new Result(false, message);
    }

    public class ObjectResult : Result
    {
        /// <summary>
        /// Always Ok with an empty message, so a failure must be built with Result.GenerateFail.
        /// </summary>
        private ObjectResult(object content) : base(true, string.Empty)
        {
            Content = content;
        }

        public object Content { get; }

        public static ObjectResult GenerateSuccess(object content) => new ObjectResult(content);
    }
}
