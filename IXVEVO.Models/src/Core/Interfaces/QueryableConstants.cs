/*
 * Groups four string values under static fields so callers share one spelling of each key.
 */
namespace IXVEVO.Models.Core.Interfaces
{
    public static class QueryableConstants
    {
        public static string PRINT_QUEUE_NAME = "PrintQueueName";
        public static string IS_STATIC = "IsStatice";
        public static string IS_DEFAULT = "IsDefault";
        public static string PRINT_DRIVER_NAME = "PrintDriverName";
    }
}
