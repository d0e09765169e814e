/*
 * A Test that can sit in a sequence but cannot run: Prepare, execSpezialized and Finish all throw
 * InvalidOperationException. Through Test.Execute, Prepare's throw is caught and logged, and the
 * protocol is marked as out of limits and as having thrown.
 */
using System;
using Quanorix.API.Hardware;

namespace Quanorix.API.Test
{
    public class NonExecutableTest : Test
    {
        public NonExecutableTest() 
            : base("NonExec")
        {
        }

        protected override void execSpezialized(TestProtocol protocol)
        {
            throw new InvalidOperationException("This test cannot be executed.");
        }

        public override void Prepare(TestProtocol p)
        {
            throw new InvalidOperationException("This test cannot be executed.");
        }

        public override void Finish()
        {
            throw new InvalidOperationException("This test cannot be executed.");
        }
    }
}
