/*
 * A struct pairs reflected member info with a field flag and a type; the exporter and importer
 * delegates each come in an internal untyped form and a public generic form.
 */
using System;
using System.Reflection;


namespace LitJson
{
	internal struct PropertyMetadata
	{
		public MemberInfo Info;
		public bool       IsField;
		public Type       Type;
	}


	internal delegate void ExporterFunc (object obj, JsonWriter writer);
	public   delegate void ExporterFunc<T> (T obj, JsonWriter writer);

	internal delegate object ImporterFunc (object input);
	public   delegate TValue ImporterFunc<TJson, TValue> (TJson input);

	public delegate IJsonWrapper WrapperFactory ();
}
