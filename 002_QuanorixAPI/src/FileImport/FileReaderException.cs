/*
 * Exception the file readers throw when input cannot be parsed.
 */
using System;

namespace Quanorix.API.FileImport
{
    public class FileReaderException:Exception
    {

        public FileReaderException(String msg):base(msg)
        {

        }
    }
}
