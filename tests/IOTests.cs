using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Xsl;
using galverex.DataProtection;
using galverex.IO;
using galverex.IO.DataSets;
using galverex.IO.FileSystem;
using galverex.IO.Resources;
using galverex.IO.Stream;
using galverex.IO.Xml;
using galverex.Log;
using galverex.Log.Writer;
using galverex.LogInManagement;
using galverex.Serialization.ParameterNodes;
using galverex.Translator;
using Xunit;
using GXmlDocument = galverex.IO.Xml.XmlDocument;
using GXmlElement = galverex.IO.Xml.XmlElement;

namespace ProofsAndAlgorithms.Tests
{
    public class IOTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "iotests-" + Guid.NewGuid().ToString("N"));
        private static readonly string DataDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "io");

        public IOTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            try { Directory.Delete(_dir, true); } catch (IOException) { }
        }

        private string Tmp(params string[] parts) => Path.Combine(new[] { _dir }.Concat(parts).ToArray());

        /// <summary>
        /// Sends one object from the writer to the reader over a loopback TCP connection.
        /// </summary>
        private static T SendOverLoopback<T>(Func<System.IO.Stream, AsyncObjectStreamWriter<T>> writerFor, AsyncObjectStreamReader<T> reader, T obj)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                using (var client = new TcpClient())
                {
                    client.Connect(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
                    using (var server = listener.AcceptTcpClient())
                    {
                        var received = new BlockingCollection<T>();
                        reader.ObjectReceived += (s, e) => received.Add(e.Value);
                        reader.Init(server.GetStream(), 1024);
                        reader.Start();
                        using (var writer = writerFor(client.GetStream()))
                        {
                            writer.Push(obj);
                            Assert.True(received.TryTake(out var got, 5000), "no " + typeof(T).Name + " arrived");
                            // The reader's thread blocks in Read until the peer closes.
                            client.Close();
                            reader.Dispose();
                            return got;
                        }
                    }
                }
            }
            finally
            {
                listener.Stop();
            }
        }

        // Objects pushed into each writer variant arrive whole through the matching reader.
        [Fact]
        public void StreamWritersAndReaders_DeliverObjectsOverLoopbackSocket()
        {
            Assert.Equal("hello|", SendOverLoopback(s => new AsyncStringStreamWriter(s, 4), new AsyncStringStreamReader { Eol = "|" }, "hello|"));
            Assert.Equal("line one\r\n", SendOverLoopback(s => new AsyncStringStreamWriter(s, 4), new AsyncNewLineStringStreamReader(), "line one\r\n"));
            Assert.Equal(new byte[] { 1, 2, 3, 0x0D, 0x0A }, SendOverLoopback(s => new AsyncBinaryStreamWriter(s, 2), new AsyncBinaryStreamReader(), new byte[] { 1, 2, 3, 0x0D, 0x0A }));

            var node = new ParameterNode("Probe", false) { { "Text", "über" } };
            var coll = SendOverLoopback(s => new AsyncNodeCollectionStreamWriter(s, 16), new AsyncNodeCollectionStreamReader(), new ParameterNodeCollection(node));
            Assert.Equal("Probe", coll[0].Name);
            Assert.Equal("über", coll[0].GetValue<string>("Text"));
        }

        // A logger writes to an XML file that its stylesheet renders, and to a callback.
        [Fact]
        public void Logger_WritesXmlFileWithStylesheetAndCallback()
        {
            var xmlWriter = new XmlLogItemWriter(_dir, 10000, "pressure");
            var items = new BlockingCollection<LogItem>();
            var callback = new CallbackLogItemWriter(items.Add);
            Logger.LogItemWriters.Add(xmlWriter);
            Logger.LogItemWriters.Add(callback);
            try
            {
                Logger.Open();
                new Logger("Pressure") { Suffix = "unit" }.Warning("pressure <high> & rising \U0001F600");
                Logger.Close();
            }
            finally
            {
                Logger.LogItemWriters.Remove(xmlWriter);
                Logger.LogItemWriters.Remove(callback);
            }

            Assert.True(items.TryTake(out var item, 1000));
            Assert.Equal("Pressure", item.Prefix);
            Assert.Equal(LogLevel._4_Warning, item.LogLevel);

            var logFile = xmlWriter.LogFiles.Single();
            var xml = new System.Xml.XmlDocument();
            xml.Load(logFile);
            var msg = (System.Xml.XmlElement)xml.SelectSingleNode("/XMLLog/msg");
            Assert.Equal("W", msg.GetAttribute("level"));
            Assert.Equal("unit", msg.GetAttribute("suffix"));
            Assert.Contains("pressure", msg.InnerText);
            Assert.Contains("\U0001F600", msg.InnerText);

            var xsl = new XslCompiledTransform();
            xsl.Load(Path.Combine(Path.GetDirectoryName(logFile), "xmllog.xsl"));
            var html = new StringWriter();
            xsl.Transform(logFile, null, html);
            Assert.Contains("<td>Pressure</td>", html.ToString());
            Assert.Contains("pressure", html.ToString());

            // The folder of the same month a year ago is archived; too few values are refused.
            var lastYear = DateTime.Now.AddYears(-1);
            Directory.CreateDirectory(Tmp(lastYear.ToString("yyMMdd")));
            xmlWriter.ArchiveOldLogs(new Logger("Pressure"), _dir + Path.DirectorySeparatorChar);
            Assert.True(Directory.Exists(Tmp("Archive_" + lastYear.ToString("yyMM"), lastYear.ToString("yyMMdd"))));
            Assert.Throws<ArgumentException>(() => new BufferedDataLogger("pressure", Tmp("pressure.csv"), 4, "a", "b").Add(1.0));

            // A row keeps the time it was added, also when the file is written later.
            using (var slow = new SlowDataLogger(Tmp("slow.csv")))
            {
                slow.Add(1.0);
                slow.Add(2.0);
            }
            var lastRow = File.ReadAllLines(Tmp("slow.csv")).Last().Split('\t');
            Assert.True(double.Parse(lastRow[0]) < 0.25, lastRow[0]);
        }

        private sealed class SlowDataLogger : BufferedDataLogger
        {
            public SlowDataLogger(string file) : base("slow", file, 4, true, "v") { }

            protected override void AddToStream(StreamWriter writer, DataLogItem item)
            {
                System.Threading.Thread.Sleep(300);
                base.AddToStream(writer, item);
            }
        }

        // AES (password) and DPAPI protectors round-trip; another key or entropy fails.
        [Fact]
        public void DataProtectors_RoundTripAndRejectWrongKey()
        {
            var aes = new AesDataProtector("correct horse");
            var cipher = aes.ProtectText("Grüße, encoder 42");
            Assert.Equal("Grüße, encoder 42", aes.UnprotectText(cipher));
            Assert.ThrowsAny<CryptographicException>(() => new AesDataProtector("wrong horse").UnprotectText(cipher));

            var data = Encoding.UTF8.GetBytes("calibration table");
            var dpapi = new DataProtectionApiDataProtector(DataProtectionScope.CurrentUser, new byte[] { 1, 2, 3 });
            var protectedData = dpapi.Protect(data);
            Assert.NotEqual(data, protectedData);
            Assert.Equal(data, dpapi.Unprotect(protectedData));
            Assert.ThrowsAny<CryptographicException>(() => new DataProtectionApiDataProtector(DataProtectionScope.CurrentUser, new byte[] { 9 }).Unprotect(protectedData));
        }

        private static void WriteListRead(IFileSystem fs, string root)
        {
            fs.CreateDirectory(Path.Combine(root, "sub"));
            fs.FileWriteAllText(Path.Combine(root, "sub", "a.txt"), "alpha");
            fs.FileWriteAllText(Path.Combine(root, "sub", "b.txt"), "beta");
            fs.FileWriteAllText(Path.Combine(root, "sub", "b.txt"), "gamma");

            var names = fs.EnumerateFileSystemEntries(Path.Combine(root, "sub"), "*.txt").Select(Path.GetFileName).OrderBy(x => x);
            Assert.Equal(new[] { "a.txt", "b.txt" }, names);
            Assert.Equal("alpha", fs.FileReadAllText(Path.Combine(root, "sub", "a.txt")));
            Assert.Equal("gamma", fs.FileReadAllText(Path.Combine(root, "sub", "b.txt")));
        }

        // The same write, list and read calls work on disk, in a sandbox and in a zip archive.
        [Fact]
        public void FileSystems_WriteListAndReadFiles()
        {
            WriteListRead(PhysicalFileSystem.Instance, Tmp("physical"));

            var sandbox = new SandboxFileSystem(Tmp("sandbox"));
            WriteListRead(sandbox, string.Empty);
            Assert.True(File.Exists(Tmp("sandbox", "sub", "a.txt")));

            var zip = new ZipFileSystem(Tmp("files.zip"));
            WriteListRead(zip, string.Empty);
            using (var archive = new ICSharpCode.SharpZipLib.Zip.ZipFile(Tmp("files.zip")))
                Assert.NotNull(archive.GetEntry("sub/b.txt"));
        }

        // Relative paths between folders, and numbered file names that skip existing ones.
        [Fact]
        public void PathHandlingAndFileNameGenerator_GiveRelativePathsAndNextNumber()
        {
            Assert.Equal(Path.Combine("..", "c", "d"), PathHandling.GetRelativePath(Tmp("a", "b"), Tmp("a", "c", "d")));
            Assert.Equal(Tmp("a", "c", "d"), PathHandling.GetFullPath(Tmp("a", "b"), Path.Combine("..", "c", "d")));
            Assert.Equal("c", PathHandling.GetRelativePath(Tmp("a", "b"), Tmp("a", "b", "c") + Path.DirectorySeparatorChar));

            File.WriteAllText(Tmp("run0001.csv"), "");
            File.WriteAllText(Tmp("run0003.csv"), "");
            Assert.Equal(Tmp("run0004.csv"), FileNameGenerator.CreateFilename(_dir, "run{0:0000}.csv"));
            Assert.Equal(Tmp("run0005.csv"), new FileNameGenerator(Tmp("run{0:0000}.csv")).CreateFilename());
            Assert.Equal(Tmp("log01.txt"), FileNameGenerator.CreateFilename(_dir, "log.txt", 2));
            // Callers on several threads each get their own number.
            var names = new ConcurrentBag<string>();
            Parallel.For(0, 200, _ => names.Add(FileNameGenerator.CreateFilename(_dir, "par{0:0000}.csv")));
            Assert.Equal(200, names.Distinct().Count());
        }

        [Serializable]
        private class Sample : ICustomXml
        {
            public string Name = string.Empty;
            public int Count;
            public double Gain;

            public void SerializeCustomXML(GXmlElement node)
            {
                using (var tag = node.Tag("Sample"))
                {
                    tag.Attribute("Count", ref Count);
                    using (var name = tag.Tag("Name"))
                        name.Content(ref Name);
                    using (var gain = tag.Tag("Gain"))
                        gain.Content(ref Gain);
                }
            }
        }

        // An ICustomXml object is written to XML and read back through the same method.
        [Fact]
        public void CustomXml_ObjectToXmlAndBack()
        {
            var xml = new Sample { Name = "a < b", Count = 7, Gain = 1.25 }.ToXmlString();
            Assert.Contains("Count=\"7\"", xml);

            var back = new Sample();
            using (var reader = XmlReader.Create(new StringReader(xml)))
            using (var doc = new GXmlDocument(reader))
                back.SerializeCustomXML(doc);

            Assert.Equal("a < b", back.Name);
            Assert.Equal(7, back.Count);
            Assert.Equal(1.25, back.Gain);
        }

        // Data set items are stored on disk, swapped out of memory and read back, also by a
        // new data base on the same folder.
        [Fact]
        public void DataSet_ItemStoredReleasedAndReadBack()
        {
            var db = new DataBase(_dir, "db");
            db.AddChild<DataSetInformation>("Run");
            var values = db.AddChild<double[]>("Run/Values");
            values.AddItem("first", new[] { 1.5, 2.5 });
            values.AddItem("second", new[] { 3.5 });
            var loaded = values.Size;
            Assert.True(loaded > 0);

            Assert.True(values.TryReleaseMemory(1, true) > 0);
            Assert.True(values.Size < loaded);
            foreach (var item in values.Items)
                item.FreeMemory();
            Assert.Equal(0, values.Size);
            Assert.Equal(new[] { 1.5, 2.5 }, values.GetValue("first"));
            Assert.Same(values, db["Run/Values"]);
            var samples = db.AddChild<Sample>("Run/Samples");
            samples.AddItem("s", new Sample { Count = 2 });
            Assert.Equal(2, samples.GetValue("s").Count);

            var reopened = new DataBase(_dir, "db");
            reopened.AddChild<DataSetInformation>("Run");
            var stored = reopened.AddChild<double[]>("Run/Values");
            Assert.Equal(new[] { "first", "second" }, stored.OrderBy(k => k));
            Assert.Equal(new[] { 3.5 }, stored.GetValue("second"));
        }

        // A resource is written when missing or changed, and left alone when unchanged.
        [Fact]
        public void ResourceExtractor_ExtractsOnlyWhenChanged()
        {
            var extractor = new ResourceExtractor(_dir);
            Assert.Single(extractor.ExtractResources(new ResourceExtractInfo(Path.Combine("res", "a.txt"), "one")).Extracted);
            var unchanged = extractor.ExtractResources(new ResourceExtractInfo(Path.Combine("res", "a.txt"), "one"));
            Assert.Empty(unchanged.Extracted);
            Assert.Single(unchanged.Ignored);
            Assert.Single(extractor.ExtractResources(new ResourceExtractInfo(Path.Combine("res", "a.txt"), "two")).Extracted);
            Assert.Equal("two", File.ReadAllText(Tmp("res", "a.txt")));
        }

        // A new user logs in with the right password and is refused with a wrong one.
        [Fact]
        public void LogIns_RightPasswordLogsInWrongOneIsRefused()
        {
            var users = new UsersManager();
            users.AddUser("ann", "pässwort", LogInLevels.ADMIN);
            var logIns = new LogInsManager(users, 4);
            logIns.AddApplication("bench");

            Assert.Throws<UserManagerException>(() => logIns.LogIn("bench", "ann", "wrong", LogInLevels.ADMIN));
            Assert.Equal(LogInLevels.NOT_LOGGED, logIns["bench"].Value);

            logIns.LogIn("bench", "ann", "pässwort", LogInLevels.ADMIN);
            Assert.Equal("ann", logIns["bench"].Key);
            Assert.Equal(LogInLevels.ADMIN, logIns["bench"].Value);
            Assert.Throws<UserManagerException>(() => logIns.LogIn("bench", "ann", "pässwort", LogInLevels.PROGRAMMER));

            users.AddUser("chloé", "pässwörd-3", LogInLevels.ADMIN);
            var readBack = new UsersManager();
            readBack.FromString(users.ToXmlString());
            Assert.True(readBack.IsLogInValid("chloé", "pässwörd-3", LogInLevels.ADMIN));
        }

        // A .dic file translates a key with an argument and a link to another key.
        [Fact]
        public void Translator_DicFileTranslatesKeyWithArgumentAndLink()
        {
            Translator.AddToDictionary(Path.Combine(DataDir, "dic"), "IOTests", Language.English, Language.German);
            Assert.Equal("Hello Bob, see the manual.", "App.Greeting".Translate(Language.English, "Bob"));
            Assert.Equal("Hallo Bob, siehe das Handbuch.", new Translator("App", Language.German)["Greeting", "Bob"]);
        }

        // SandboxFileSystem: relative, rooted, climbing and empty paths all stay under the root.
        [Fact]
        public void Sandbox_KeepsEveryPathUnderItsRoot()
        {
            var sandbox = new SandboxFileSystem(Tmp("box"));
            sandbox.FileWriteAllText(Path.Combine("sub", "x.txt"), "x");
            sandbox.FileWriteAllText(Path.Combine(Path.GetPathRoot(_dir), "abs", "y.txt"), "y");
            sandbox.FileWriteAllText(Path.Combine("..", "..", "z.txt"), "z");

            Assert.True(File.Exists(Tmp("box", "sub", "x.txt")));
            Assert.True(File.Exists(Tmp("box", "abs", "y.txt")));
            Assert.True(File.Exists(Tmp("box", "z.txt")));
            Assert.True(sandbox.DirectoryExists(string.Empty));
            Assert.Equal(new[] { "abs", "sub", "z.txt" }, sandbox.EnumerateFileSystemEntries(string.Empty).OrderBy(x => x));
        }

        // FileStoreExtensions and ZipFileSystem: missing paths are neither files nor folders,
        // zip folders need no entry, searchOption counts, and OpenWrite keeps what it doesn't
        // overwrite, as on disk.
        [Fact]
        public void FileSystems_EntryKindsSearchOptionAndOpenWriteMatchTheDisk()
        {
            var disk = PhysicalFileSystem.Instance;
            Assert.False(disk.IsFilePath(Tmp("missing.txt")));
            Assert.False(disk.IsDirectoryPath(Tmp("missing", "x.txt")));
            Assert.False(disk.IsFilePath(Tmp("missing", "x.txt")));

            var zip = new ZipFileSystem(Tmp("kinds.zip"));
            zip.FileWriteAllText("top.txt", "top");
            zip.FileWriteAllText("sub/deep.txt", "abcdef");
            Assert.True(zip.IsDirectoryPath("sub"));
            Assert.False(zip.IsFilePath("sub"));
            Assert.True(zip.IsFilePath("sub/deep.txt"));
            Assert.False(zip.IsFilePath("nothing.txt"));
            Assert.False(zip.IsDirectoryPath("nothing"));

            Assert.Equal(new[] { "top.txt" }, zip.EnumerateFileSystemEntries("", "*.txt"));
            Assert.Equal(new[] { "sub/deep.txt", "top.txt" }, zip.EnumerateFileSystemEntries("", "*.txt", SearchOption.AllDirectories).OrderBy(x => x));

            disk.FileWriteAllText(Tmp("deep.txt"), "abcdef");
            foreach (var (fs, file) in new (IFileSystem, string)[] { (disk, Tmp("deep.txt")), (zip, "sub/deep.txt") })
            {
                using (var stream = fs.OpenWrite(file))
                    stream.Write(new[] { (byte)'X', (byte)'Y' }, 0, 2);
                Assert.Equal("XYcdef", fs.FileReadAllText(file));
            }
        }

        // PathHandling and FileNameGenerator: paths sharing only the root, platform separators,
        // bare file names and missing folders.
        [Fact]
        public void PathsAndFileNames_WorkWithOnlyARootInCommonAndMissingFolders()
        {
            var root = Path.GetPathRoot(_dir);
            Assert.Equal(Path.Combine("..", "..", "beta", "y"), PathHandling.GetRelativePath(Path.Combine(root, "alpha", "x"), Path.Combine(root, "beta", "y")));
            Assert.Equal(Tmp("a") + Path.DirectorySeparatorChar, PathHandling.FindCommonPath(new[] { Tmp("a", "b", "f.txt"), Tmp("a", "c", "g.txt") }));

            var bare = "io" + Guid.NewGuid().ToString("N").Substring(0, 8) + ".csv";
            Assert.Equal(Path.Combine(Directory.GetCurrentDirectory(), Path.GetFileNameWithoutExtension(bare) + "0001.csv"), FileNameGenerator.CreateFilename(bare));
            Assert.Equal(Tmp("missing", "r01.csv"), FileNameGenerator.CreateFilename(Tmp("missing"), "r{0:00}.csv"));
        }

        // LoggerCore and Logger: Close delivers the item held for merging, Toc(_0_All) does not
        // disable the writer, Create makes a logger, and the console writer is usable here.
        [Fact]
        public void Logger_CloseFlushesHeldItemAndBadLevelsKeepWritersAlive()
        {
            // Reading Level, as the XML and console writers do, throws for an item of no level.
            var items = new BlockingCollection<string>();
            var callback = new CallbackLogItemWriter(li => items.Add(li.Level + ":" + li.Msg));
            Logger.LogItemWriters.Add(callback);
            try
            {
                Logger.AggregationTimeout = 60000;
                Logger.Open();
                var logger = new Logger("Flush");
                logger.Tic("t");
                logger.Toc(LogLevel._0_All, "t");
                logger.Info("after toc");
                Logger.Close();
            }
            finally
            {
                Logger.AggregationTimeout = 1000;
                Logger.LogItemWriters.Remove(callback);
            }

            Assert.True(callback.Enabled);
            var messages = items.ToArray();
            Assert.Contains(messages, m => m.StartsWith("D:Elapsed time (t)"));
            Assert.Contains("I:after toc", messages);

            var created = new Logger("A").Create("B", "C");
            Assert.Equal("B", created.Prefix);
            Assert.Equal("C", created.Suffix);
            Assert.True(new ConsoleLogItemWriter().IsReady || Environment.OSVersion.Platform == PlatformID.Win32NT);
        }

        // XmlDocument/XmlTag/XmlContent readers end at the end of the input instead of looping.
        [Fact]
        public void XmlReaders_StopAtEndOfInput()
        {
            var read = Task.Run(() =>
            {
                using (var reader = XmlReader.Create(new StringReader("<Other/>")))
                using (var doc = new GXmlDocument(reader))
                    Assert.Throws<XmlException>(() => doc.Tag("Sample"));
                using (var reader = XmlReader.Create(new StringReader("<Sample/>")))
                using (var doc = new GXmlDocument(reader))
                using (var tag = doc.Tag("Sample"))
                {
                    string text = null;
                    Assert.Throws<XmlException>(() => tag.Content(ref text));
                }
            });
            Assert.True(read.Wait(5000), "reader loops at the end of the input");
        }

        // Dictionary/Translator: linked text with args, braces in args, unknown escapes and cyclic
        // links.
        [Fact]
        public void Translator_FormatsAfterLinksKeepsUnknownEscapesAndStopsCycles()
        {
            Translator.AddToDictionary(Path.Combine(DataDir, "links"), "IOTests", Language.English);
            Assert.Equal("Value {x} in C:\\data", Translator.Translate("Links.Braces", Language.English, "{x}"));
            Assert.StartsWith("Ping pong Ping", Translator.Translate("Links.Ping", Language.English));
        }
    }
}
