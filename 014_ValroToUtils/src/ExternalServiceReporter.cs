/*
 * Keeps the latest status text sent by another process through a named shared-memory region.
 * Instance() creates one reporter on first call and runs init, which opens the region and starts
 * its reader; each received block becomes lastmessage.
 */
using MemoryMappedFileManager;
using System.Linq;
using System.Text;

namespace ValroTo.Utils
{
    public class ExternalServiceReporter
    {
        private MemoryMappedFileCommunicator m_communicator;
        static private ExternalServiceReporter instance;
        /// <summary>
        /// Holds "No Status" until the first block arrives, then each block replaces it whole,
        /// decoded as UTF-8.
        /// </summary>
        public string lastmessage="No Status";
        public static ExternalServiceReporter Instance()
        {
            if (instance == null)
            {
                instance = new ExternalServiceReporter();
                instance.init();
            }
            return instance;
            


        }
        void init()
        {
            m_communicator = new MemoryMappedFileCommunicator("MemoryMappedShare", 4 * 1024);

            // We want to read data from the first byte until the 2000th byte
            m_communicator.ReadPosition = 0;
            m_communicator.WritePosition = 2000;

            // Setup an event handler to process the received data
            m_communicator.DataReceived += communicator_DataReceived;

            // Start the reader
            m_communicator.StartReader();
        }

        private void communicator_DataReceived(object sender, MemoryMappedDataReceivedEventArgs e)
        {
            string message = System.Text.Encoding.UTF8.GetString(e.Data);
            lastmessage = message;
        }

        /// <summary>
        /// Only Instance() calls init, so a reporter built here never receives data.
        /// </summary>
        public ExternalServiceReporter()
        {
        }
    }
}
