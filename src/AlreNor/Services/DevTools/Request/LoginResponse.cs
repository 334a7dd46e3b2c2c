/*
 * Login result that rebuilds an APIResponse from its JSON and adds the "mergeFrom" and "new_user"
 * values from its Data.
 */
using AlreNor.Libs.JSON;

namespace AlreNor.Services.DevTools.Request
{
    public class LoginResponse : APIResponse
    {
        public string MergeFrom { get; private set; }
        public bool IsNewUser { get; private set; }

        public LoginResponse(APIResponse response) : base(response.ToJSON())
        {
            // With no Data, MergeFrom stays null and IsNewUser stays false.
            if (response.Data == null)
                return;
            MergeFrom = response.Data["mergeFrom"];
            IsNewUser = response.Data["new_user"].AsBool;
        }

        public static readonly LoginResponse ValidResponse = new LoginResponse(SuccessResponse);
        public static readonly LoginResponse InvalidResponse = new LoginResponse(FailResponse);
    }
}
