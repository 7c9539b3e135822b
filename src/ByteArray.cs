/*
 * Collects bytes written one at a time into a memory stream and returns them all as one array.
 */
using System.IO;

public class ByteArray
{
    private MemoryStream stream;
    private BinaryWriter writer;

    public ByteArray()
    {
        stream = new MemoryStream();
        writer = new BinaryWriter(stream);
    }

    public void writeByte(byte value)
    {
        writer.Write(value);
    }

    public byte[] GetAllBytes()
    {
        byte[] returnStream = new byte[stream.Length];

        // The writer leaves the position at the end, so reading without rewinding would copy
        // nothing.
        stream.Position = 0;
        stream.Read(returnStream, 0, returnStream.Length);

        return returnStream;
    }
}
