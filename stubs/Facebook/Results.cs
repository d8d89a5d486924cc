// Stand-in for the Facebook SDK (Facebook.Unity): the result types handed to callbacks.
using System.Collections.Generic;
using Facebook.MiniJSON;

namespace Facebook.Unity
{
    public delegate void InitDelegate();

    public delegate void HideUnityDelegate(bool isUnityShown);

    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public interface IResult
    {
        string Error { get; }

        IDictionary<string, object> ResultDictionary { get; }

        string RawResult { get; }

        bool Cancelled { get; }
    }

    /// <summary>
    /// In the SDK, IGraphResult also has ResultList and Texture, ILoginResult has an AccessToken,
    /// and IAppRequestResult has RequestID and To, whereas these stub interfaces add nothing to
    /// IResult.
    /// </summary>
    public interface IGraphResult : IResult
    {
    }

    public interface ILoginResult : IResult
    {
    }

    public interface IAppRequestResult : IResult
    {
    }

    public interface IAppInviteResult : IResult
    {
    }

    /// <summary>One answer: an error text, or a JSON body and its parsed dictionary.</summary>
    internal class Result : IGraphResult, ILoginResult, IAppRequestResult, IAppInviteResult
    {
        public string Error { get; private set; }

        public IDictionary<string, object> ResultDictionary { get; private set; }

        public string RawResult { get; private set; }

        public bool Cancelled { get; private set; }

        public static Result Success(Dictionary<string, object> body)
        {
            string raw = Json.Serialize(body);
            return new Result { RawResult = raw, ResultDictionary = (Dictionary<string, object>)Json.Deserialize(raw) };
        }

        public static Result Failure(string error)
        {
            var body = new Dictionary<string, object> { { "error", error } };
            return new Result { Error = error, RawResult = Json.Serialize(body), ResultDictionary = body };
        }

        public static Result Cancel()
        {
            var body = new Dictionary<string, object> { { "cancelled", true } };
            return new Result { Cancelled = true, RawResult = Json.Serialize(body), ResultDictionary = body };
        }
    }
}
