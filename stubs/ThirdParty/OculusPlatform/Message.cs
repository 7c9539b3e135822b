// Stand-in for the Oculus Platform SDK's Message<T>: the answer to a request, carrying its Data.
namespace Oculus.Platform
{
    public class Message<T>
    {
        public delegate void Callback(Message<T> message);

        public Message(T data)
        {
            Data = data;
        }

        public T Data { get; }
    }
}
