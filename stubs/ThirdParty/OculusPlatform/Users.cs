// Stand-in for the Oculus Platform SDK's Users: GetLoggedInUser answers at once with a plain stand-in user.
// Stand-in addition: LoggedInUserID, the ID of that user; default from the environment variable OCULUS_USER_ID, else 1.
// Before Core.Initialize the answer's Data is null (the real SDK refuses requests then).
using System;
using System.Globalization;
using Oculus.Platform.Models;

namespace Oculus.Platform
{
    public static class Users
    {
        public static ulong LoggedInUserID { get; set; } = DefaultUserId();

        public static Request<User> GetLoggedInUser()
        {
            var user = Core.IsInitialized ? new User(LoggedInUserID) : null;
            return new Request<User>(new Message<User>(user));
        }

        private static ulong DefaultUserId()
        {
            ulong id;
            var text = Environment.GetEnvironmentVariable("OCULUS_USER_ID");
            return text != null && ulong.TryParse(text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out id) ? id : 1UL;
        }
    }
}
