/*
 * Implements the JSON serializer interface by passing the object straight to JsonFx's writer,
 * logging before and after.
 */
using UnityEngine;
using Qiniu.JSON;
using JsonFx.Json;

public class AnotherJsonSerializer: IJsonSerializer
{
	
	public AnotherJsonSerializer()
	{
	}
	
	public string Serialize<T>(T obj) where T : new() {
		Debug.Log("Serialize" + obj);
		string str = JsonWriter.Serialize(obj);
		Debug.Log("Serialize json" + str);
		return str;
	}
	
}
