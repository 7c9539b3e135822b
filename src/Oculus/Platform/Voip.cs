/*
 * Voice contracts: a microphone starts, stops and returns float samples from Update, and a PCM
 * source fills a caller's float buffer and takes a sender id.
 */
namespace Oculus.Platform
{
    public interface IMicrophone
    {
        void Start();

        void Stop();

        float[] Update();
    }

    public interface IVoipPCMSource
    {
        int GetPCM(float[] dest, int length);

        void SetSenderID(ulong senderID);

        void Update();

        int PeekSizeElements();
    }
}
