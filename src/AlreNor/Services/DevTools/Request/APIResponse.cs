/*
 * Wraps a server reply as a status code, an optional data object and a list of errors, parsed from
 * JSON and written back to it. Shared success and fail instances are built once in the static
 * constructor.
 */
using System.Collections.Generic;
using System.Text;
using AlreNor.Libs.JSON;

namespace AlreNor.Services.DevTools.Request
{
	public class APIResponse : JSONBasedClass
	{
		/// <summary>
		/// Built from SuccessResponse's JSON, which C# makes safe because the static constructor
		/// always runs before any instance constructor.
		/// </summary>
		public APIResponse() : this(SuccessResponse.ToJSON())
		{
		}

		/// <summary>
		/// Errors must exist before Init, because Init appends to it.
		/// </summary>
		public APIResponse(JSONObject json)
		{
			Errors = new List<AlreNorError>();
			Init(json);
		}

		public ALRENOR_STATUS Status { get; private set; }
		public JSONObject Data { get; private set; }
		public List<AlreNorError> Errors { get; private set; }
		public bool IsSuccess => Status == ALRENOR_STATUS.SUCCESS;

		public override string ToString()
		{
			var output = new StringBuilder();
			output.Append("Status : ").Append(Status.ToString()).Append("\n");
			if (Data != null) output.Append("Data : ").Append(Data.ToString()).Append("\n");
			if(Errors.Count > 0) output.Append("Errors : [");
			foreach (var error in Errors)
			{
				output.Append("\tCode : ").Append(error.Code).Append("\n")
					.Append("\tMessage : ").Append(error.Message).Append("\n");
			}
			if(Errors.Count > 0) output.Append("]");
			
			return output.ToString();
		}


		public override void Init(JSONObject json)
		{
			// The integer status is cast straight to the enum, and Data stays null when the key is
			// absent.
			Status = (ALRENOR_STATUS) json["status"].AsInt;
			Data = json["data"].AsObject;

			var errorsJSON = json["errors"].AsArray;
			if (errorsJSON != null)
			{
				foreach (JSONNode error in errorsJSON)
				{
					Errors.Add(new AlreNorError((JSONObject) error));
				}
			}
		}

		public override JSONObject ToJSON()
		{
			// Errors is always written as an array, empty when there are none.
			var errors = new JSONArray();
			foreach (var error in Errors)
			{
				JSONObject errorObject = new JSONObject();
				errorObject.Add("code", (int)error.Code);
				errorObject.Add("message", error.Message);
				errors.Add(errorObject);
			}

			var json = new JSONObject();
			json.Add("data", Data);
			json.Add("status", (int) Status);
			json.Add("errors", errors);
			return json;
		}

		public static readonly APIResponse SuccessResponse;

		public static readonly APIResponse FailResponse;

		/// <summary>
		/// Each instance is built from JSON holding only a status, so both have null Data and an
		/// empty error list.
		/// </summary>
		static APIResponse()
		{
			var json = new JSONObject();
			json.Add("status", (int)ALRENOR_STATUS.SUCCESS);
			SuccessResponse = new APIResponse(json);

			json = new JSONObject();
			json.Add("status", (int)ALRENOR_STATUS.FAIL);
			FailResponse = new APIResponse(json);
		}
	}
}
