/*
 * Parses a tab-separated limit file into a TestSequence. A header line beginning with "Test" opens
 * the sequence, and each "TEST_" line creates a test through createTest, together with its block
 * limits. The lines that follow add named result limits to that test until the next "TEST_" line.
 * A test is added to the sequence only when the next test starts or the input ends, and any
 * malformed line aborts the whole import with a FileReaderException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Quanorix.API.Test;
using System.Linq.Expressions;
using System.Globalization;

namespace Quanorix.API.FileImport
{
    public class LimitFileReader:FileReader<TestSequence>
    {

        /// <summary>
        /// Returns null only for input with no lines; any other content without a "Test" header
        /// throws.
        /// </summary>
        protected override TestSequence fromStreamReader(StreamReader reader, int chipid)
        {
            TestSequence seq = null;
            Test.Test test = null;

            while (!reader.EndOfStream)
            {
                var readline = reader.ReadLine();
                var lineSplitted = readline.Split( new char[] { '\t' });

                // At the beginning of the line above, 'Test' can be read
                if (readline.StartsWith("Test"))
                {
                    // The prefix check is case-sensitive, so "TEST_" lines never reach this
                    // branch.
                    seq = new TestSequence();

                }
                else if (readline.StartsWith("TEST_"))
                {
                    if (seq == null)
                        throw new FileReaderException("Missing or incorrect header in LimitFile. Aborting import.");
                    // The previous test is complete once the next one begins, so it is stored now;
                    // the last test is stored after the loop.
                    if (test != null)
                        seq.Tests.Add(test);

                    // "TEST_Supply" gives the name "Supply".
                    var testName = lineSplitted[0].Remove(0, "TEST_".Length);

                    // Without a second column the conditions stay null, and createTest passes null
                    // on to SetConditions.
                    string[] conditions = null;
                    if(lineSplitted.Length>1)
                         conditions = lineSplitted[1].Split(new char[] { ',' });

                    var t = createTest(testName, conditions);

                    var block = new Limit();
                    // Any failure in this block, including a line with fewer than four columns, is
                    // reported as limits not in double format.
                    try
                    {

                        // The invariant culture with NumberStyles.Any means "0.5" and "1e-3" parse
                        // the same on every machine, and "1,000" is read as one thousand.
                        block.Minimum = Double.Parse(lineSplitted[2], NumberStyles.Any, CultureInfo.InvariantCulture);
                        block.Maximum = Double.Parse(lineSplitted[3], NumberStyles.Any, CultureInfo.InvariantCulture);

                        // Block limits sit under Test.BLOCK_KEY, while the result limits below are
                        // keyed by the name in column 0.
                        t.Limits.Add(Test.Test.BLOCK_KEY, block);

                    }
                    catch
                    {
                        throw new FileReaderException("TestBlock " + testName + " limits are not in the double format. \nLine: " + readline);
                    }

                    test = t;




                }
                else if (readline!=null)
                {
                    // Result limit lines need an open test. A blank line also reaches this branch
                    // and always ends in a FileReaderException, from this check or a later one.
                    if (test == null)
                        throw new FileReaderException("Missing or incorrect start of Test in LimitFile. Start TEST_xx first with block limits. Add additonal results thereafter. Aborting import.");
                    // A NonExecutableTest accepts any result name, because its name list is not
                    // consulted.
                    if((!test.AvailableTestResultNames.Contains(lineSplitted[0]) && !(test is NonExecutableTest)))
                        throw new FileReaderException("Incorrect limit for test " + test.Name + ". Limit must be one of the available limits for this test. Aborting import.");

                    // Six columns are needed: name, column 1 (not read), minimum, maximum, unit
                    // and an integer block value.
                    if (lineSplitted.Length > 5)
                    {
                        var limit = new Limit();
                        try
                        {
                            limit.Minimum = Double.Parse(lineSplitted[2], NumberStyles.Any, CultureInfo.InvariantCulture);
                            limit.Maximum = Double.Parse(lineSplitted[3], NumberStyles.Any, CultureInfo.InvariantCulture);
                        }
                        catch
                        {
                            throw new FileReaderException("Test " + lineSplitted[0] + " limits are not in the double format. \nLine: " + readline);
                        }


                        limit.Unit = lineSplitted[4];

                        int blockValue;
                        // "3" parses, while "3.0" or an empty column aborts the import.
                        if (Int32.TryParse(lineSplitted[5],out blockValue))
                        {
                            limit.BlockValue = blockValue;
                        }
                        else
                        {
                            throw new FileReaderException("Test " + lineSplitted[0] + " has a block value that is not an integer. \nLine: " + readline);
                        }



                        test.Limits.Add(lineSplitted[0], limit);
                    }
                    else
                    {
                        throw new FileReaderException("Invalid line found in limit file: \n" + readline);
                    }
                }
            }

            // Adds the test opened by the last "TEST_" line, which no later line has stored.
            if (test != null)
                seq.Tests.Add(test);

            return seq;
        }

        /// <summary>
        /// Maps a test name to a class name and finds that type among the loaded assemblies. It
        /// then creates the test with its parameterless constructor, names it "BLOCK_" plus the
        /// test name, and passes it the conditions. Unknown names fall back to NonExecutableTest,
        /// except in PanelTestSW mode, where they abort the import.
        /// </summary>
        private Test.Test createTest(string testName, string[] conditions)
        {

            String testClassName = string.Empty;

            // Add tests of PanelTestSW here.
            try
            {
                // The flag picks one of two name tables, and the same name, such as "Supply", maps
                // to a different class in each.
                if (Definitions.GlobalDefinitions.IsPanelTestSW)
                {
                    // VEGATest, for PanelTestSW
                    switch (testName)
                    {
                        case "Continuity":
                            testClassName = "Quanorix.PanelTestSW.Test.ContinuityTest";
                            break;
                        case "Supply":
                            testClassName = "Quanorix.PanelTestSW.Test.PTSWSupplyTest";
                            break;
                        case "Communication":
                            testClassName = "Quanorix.PanelTestSW.Test.PTSWCommunicationTest";
                            break;
                        case "Frequency":
                            testClassName = "Quanorix.PanelTestSW.Test.FrequencyTest";
                            break;
                        case "Offset":
                            testClassName = "Quanorix.PanelTestSW.Test.OffsetTest";
                            break;
                        case "OTPProgramAndCheck":
                            testClassName = "Quanorix.PanelTestSW.Test.OTPProgramAndCheck";
                            break;
                        default:
                            // This exception is caught below and rewrapped, so the caller sees it
                            // inside the "Could not retrieve information" message.
                            throw new FileReaderException("Test \"" + testName + "\" not implemented or spelled incorrectly.");
                    }
                }
                else
                {   // VEGATest, for SensorTestSW 
                    // Any name other than these two leaves testClassName empty, which leads to
                    // NonExecutableTest.
                    switch (testName)
                    {
                        case "Supply":
                            testClassName = "Quanorix.API.Test.SupplyTest";
                            break;
                        case "Communication":
                            testClassName = "Quanorix.API.Test.CommunicationTest";
                            break;


                    }
                }
            }
            catch (Exception e)
            {
                throw new FileReaderException(String.Format("Could not retrieve information from database for test named \"{0}\". {1}", testName, e));
            }

            Type t = null;

            if (testClassName != String.Empty)
            {
                // The first loaded assembly that defines the full name wins. If the assembly
                // holding the class is not loaded yet, no type is found and NonExecutableTest is
                // used.
                foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
                {
                    t = asm.GetType(testClassName);
                    if (t != null)
                        break;
                }
            }
            

            // when no test type is found use empty test of this application
            if (t == null)
                t = typeof(NonExecutableTest);

            

            if (t != null)
            {
                var concreteTest = Activator.CreateInstance(t) as Test.Test;
                try
                {
                    concreteTest.Name = "BLOCK_" + testName;
                    try
                    {
                        concreteTest.SetConditions(conditions);
                    }
                    catch (FileReaderException e)
                    {
                        // This exception is wrapped twice: the outer handler catches it and adds
                        // its own message around it.
                        throw new FileReaderException(String.Format("Test conditions of test \"{0}\" could not be parsed. File is invalid. {1}", concreteTest, e));
                    }
                }
                catch (Exception e)
                {
                    throw new FileReaderException(String.Format("Test properties of test \"{0}\" could not be parsed. File is invalid. {1}", concreteTest, e));
                }

                return concreteTest;
            }

            throw new FileReaderException("Could not create test instance from FullClassname \"" + testClassName + "\" in database. Database value might be wrong or implementation does not exist (yet).");
        }
    }
}
