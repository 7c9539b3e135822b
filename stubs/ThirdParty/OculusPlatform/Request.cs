// Stand-in for the Oculus Platform SDK's Request<T>: its answer is already there, so OnComplete runs the callback at once.
namespace Oculus.Platform
{
    public class Request<T>
    {
        private readonly Message<T> message;

        public Request(Message<T> message)
        {
            this.message = message;
        }

        public Request<T> OnComplete(Message<T>.Callback callback)
        {
            if (callback != null)
                callback(message);
            return this;
        }
    }
}
