using System;
using System.IO;
using System.Text;

namespace DorreTor.Module
{
    /// <summary>
    /// Strings over a stream (the named pipe of PipeClient): each one is its UTF-8 byte count as
    /// two bytes, high byte first, followed by those bytes.
    /// </summary>
    public class StreamString
    {
        private readonly Stream ioStream;

        public StreamString(Stream ioStream)
        {
            this.ioStream = ioStream;
        }

        public string ReadString()
        {
            int len = this.ioStream.ReadByte() * 256;
            len += this.ioStream.ReadByte();
            var inBuffer = new byte[len];
            int read = 0;
            while (read < len)
            {
                int n = this.ioStream.Read(inBuffer, read, len - read);
                if (n <= 0)
                {
                    break;
                }
                read += n;
            }
            return Encoding.UTF8.GetString(inBuffer, 0, read);
        }

        /// <summary>
        /// Returns the bytes written, the two length bytes included. A string longer than 65535
        /// bytes is cut there.
        /// </summary>
        public int WriteString(string outString)
        {
            byte[] outBuffer = Encoding.UTF8.GetBytes(outString);
            int len = Math.Min(outBuffer.Length, ushort.MaxValue);
            this.ioStream.WriteByte((byte)(len / 256));
            this.ioStream.WriteByte((byte)(len & 255));
            this.ioStream.Write(outBuffer, 0, len);
            this.ioStream.Flush();
            return len + 2;
        }
    }
}
