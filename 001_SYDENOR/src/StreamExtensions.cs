/*
 * Copies source into destination in bufferLength-byte chunks, 512 by default, until Read returns
 * 0; neither stream is closed or rewound.
 */
using System.IO;

namespace SYDENOR
{
    public static class StreamExtensions
    {
        public static void CopyTo(this Stream source, Stream destination, int bufferLength = 512)
        {
            byte[] buffer = new byte[bufferLength];
            int bytesRead;
            while ((bytesRead = source.Read(buffer, 0, buffer.Length)) > 0)
            {
                destination.Write(buffer, 0, bytesRead);
            }
        }
    }
}
