/*
 * Wraps one upload for a multipart form, from a texture, a file path or raw bytes. It keeps the
 * bytes, a file name and a MIME type. Every constructor ends in Init. When no MIME type is given,
 * Init infers one from the last dot-separated part of the name. WebRequest.PostRequest reads
 * Bytes, Name and MimeType to add the "file" field.
 */
using System;
using AlreNor.Tools.Extensions;
using UnityEngine;
using Object = System.Object;

namespace AlreNor.Services.DevTools.Request
{
    public class FormFile
    {
        public string Path { get; private set; }
        public byte[] Bytes { get; private set; }
        public string Name { get; private set; }
        public string MimeType { get; private set; }

        public FormFile(Texture2D texture, string name = null) : this(texture.GetBytes(), name)
        {
        }

        public FormFile(string path, string name = null)
        {
            Path = path;
            // Without an explicit name, the text after the last '/' is used, e.g. "dir/icon.png"
            // gives "icon.png".
            name = name ?? path.Split('/').Last();
            // GetBytes returns null when reading fails, so Bytes may be null after this
            // constructor.
            Init(GetBytes(Path), name);
        }

        public FormFile(byte[] bytes, string name, string mimeType = null)
        {
            Init(bytes, name, mimeType);
        }

        public void Init(byte[] bytes, string name, string mimeType = null)
        {
            // Only "png", "json" and "assetbundle" are recognised. For example "icon.png" gives
            // "image/png". A name with no dot, such as "readme", is treated as its own extension,
            // matches nothing and leaves MimeType null.
            if (mimeType == null)
            {
                var extension = name.Split('.');
                var extentionName = extension[extension.Length - 1];

                switch (extentionName)
                {
                    case "png":
                        mimeType = "image/png";
                        break;
                    case "json":
                        mimeType = "text/json";
                        break;
                    case "assetbundle":
                        mimeType = "text";
                        break;
                }
            }

            Bytes = bytes;
            Name = name;
            MimeType = mimeType;
        }


        /// <summary>
        /// Logs any read exception and returns null instead of throwing.
        /// </summary>
        public static byte[] GetBytes(string path)
        {
            byte[] result = null;
            try
            {
                result = System.IO.File.ReadAllBytes(path);
            }
            catch (Exception e)
            {
                Debug.Log(e);
            }

            return result;
        }
    }
}
