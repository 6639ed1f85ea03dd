// Stand-in for the Facebook SDK (Facebook.Unity): what a request answers.
using System.Collections.Generic;

namespace Facebook.Unity
{
	public interface IResult
	{
		string Error { get; }
		IDictionary<string, object> ResultDictionary { get; }
		bool Cancelled { get; }
	}

	public interface ILoginResult : IResult { }
	public interface IGraphResult : IResult { }
	public interface IAppRequestResult : IResult { }
	public interface IAppInviteResult : IResult { }

	class Result : ILoginResult, IGraphResult, IAppRequestResult, IAppInviteResult
	{
		public string Error { get; private set; }
		public IDictionary<string, object> ResultDictionary { get; private set; }
		public bool Cancelled { get; private set; }

		public Result(string error, bool cancelled)
		{
			Error = error;
			Cancelled = cancelled;
			// Always empty here, while the SDK fills it from the parsed response.
			ResultDictionary = new Dictionary<string, object>();
		}
	}
}
