/*
 * Supplies device data from a saved file instead of a live port, loading the whole file into
 * memory and leaving DeviceStream at its start.
 */
using ZenlaLix.Connect.Core.Interfaces;
using ZenlaLix.Connect.Core.Windows.Helpers;

using System.IO;
using System.Threading;

namespace ZenlaLix.Connect.Core.Windows.Readers
{
    public class FileReader : IReader
    {
        private IDevice device;
        private string file;
        private MemoryStream deviceStream;
        public MemoryStream DeviceStream => deviceStream;

        public FileReader(IDevice device, string file)
        {
            this.device = device;
            this.file = file;
        }

        /// <summary>
        /// The cancellation token is not checked, and DeviceStream stays null until this runs.
        /// </summary>
        public void ReadStreamAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            // read source file data
            deviceStream = new MemoryStream(StreamHelper.ReadSource(file));

            if (deviceStream != null)
            {
                // reset stream
                deviceStream.Position = 0;
            }
        }
    }
}
