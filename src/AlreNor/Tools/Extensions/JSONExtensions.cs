using AlreNor.Libs.JSON;
using System.Collections.Generic;
using UnityEngine;
using JSON = AlreNor.Libs.JSON.JSONObject;

namespace AlreNor.Tools.Extensions
{
	/// <summary>
	/// Extensions for custom AlreNor JSON library
	/// </summary>
	public static class JSONExtensions
	{
        public static JSON Fuse(this IEnumerable<JSON> enumerable) {
            JSON result = new JSON();
            foreach (JSON json in enumerable) {
                foreach (string key in json.Keys) result.Add(key, json[key]);
            }
            return result;
        }

        public static JSON Merge(this JSON baseObject, JSON newObject, bool replace = true) {
            foreach (string key in newObject.Keys) {
                if (baseObject.Has(key)) {
                    if (newObject[key].IsObject && baseObject[key].IsObject) {
                        baseObject[key] = baseObject[key].AsObject.Merge(newObject[key].AsObject, replace);
                    } else if (newObject[key].IsArray && baseObject[key].IsArray && !replace) {
                        baseObject[key] = baseObject[key].AsArray.Merge(newObject[key].AsArray, replace);
                    } else if (replace) {
                        baseObject[key] = newObject[key];
                    }
                } else {
                    baseObject[key] = newObject[key];
                }
            }
            return baseObject;
        }

        public static JSONArray Merge(this JSONArray baseArray, JSONArray newArray, bool replace = true) {
            for (int i = 0; i < newArray.Count; i++) {
                if (baseArray[i].IsObject && newArray[i].IsObject) {
                    baseArray[i] = baseArray[i].AsObject.Merge(newArray[i].AsObject, replace);
                } else if (replace) {
                    baseArray[i] = newArray[i];
                } else {
                    baseArray.Add(newArray[i]);
                }
            }
            return baseArray;
        }

        public static JSON ConvertToJSON(this Texture2D texture) {
            byte[] bytes = texture.EncodeToPNG();
            string textureB64String = System.Convert.ToBase64String(bytes);
            return new JSON {
                { "width", texture.width },
                { "height", texture.height },
                { "texture", textureB64String }
            };
        }

        public static JSON ConvertToJSON<T>(this Dictionary<string, T> dictionary) where T : JSONNode {
            JSON json = new JSON();
            foreach (var pair in dictionary) json.Add(pair.Key, pair.Value);
            return json;
        }

        public static JSON ConvertToJSON<T>(this Dictionary<string, List<T>> dictionary) where T : JSONNode {
            JSON json = new JSON();
            foreach (var pair in dictionary) json.Add(pair.Key, pair.Value.SetIntoJSONArray());
            return json;
        }

        public static JSON ConvertToJSON(this Dictionary<string, string> dictionary) {
            JSON json = new JSON();
            foreach (var pair in dictionary) json.Add(pair.Key, pair.Value);
            return json;
        }

        public static Texture2D ConvertToTexture2D(this JSON json) {
            int width = json["width"].AsInt;
            int height = json["height"].AsInt;
            string textureB64String = json["texture"].AsString;
            byte[] bytes = System.Convert.FromBase64String(textureB64String);

            Texture2D texture2D = new Texture2D(width, height);
            return texture2D.LoadImage(bytes) ? texture2D : null;
        }

        /// <summary>
        /// Convert a List of Objects (that inherit from JSONBasedClass) into a JSONArray
        /// </summary>
        public static JSONArray ConvertIntoJSONArray<T>(this IEnumerable<T> list) where T : JSONBasedClass {
            JSONArray array = new JSONArray();
            if (list == null) return array;
            foreach (T obj in list) {
                if (obj == null) continue;
                array.Add(obj.ToJSONSecure());
            }
            return array;
        }

        /// <summary>
        /// Put a List of nodes (that inherit from JSONNode) into a JSONArray
        /// </summary>
        public static JSONArray SetIntoJSONArray<T>(this IEnumerable<T> list) where T : JSONNode {
            if (list == null) return null;
            JSONArray array = new JSONArray();
            foreach (T value in list) {
                array.Add(value);
            }
            return array;
        }
        
        /// <summary>
        /// Convert a JSONArray into a List of T Object (that inherit from JSONBasedClass)
        /// </summary>
        public static List<T> ConvertIntoList<T>(this JSONArray array) where T : JSONBasedClass, new() {
            List<T> list = new List<T>();
            if (array == null) return null;
            for (int i = 0; i < array.Count; i++) {
                T obj = array[i].AsObject.ConvertInto<T>();
                if (obj == null) continue;
                array[i] = obj;
                list.Add(obj);
            }
            return list;
        }

        /// <summary>
        /// Convert a JSONArray into a List of T Object (that inherit from JSONBasedClass)
        /// </summary>
        public static List<T> SetIntoList<T>(this JSONArray array) where T : JSONBasedClass {
            List<T> list = new List<T>();
            foreach (JSONNode node in array.Children) {
                T obj = node as T;
                if (obj == null) continue;
                list.Add(obj);
            }
            return list;
        }

        /// <summary>
        /// Convert a JSON into an instance of the T object (that inherits from JSONBasedClass)
        /// <para>It will use ''T'' default constructor to create the instance</para>
        /// </summary>
        public static T ConvertInto<T>(this JSONObject json, string id = null) where T: JSONBasedClass, new() {
            T target = new T();
            if (json != null) target.Init(json, id);
            return target;
        }

        /// <summary>
        /// Convert an instance of the type inheriting of JSONBasedClass to a JSON object to use Json Utility.
        /// <para>Return a blank JSON if the provided object is null</para>
        /// </summary>
        public static JSONObject ToJSONSecure<T>(this T obj) where T : JSONBasedClass {
            return obj == null ? new JSONObject() : obj.ToJSON();
        }

        /// <summary>
        /// Convert a JSON into a Dictionary of T Object (that inherit from JSONBasedClass) with the JSON key as the dictionary key
        /// <para>It will use ''T'' default constructor to create the instances</para>
        /// </summary>
        public static Dictionary<string, T> ConvertIntoDictionary<T>(this JSONObject jsonObject) where T : JSONBasedClass, new() {
            Dictionary<string, T> dict = new Dictionary<string, T>();
            foreach (string key in jsonObject.Keys) {
                dict.Add(key, jsonObject[key].AsObject.ConvertInto<T>(key));
            }
            return dict;
        }

        /// <summary>
        /// Put the nodes of a JSON that are of type T (inheriting from JSONNode) into a Dictionary with the JSON key as the dictionary key
        /// </summary>
        public static Dictionary<string, T> SetIntoDictionary<T>(this JSONObject jsonObject) where T : JSONNode {
            Dictionary<string, T> dict = new Dictionary<string, T>();
            foreach (string key in jsonObject.Keys) {
                T node = jsonObject[key] as T;
                if (node == null) continue;
                dict.Add(key, node);;
            }
            return dict;
        }

        /// <summary>
        /// Convert a JSONObject into a dictionary that has the JSON keys as keys, and for value a list of T Objects (which inherit from JSONBasedClass) built from the array found at that key
        /// <para>It will use ''T'' default constructor to create the instances</para>
        /// </summary>
        public static Dictionary<string, List<T>> ConvertIntoListedDictionary<T>(this JSONObject jsonObject) where T : JSONBasedClass, new() {
            Dictionary<string, List<T>> dictionary = new Dictionary<string, List<T>>();
            foreach (string key in jsonObject.Keys) {
                List<T> list = new List<T>();
                if (!jsonObject[key].IsArray) continue;
                foreach (JSONNode node in jsonObject[key].AsArray.Children) {
                    list.Add(node.AsObject.ConvertInto<T>());
                }
                if (list.Count == 0) continue;
                dictionary.Add(key, list);
            }
            return dictionary;
        }

        /// <summary>
        /// Convert a JSONObject into a dictionary that has the JSON keys as keys, and for value a list of the T nodes (which inherit from JSONNode) found in the array at that key
        /// </summary>
        public static Dictionary<string, List<T>> SetIntoListedDictionary<T>(this JSONObject jsonObject) where T : JSONNode {
            Dictionary<string, List<T>> dictionary = new Dictionary<string, List<T>>();
            foreach (string key in jsonObject.Keys) {
                List<T> list = new List<T>();
                if (!jsonObject[key].IsArray) continue;
                foreach (JSONNode node in jsonObject[key].AsArray.Children) {
                    T obj = node as T;
                    if (obj == null) continue;
                    list.Add(obj);
                }
                if (list.Count == 0) continue;
                dictionary.Add(key, list);
            }
            return dictionary;
        }
	}
}
