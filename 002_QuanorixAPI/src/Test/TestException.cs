/*
 * An exception a test throws to stop its own run, with an optional message.
 */
namespace Quanorix.API.Test
{
    using System;

    public class TestException : Exception
    {
        public TestException()
        {
        }

        public TestException(string msg)
            : base(msg)
        {
        }
    }
}
