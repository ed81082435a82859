/*
 * Puts the two-way message channel to the JavaScript scenario side behind one base class, with a
 * WebSocket transport and an embedded web view transport. Outgoing JSON is wrapped as a call to
 * UnityCB, UnityEVCB or Unity2JS, then sent as a socket message or evaluated in the page. Incoming
 * text is handed to send_target_, which has to be set before messages arrive. Sends are skipped
 * while no connection object exists, and Close drops that object so a later Connect makes a new
 * one.
 */
using System;
using System.Net.Sockets;
using UnityEngine;
using BranoTo;
using BestHTTP.WebSocket;
using CommonWindow;

namespace BranoTo
{
	public abstract class ConnectionBase
	{
		/// <summary>
		/// Receives each incoming message string from either transport.
		/// </summary>
		public System.Action<string> send_target_;

		public System.Action errorCallback_;

		public abstract void Close();

		public abstract void Connect( string url );

		// JSへ返事。これで送信
		public abstract void UnityCallback( string jsonData );
		public abstract void UnityEvCallback( string jsonData );

		// JSに処理を要求
		public abstract void JSCall( string jsonData );
	}

	public class WebSocketConnection : ConnectionBase
	{
		private WebSocket ws;
		CommonWindow.Dialog dialogWindow;

		public override void Close()
		{
			// Aborts the underlying request, if any, then clears the field so Connect can open a
			// new socket.
			if( ws != null )
			{
				if( ws.InternalRequest!=null )
				{
					ws.InternalRequest.Abort();
				}
				ws = null;
			}
		}

		public override void Connect( string url )
		{
			Debug.Log( "<color=cyan>########### Use WebSocket #############</color>" );
			// A second Connect while a socket exists does nothing, even for a different url.
			if( ws == null )
			{
				ws = new WebSocket( new Uri( url ) );

				ws.OnOpen 		+= OnWSOpen;
				ws.OnError 		+= OnWSError;
				ws.OnMessage 	+= OnWSRecive;
				ws.OnClosed		+= OnWSClosed;

				ws.Open();
			}
		}

		public override void UnityCallback( string jsonData )
		{
			if( ws==null ) return;
			string str = "UnityCB("+jsonData+");";
			ws.Send( str );
		}

		public override void UnityEvCallback( string jsonData )
		{
			if( ws==null ) return;
			string str = "UnityEVCB("+jsonData+");";
			Debug.Log( str );
			ws.Send( str );
		}

		public override void JSCall( string jsonData )
		{
			if( ws==null ) return;
			string str = "Unity2JS("+jsonData+");";
			ws.Send( str );
		}

		//=======================
		void OnWSOpen( WebSocket _ws )
		{
		}

		void OnWSError( WebSocket _ws, Exception exception )
		{
			// Errors arriving after Close are ignored; otherwise errorCallback_ runs if it is set.
			if( ws==null ) return;

			SocketException exp = exception as SocketException;
			Debug.LogError("Error:" + exception.Message);

			if( errorCallback_ != null )
			{
				errorCallback_();
			}
		}

		void OnWSRecive( WebSocket _ws, string str )
		{
			send_target_( str );
		}

		void OnWSClosed( WebSocket _ws, UInt16 code, string message )
		{
		}
	}

	public class WebViewConnection : ConnectionBase
	{
		private UniWebView webview;
		private int retryCount = 0;
		public static bool isDialogOpen;


		public override void Close()
		{
			if( webview != null )
			{
				// Renames the web view object instead of destroying it and drops the reference, so
				// a later Connect builds a fresh one.
				webview.gameObject.name = "WebViewObject_Dest";
				webview = null;
			}
		}

		public override void Connect( string url )
		{
			Debug.Log( "<color=orange>########### Use WebView #############</color>" );
			BaseScene.GetBaseScene().ShowLoadingIcon( true );

			// The count is reported before it is incremented and is reset on any load completion,
			// so it counts Connect calls since the last finished load.
			NetAccessCanvas.addRetCount(retryCount);
			retryCount++;

			if( webview == null )
			{
				webview = new GameObject("webview_").AddComponent<UniWebView>();
				Debug.Log( "Connect to "+ url );
				webview.OnReceivedMessage += OnReceivedMessage;
				webview.OnLoadComplete += OnLoadComplete;
				webview.url = url;
				webview.CleanCache();
				webview.Load();
			}
		}

		// JSの処理を要求
		public override void UnityCallback( string jsonData )
		{
			if( webview==null ) return;
			string str = "UnityCB("+jsonData+");";
			// Only the first 100 characters are logged; the full script is still evaluated.
			Debug.Log( str.Substring( 0, Math.Min( 100, str.Length ) ) );
			webview.EvaluatingJavaScript( str );
		}

		public override void UnityEvCallback( string jsonData )
		{
			if( webview==null ) return;
			string str = "UnityEVCB("+jsonData+");";
			Debug.Log( str.Substring( 0, Math.Min( 100, str.Length ) ) );
			webview.EvaluatingJavaScript( str );
		}

		public override void JSCall( string jsonData )
		{
			if( webview==null ) return;
			string str = "Unity2JS("+jsonData+");";
			Debug.Log( str.Substring( 0, Math.Min( 100, str.Length ) ) );
			webview.EvaluatingJavaScript( str );
		}

		private void OnReceivedMessage( UniWebView _wv, UniWebViewMessage _mes )
		{
			Debug.Log( WWW.UnEscapeURL(_mes.rawMessage) );

			// Takes everything after the first '?' of the raw message and URL-unescapes it; with
			// no '?', IndexOf gives -1 and the whole message is used.
			int st = _mes.rawMessage.IndexOf("?",0);
			string str = WWW.UnEscapeURL(_mes.rawMessage.Substring(st+1));

			Debug.Log( "JS->:" + str );
			send_target_( str );
		}

		void OnLoadComplete( UniWebView _wb, bool success, string errorMessage )
		{
			BaseScene.GetBaseScene().ShowLoadingIcon( false );
			retryCount = 0;
			if( success )
			{
				UnityEngine.Debug.Log( "webview LoadComplete!!!" );
			}
			else
			{
				Debug.Log( "Something wrong in webview loading: " + errorMessage );
				// isDialogOpen stays true until either dialog callback clears it.
				isDialogOpen = true;
				BaseScene.GetBaseScene().ShowErrorDialog( "シナリオサーバーに接続できません。\n<size=20>(sCode:0001)</size>" , 101, () => { isDialogOpen = false; }, () => { isDialogOpen = false; }, false );

				return;
			}
		}
	}
}
