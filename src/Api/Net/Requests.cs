using System;
using System.Collections;
using BestHTTP;
using Entity;
using Util;

namespace Api.Net
{
	/// <summary>
	/// The one way the client reaches its servers. A request with auth first registers the device
	/// (once) and takes an access token, then carries the token; a failed send is retried up to
	/// MaxRetryCount times, and a reply outside 2xx fails the future with an HTTPException (and,
	/// unless allow_error, is reported to OnFatalError with its status code).
	/// </summary>
	public static class Requests
	{
		public static ServerType CurrentServer = ServerType.Production;
		public static string UserServerUrl = string.Empty;
		public static string RedirectApiUrl;
		public static string ClientApiVersion = string.Empty;
		public static int DefauntRetryCount = 3;
		public static int MaxRetryCount = DefauntRetryCount;
		public static bool ForceError;
		public static int busyCount;
		public static Action<bool> OnNetAccess;
		public static Action<int, string> OnFatalError;

		private static AuthOperate authOperate;
		private static Future<byte[]> authorizing;

		/// <summary>
		/// The API server: the address boot redirected to, else the user server's URL for
		/// UserServer. The other servers' addresses are not known here, so they give "".
		/// </summary>
		public static string BASE_URL {
			get {
				var url = !string.IsNullOrEmpty (RedirectApiUrl) ? RedirectApiUrl
					: CurrentServer == ServerType.UserServer ? UserServerUrl : string.Empty;
				return (url ?? string.Empty).TrimEnd ('/');
			}
		}

		public static AuthOperate AuthOperate ()
		{
			if (authOperate == null) {
				authOperate = new AuthOperate ();
				authOperate.LoadState ();
			}
			return authOperate;
		}

		/// <summary>
		/// Forgets the loaded credentials and token, so the next request reads them again for the
		/// current server.
		/// </summary>
		public static void Reset ()
		{
			authOperate = null;
			authorizing = null;
		}

		/// <summary>
		/// parseHeaders and compressed are transport hints; the body is sent as given.
		/// </summary>
		public static Future<byte[]> Send (string url, HTTPMethods methodType, byte[] reqData, bool auth = true, bool allow_error = false, bool parseHeaders = true, bool compressed = false)
		{
			return new Future<byte[]> (promise => SendE (url, methodType, reqData, auth, allow_error, promise));
		}

		private static IEnumerator SendE (string url, HTTPMethods methodType, byte[] reqData, bool auth, bool allow_error, Promise<byte[]> promise)
		{
			if (auth && string.IsNullOrEmpty (AuthOperate ().accessToken)) {
				// Requests made while the device is being authorized wait for that one.
				var token = authorizing ?? (authorizing = new Future<byte[]> (p => Authorize (p)));
				foreach (var v in token) {
					yield return v;
				}
				authorizing = null;
				if (token.HasException) {
					promise.Exception = token.Exception;
					yield break;
				}
			}
			HTTPRequest request = null;
			for (int attempt = 0; attempt <= MaxRetryCount; ++attempt) {
				// The request counts as busy until its reply comes, even if the routine waiting for it is dropped.
				request = new HTTPRequest (new Uri (url), methodType, (q, r) => {
					if (--busyCount == 0 && OnNetAccess != null) {
						OnNetAccess (false);
					}
				});
				request.RawData = reqData;
				request.SetHeader ("Content-Type", "application/json");
				request.SetHeader ("X-Client-Api-Version", ClientApiVersion);
				if (!string.IsNullOrEmpty (AuthOperate ().auth.DeviceId)) {
					request.SetHeader ("X-Device-Id", AuthOperate ().auth.DeviceId);
				}
				if (auth) {
					request.SetHeader ("Authorization", "Bearer " + AuthOperate ().accessToken);
				}
				if (++busyCount == 1 && OnNetAccess != null) {
					OnNetAccess (true);
				}
				request.Send ();
				while (request.State == HTTPRequestStates.Processing) {
					yield return null;
				}
				if (request.State == HTTPRequestStates.Finished) {
					break;
				}
			}
			var response = request.Response;
			if (ForceError || response == null || !response.IsSuccess) {
				if (response != null && response.StatusCode == 401) {
					AuthOperate ().accessToken = string.Empty;
				}
				promise.Exception = new HTTPException (request, response);
				if (!allow_error && OnFatalError != null) {
					OnFatalError (response == null ? 0 : response.StatusCode, url);
				}
				yield break;
			}
			promise.Result = response.Data;
		}

		private static IEnumerator Authorize (Promise<byte[]> promise)
		{
			var op = AuthOperate ();
			if (string.IsNullOrEmpty (op.auth.DeviceId)) {
				var secret = Guid.NewGuid ().ToString ("N");
				var register = Auth.Register.Post (new Auth.Register.Request (secret, Guid.NewGuid ().ToString ()));
				foreach (var v in register) {
					yield return v;
				}
				if (register.HasException || register.Result.IsError) {
					promise.Exception = register.HasException ? register.Exception : new Exception (register.Result.Message);
					yield break;
				}
				op.auth.DeviceId = register.Result.DeviceId;
				op.auth.SecretKey = secret;
				op.SaveState ();
			}
			var token = Auth.AccessToken.Post (new Auth.AccessToken.Request (op.auth.DeviceId, op.auth.SecretKey));
			foreach (var v in token) {
				yield return v;
			}
			if (token.HasException || token.Result.IsError) {
				promise.Exception = token.HasException ? token.Exception : new Exception (token.Result.Message);
				yield break;
			}
			op.accessToken = token.Result.AccessToken;
			promise.Result = new byte[0];
		}
	}
}
