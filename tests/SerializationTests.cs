using System;
using System.Collections.Generic;
using System.IO;
using galverex.Serialization.ParameterNodes;
using galverex.Units;
using Xunit;

namespace ProofsAndAlgorithms.Tests
{
    public enum SerColour
    {
        Red,
        Green,
        Blue
    }

    [ParameterNode]
    public class SerPart : IParameterNode
    {
        [ParameterNodeProperty]
        public int Count { get; set; }

        /// <summary>
        /// Label is given the name "Text" in the attribute, unlike the other properties, which take
        /// their property name.
        /// </summary>
        [ParameterNodeProperty("Text")]
        public string Label { get; set; }
    }

    [ParameterNode]
    public class SerSettings : IParameterNode
    {
        [ParameterNodeProperty]
        public double Gain { get; set; }

        [ParameterNodeProperty]
        public string Title { get; set; }

        [ParameterNodeProperty]
        public SerColour Colour { get; set; }

        [ParameterNodeProperty]
        public Distance Length { get; set; }

        [ParameterNodeProperty]
        public SerPart Part { get; set; }

        [ParameterNodeProperty]
        public List<int> Values { get; set; }

        [ParameterNodeProperty]
        public Dictionary<string, SerPart> Parts { get; set; }

        /// <summary>
        /// Id has only a private setter, yet AssertEqual checks it after reading, so reading must
        /// set private setters too.
        /// </summary>
        [ParameterNodeProperty(SerializeAsAttribute = true)]
        public int Id { get; private set; }

        [ParameterNodeProperty]
        public Version Firmware { get; set; }

        public static SerSettings Sample()
        {
            // Title carries <, & and quotes to exercise escaping, and the "b" part has no Label so
            // that a null string is round-tripped.
            return new SerSettings
            {
                Gain = 1.25, Title = "Axis <1> & \"2\"", Colour = SerColour.Blue, Length = new Distance(3, Distance.Unit.mm),
                Part = new SerPart {Count = 7, Label = "inner"}, Values = new List<int> {3, 1, 2},
                Parts = new Dictionary<string, SerPart> {{"a", new SerPart {Count = 1, Label = "A"}}, {"b", new SerPart {Count = 2}}}, Id = 42, Firmware = new Version(2, 1)
            };
        }

        public static void AssertEqual(SerSettings expected, SerSettings actual)
        {
            Assert.Equal(expected.Gain, actual.Gain);
            Assert.Equal(expected.Title, actual.Title);
            Assert.Equal(expected.Colour, actual.Colour);
            // Distance is compared through its double conversion to 9 decimal places, so a tiny
            // drift from a unit conversion does not fail the test.
            Assert.Equal((double)expected.Length, (double)actual.Length, 9);
            Assert.Equal(expected.Part.Count, actual.Part.Count);
            Assert.Equal(expected.Part.Label, actual.Part.Label);
            // List equality here is order-sensitive, so the unsorted 3, 1, 2 checks that element
            // order is preserved.
            Assert.Equal(expected.Values, actual.Values);
            Assert.Equal(expected.Parts.Keys, actual.Parts.Keys);
            Assert.Equal(expected.Parts["a"].Label, actual.Parts["a"].Label);
            // A missing Label must come back as null, not as an empty string.
            Assert.Null(actual.Parts["b"].Label);
            Assert.Equal(expected.Id, actual.Id);
            Assert.Equal(expected.Firmware, actual.Firmware);
        }
    }

    /// <summary>Serialized only through its own GetConfig/SetConfig.</summary>
    public class SerManual : IParameterNodeSerializable
    {
        private readonly List<string> _names = new List<string>();
        public int GetConfigCalls;

        public IReadOnlyList<string> Names => _names;

        public void AddName(string name) => _names.Add(name);

        public ParameterNode GetConfig()
        {
            GetConfigCalls++;
            // Count is written first because SetConfig reads it to know how many Name0..NameN
            // entries follow.
            var node = new ParameterNode("Manual", false) {{"Count", _names.Count}};
            for (int i = 0; i < _names.Count; i++)
                node.Add("Name" + i, new ParameterNode {{"Value", _names[i]}});
            return node;
        }

        public void SetConfig(ParameterNode node)
        {
            // Clearing makes SetConfig replace the current names instead of appending to them.
            _names.Clear();
            // A missing NameN entry makes GetValue throw KeyNotFoundException, so Count must match
            // the entries written.
            for (int i = 0; i < node.GetValue<int>("Count"); i++)
                _names.Add(node.GetValue<ParameterNode>("Name" + i).GetValue<string>("Value"));
        }
    }

    [ParameterNode]
    public class SerRules : IParameterNode
    {
        [ParameterNodeProperty(IgnoreReadingNonExistant = true)]
        public int Optional { get; set; } = 5;

        [ParameterNodeProperty(DefaultForReadingNonExistent = "Green")]
        public SerColour WithDefault { get; set; }

        [ParameterNodeProperty]
        public int Required { get; set; }
    }

    public class SerializationTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own empty directory,
        /// and Dispose removes it with all its files.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "ser-tests-" + Guid.NewGuid().ToString("N"));

        public SerializationTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        [Fact]
        public void File_RoundTrip_RestoresEveryKindOfProperty()
        {
            var path = Path.Combine(_dir, "settings.xml");
            var original = SerSettings.Sample();
            original.ToFile(path);

            var text = File.ReadAllText(path);
            Assert.StartsWith("<?xml version=\"1.0\" encoding=\"utf-8\"?>", text);
            // The root element's Version attribute is pinned exactly, so changing what is written
            // there breaks this test.
            Assert.Contains("<Parameters Version=\"210\">", text);

            var read = new SerSettings();
            read.FromFile(path);
            SerSettings.AssertEqual(original, read);
            Assert.True(original.ParameterNodeEquals(read));
        }

        [Fact]
        public void File_CompressedAndPasswordProtected_ReadBackOnlyWithRightPassword()
        {
            var original = SerSettings.Sample();
            var compressed = Path.Combine(_dir, "c.xml");
            original.ToFile(compressed, true);
            // The plain value "inner" must not appear in the compressed file.
            Assert.DoesNotContain("inner", File.ReadAllText(compressed));
            var read = new SerSettings();
            // FromFile is called without any flag, so the reader must detect a compressed file by
            // itself.
            read.FromFile(compressed);
            SerSettings.AssertEqual(original, read);

            var protectedFile = Path.Combine(_dir, "p.xml");
            original.ToFile(protectedFile, "s3cret");
            Assert.DoesNotContain("inner", File.ReadAllText(protectedFile));
            read = new SerSettings();
            read.FromFile(protectedFile, "s3cret");
            SerSettings.AssertEqual(original, read);
            // Only that some exception is thrown is checked, with a wrong password or with none.
            Assert.ThrowsAny<Exception>(() => new SerSettings().FromFile(protectedFile, "wrong"));
            Assert.ThrowsAny<Exception>(() => new SerSettings().FromFile(protectedFile));
        }

        [Fact]
        public void Clone_IsEqualButIndependent()
        {
            var original = SerSettings.Sample();
            var clone = original.Clone();

            Assert.NotSame(original, clone);
            Assert.NotSame(original.Part, clone.Part);
            Assert.NotSame(original.Values, clone.Values);
            SerSettings.AssertEqual(original, clone);
            Assert.True(original.ParameterNodeEquals(clone));

            clone.Values.Add(9);
            clone.Parts["a"].Count = 100;
            Assert.Equal(3, original.Values.Count);
            Assert.Equal(1, original.Parts["a"].Count);
            Assert.False(original.ParameterNodeEquals(clone));

            var copy = new SerSettings();
            copy.InitializeFrom(clone);
            Assert.True(copy.ParameterNodeEquals(clone));
            clone.Part.Count = 0;
            clone.Values.Add(5);
            clone.Parts["a"].Count = 5;
            // The copy took its values before the clone changed again: Part.Count 7 from Sample, 3
            // values + 9 = 4, and Parts["a"].Count 100.
            Assert.Equal(new[] {7, 4, 100}, new[] {copy.Part.Count, copy.Values.Count, copy.Parts["a"].Count});

            // Cloning a collection that has a password must still give nodes that read back as
            // equal settings.
            var locked = new ParameterNodeCollection(copy.GetConfigAll()) {Password = "pw"};
            Assert.True(copy.ParameterNodeEquals(((ParameterNodeCollection)locked.Clone())[0].GetValue<SerSettings>()));
        }

        [Fact]
        public void GetValue_MissingKeyThrowsUnlessDefaultGiven_AndConvertsStrings()
        {
            var node = new ParameterNode("N", false) {{"Colour", "Green"}, {"Number", 4}};

            Assert.Throws<KeyNotFoundException>(() => node.GetValue<int>("Missing"));
            // The fallback is used only when the key is missing; with Number present, 4 is
            // returned.
            Assert.Equal(17, node.GetValue("Missing", 17));
            Assert.Equal(4, node.GetValue("Number", 17));
            Assert.Equal(SerColour.Green, node.GetValue<SerColour>("Colour"));
        }

        [Fact]
        public void ParameterNodeSerializable_UsesGetConfigAndSetConfig()
        {
            var original = new SerManual();
            original.AddName("x");
            original.AddName("y <z>");

            var xml = original.ToXmlString();
            Assert.Equal(1, original.GetConfigCalls);

            var read = new SerManual();
            read.FromString(xml);
            Assert.Equal(new[] {"x", "y <z>"}, read.Names);
        }

        [Fact]
        public void SetConfigAll_MissingKeys_FollowPropertyRules()
        {
            // Optional keeps its initializer value 5, WithDefault takes "Green" from the
            // attribute, and Required is read from the node.
            var node = new ParameterNode(typeof(SerRules), false) {{"Required", 3}};
            var rules = new SerRules();
            rules.SetConfigAll(node);
            Assert.Equal(5, rules.Optional);
            Assert.Equal(SerColour.Green, rules.WithDefault);
            Assert.Equal(3, rules.Required);

            var missing = new ParameterNode(typeof(SerRules), false) {{"Optional", 1}};
            // Without Required the whole read fails with ParameterNodeDeserializationException.
            Assert.Throws<ParameterNodeDeserializationException>(() => new SerRules().SetConfigAll(missing));
        }

        [Fact]
        public void StaticApi_CollectionOfNodes_FileRoundTrip_AndStartUpRegistersConverters()
        {
            Assert.NotNull(ParameterNode.GetTypeConverter(typeof(int)));
            Assert.Equal(TimeSpan.FromSeconds(90), ParameterNode.ConvertFromString<TimeSpan>(ParameterNode.ConvertToString(TimeSpan.FromSeconds(90))));

            var path = Path.Combine(_dir, "nodes.xml");
            var info = new ParameterNode("Information", false) {{"Prefix", "P"}};
            info.Tags["Origin"] = "test";
            // A null value must come back as null after the file round trip.
            var data = new ParameterNode("Data", false) {{"Pairs", new List<Tuple<int, string>> {Tuple.Create(1, "one")}}, {"Nothing", null}};
            ParameterNode.ToFile(new ParameterNodeCollection(info, data), path);

            // The result is indexed by node name and then by position, because one name can occur
            // more than once.
            var read = ParameterNode.FromFile(path);
            Assert.Equal("P", read["Information"][0].GetValue<string>("Prefix"));
            Assert.Equal("test", read["Information"][0].Tags["Origin"]);
            Assert.Equal("one", read["Data"][0].GetValue<List<Tuple<int, string>>>("Pairs")[0].Item2);
            Assert.Null(read["Data"][0].GetValue<object>("Nothing"));
        }
    }
}
