/*
 * Prefixes the given name with a fixed folder path in the local parameter, and the message is not
 * read.
 */
using System;

namespace Belvenix.Models
{
    public static class CreateLog
    {
        public static void CreateLog_pak(string fileName, string message)
        {

            try
            {
                fileName = "E:\\Temp\\" + fileName;
            }
            catch (Exception)
            {
            }
        }

    }
}
