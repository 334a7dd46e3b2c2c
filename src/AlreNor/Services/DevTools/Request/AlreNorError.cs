/*
 * Exception that carries an ERROR_STATUS code, built either from a server error object's "message"
 * and "code" fields or from explicit values.
 */
using System;
using AlreNor.Libs.JSON;

namespace AlreNor.Services.DevTools.Request
{
    public class AlreNorError : Exception
    {
        public ERROR_STATUS Code { get; private set; }

        public AlreNorError(JSONObject json) : base(json["message"])
        {
            Code = (ERROR_STATUS) json["code"].AsInt;
        }

        public AlreNorError(ERROR_STATUS code, string message) : base(message)
        {
            Code = code;
        }
    }
}
