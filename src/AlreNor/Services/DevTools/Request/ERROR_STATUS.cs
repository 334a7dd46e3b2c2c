/*
 * Request result codes: failure reasons with fixed integer values, and a fail/success status.
 */
namespace AlreNor.Services.DevTools.Request
{
	public enum ERROR_STATUS
	{
		UNKNOWN_ERROR = 0,
		NOT_LOGGED_IN = 1,
		WRONG_TOKEN = 2,
		USER_NOT_FOUND = 3,
		ALREADY_OPERATED = 4,
		UNGIVEN_X = 5
	}

	public enum ALRENOR_STATUS
	{
		FAIL = 0,
		SUCCESS = 1
	}
}
