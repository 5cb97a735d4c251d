using System;

namespace EvraVel
{
    /// <summary>
    /// The upload program's start and its one log.
    /// </summary>
    public static class HPProgram
    {
        public enum LogType
        {
            LOG_INFO,
            LOG_ERROR,
            LOG_SUCCESS
        }

        /// <summary>
        /// EvraVel.exe &lt;document&gt; &lt;destination title&gt;: uploads the document with status windows.
        /// </summary>
        [STAThread]
        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: EvraVel.exe <document> <destination title>");
                return 2;
            }
            var odjd = new HPOnDemandJobDelivery(args[0], args[1]);
            HPJobDelivery.DeliverJobWithStatus(odjd);
            return odjd.GetDeliveryStatus() == HPOnDemandJobDelivery.EJobDeliveryStatus.kJobDeliverySuccess ? 0 : 1;
        }

        /// <summary>
        /// Writes one line per call to the standard error stream.
        /// </summary>
        public static void OnDemandLog(LogType type, string source, string message)
        {
            Console.Error.WriteLine("{0:O} {1} {2}: {3}", DateTime.Now, type, source, message);
        }
    }
}
