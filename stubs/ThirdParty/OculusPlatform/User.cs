// Stand-in for the Oculus Platform SDK's Models.User: a user with an ID.
namespace Oculus.Platform.Models
{
    public class User
    {
        public User(ulong id)
        {
            ID = id;
        }

        public ulong ID { get; }
    }
}
