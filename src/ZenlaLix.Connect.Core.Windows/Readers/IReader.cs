/*
 * Common shape of the serial and file readers: ReadStreamAsync fills DeviceStream.
 */
using System.IO;
using System.Threading;

namespace ZenlaLix.Connect.Core.Windows.Readers
{
    public interface IReader
    {
        MemoryStream DeviceStream { get; }

        void ReadStreamAsync(CancellationToken cancellationToken = default(CancellationToken));
    }
}
