/*
 * Implements the JSON deserializer interface with JsonFx. It rewrites selected key initials to
 * upper case before parsing, and it reports failure through the return value.
 */
using System;
using UnityEngine;
using Qiniu.JSON;
using JsonFx.Json;


public class AnotherJsonDeserializer: IJsonDeserializer
{
	
	public AnotherJsonDeserializer()
	{
	}
	
	public bool Deserialize<T>(string str, out T obj) where T : new() {
		obj = default(T);
		bool suc = true;
		try {
			Debug.Log("Deserialize str1 : " + str + "  obj=" + obj);
			
			// Each rule upper-cases the first letter of a key that follows a brace or comma, so
			// {"code":1} becomes {"Code":1}.
			str = str.Replace("{\"f", "{\"F");
			str = str.Replace("{\"c", "{\"C");
			str = str.Replace(", \"b", ", \"B");
			str = str.Replace(", \"c", ", \"C");
			
			str = str.Replace(",\"c", ",\"C");
			str = str.Replace (",\"o", ",\"O");
			str = str.Replace (",\"h", ",\"H");
			str = str.Replace (",\"e", ",\"E");
			
			obj = JsonReader.Deserialize<T>(str);
			Debug.Log("Deserialize str2 : " + str + "  obj=" + obj);
		} catch (Exception) { 
			Debug.Log("Deserialize error : " + str);
			suc = false;
		}
		return suc;
	}
	
	
}
