using UnityEngine;
using System;
using Api.Net;

namespace BranoTo
{
	/// <summary>
	/// ADV config.
	/// </summary>
	[Serializable]
	public class ADVConfig : MonoBehaviour
	{
		/// <summary>
		/// The WebSocket URL.
		/// </summary>
		[SerializeField]
		private string webSocketUrl = string.Empty;

		/// <summary>
		/// The WebView URL.
		/// </summary>
		[SerializeField]
		private string webViewUrl = string.Empty;

		/// <summary>
		/// The Development web view URL.
		/// </summary>
		[SerializeField]
		private string developWebViewUrl = string.Empty;

		/// <summary>
		/// The Development web view URL for guests.
		/// </summary>
		[SerializeField]
		private string developGustWebViewUrl = string.Empty;

		/// <summary>
		/// Gets the WebSocket URL.
		/// </summary>
		/// <returns>The WebSocket URL.</returns>
		public string GetWebSocketUrl()
		{
			return this.webSocketUrl;
		}

		/// <summary>
		/// Gets the WebView URL.
		/// </summary>
		/// <returns>The WebView URL.</returns>
		public string GetWebViewUrl()
		{
			// Development and user servers share the development page and the guest server has its
			// own; the master server and any other type fall through to the production page.
			switch (Requests.CurrentServer) {

			case ServerType.DevelopServer:
			case ServerType.UserServer:
				return developWebViewUrl;

			case ServerType.MasterServer:
				break;

			case ServerType.DevelopGustServer2:
				return developGustWebViewUrl;

			}

			return this.webViewUrl;
		}

		/// <summary>
		/// 接続母体を動的に決定する.
		/// </summary>
		/// <returns>The connection kind.</returns>
		public ConnectionKind GetConnectionKind()
		{
			// Desktop, editor, web player and WebGL builds talk to the script server over a web
			// socket; every other platform, such as a phone, goes through the in-app web view.
			switch (Application.platform) {

			case RuntimePlatform.LinuxPlayer:
			case RuntimePlatform.LinuxEditor:
			case RuntimePlatform.OSXEditor:
			case RuntimePlatform.OSXPlayer:
			case RuntimePlatform.WindowsPlayer:
			case RuntimePlatform.OSXWebPlayer:
			case RuntimePlatform.WindowsWebPlayer:
			case RuntimePlatform.WindowsEditor:
			case RuntimePlatform.WebGLPlayer:
				return ConnectionKind.WebSocket;

			default:
				return ConnectionKind.WebView;
			}
		}
	}
}
