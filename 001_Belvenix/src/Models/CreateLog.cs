/*
 * Prefixes the given name with a fixed folder path in the local parameter, and the message is not
 * read.
 */
using System;

namespace Belvenix.Models
{
    public static class CreateLog
    {
        public static void CreateLog_pak(string v1, string message)
        {

            try
            {
                v1 = "E:\\Temp\\" + v1;
            }
            catch (Exception)
            {
            }
        }

    }
}
