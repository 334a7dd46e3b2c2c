namespace AlreNor.Libs.JSON
{
	// A JSONBasedClass that keeps the JSON it was given as is.
	public class JSONObjectClass : JSONBasedClass
	{
		public JSONObject Data { get; private set; }

		public override void Init(JSONObject json)
		{
			Data = json;
		}

		public override JSONObject ToJSON()
		{
			return Data;
		}
	}
}
