using System;

namespace SmartSensor
{
    public static class ExceptionService
    {
        /// <summary>
        /// Writes an error that a page caught to the log, with where it happened when given.
        /// </summary>
        public static void ToLogUnhandledException(Exception exception, string source)
        {
            Console.Error.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {source} {exception}");
        }
    }
}
