/*
 * Copies a device stream into a new memory stream one byte at a time until end of stream or
 * cancellation, raising the optional progress event on the first byte and at each multiple of 100
 * bytes.
 */
using System;
using System.IO;
using System.Threading;
using ZenlaLix.Connect.Core.Interfaces;

namespace ZenlaLix.Connect.Core.Devices
{
    public class BaseReader
    {
        public MemoryStream ReadStream(Stream deviceStream, CancellationToken cancellationToken = default, EventHandler<StreamReadProgressEventArgs> streamReadProgressEvent = null)
        {
            var memory = new MemoryStream();
            bool started = false;
            while (!cancellationToken.IsCancellationRequested)
            {
                try
                {
                    int value = deviceStream.ReadByte();
                    if (value < 0)
                        break;
                    byte data = Convert.ToByte(value);
                    memory.WriteByte(data);

                    // Position equals the number of bytes copied, so reports fire at 1, 100, 200
                    // and so on; the first report also sets started.
                    if (memory.Position % 100 == 0 || !started)
                    {
                        streamReadProgressEvent?.Invoke(this, new StreamReadProgressEventArgs
                        {
                            currentCount = memory.Position,
                            unit = "Byte",
                        });

                        if(!started)
                        {
                            started = true;
                        }
                    }
                }
                catch (System.IO.IOException)
                {
                    // Read failures and a disposed stream discard the partial data and return
                    // null, so callers must handle null.
                    return null;
                }
                catch (ObjectDisposedException)
                {
                    return null;
                }
                catch (TimeoutException)
                {
                    // A timeout before any byte has arrived keeps waiting; once data has arrived,
                    // a timeout ends the read.
                    if(started)
                    {
                        break;
                    }                   
                }
            }

            // Position is left at the end, so callers must rewind before reading.
            return memory;
        }
    }
}
