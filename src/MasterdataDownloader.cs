using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using LitJson;
using UnityEngine;
using Util;

/// <summary>
/// Downloads the master data list ({"table name": {"name": "file name"}, ...}) and each file it
/// names from resourceBase into the local directory. A file already there under its name is kept,
/// since the name changes with the content.
/// </summary>
public class MasterdataDownloader
{
	public class ResourceInfo
	{
		public string name;
	}

	private readonly string listUrl;
	private readonly string resourceBase;
	private readonly string directory;
	private Dictionary<string, ResourceInfo> resources = new Dictionary<string, ResourceInfo> ();

	public MasterdataDownloader (string listUrl, string resourceBase, string directory)
	{
		this.listUrl = listUrl;
		this.resourceBase = resourceBase;
		this.directory = directory;
	}

	public Dictionary<string, ResourceInfo> GetResourceInfo ()
	{
		return resources;
	}

	public Future<Unit> Start (MonoBehaviour owner)
	{
		return new Future<Unit> (promise => Download (promise));
	}

	private IEnumerator Download (Promise<Unit> promise)
	{
		var list = Api.Net.Requests.Send (listUrl, BestHTTP.HTTPMethods.Get, new byte[0], false);
		yield return list.GetEnumerator ();
		resources = JsonMapper.ToObject<Dictionary<string, ResourceInfo>> (Encoding.UTF8.GetString (list.Result));
		Directory.CreateDirectory (directory);
		foreach (var info in resources.Values) {
			var path = Path.Combine (directory, info.name);
			if (File.Exists (path)) {
				continue;
			}
			var file = Api.Net.Requests.Send (resourceBase + info.name, BestHTTP.HTTPMethods.Get, new byte[0], false);
			yield return file.GetEnumerator ();
			File.WriteAllBytes (path, file.Result);
		}
		promise.Result = Unit.Value;
	}
}
