using System;
using System.Collections.Generic;
using SYDENOR.VTS;
using Xunit;

namespace SYDENOR.Tests
{
    public class DataTests
    {
        /// <summary>
        /// Only Prod is given; Dev is absent so that its defaults get created.
        /// </summary>
        const string CONFIG_JSON = "{\"Prod\":{\"UseScorm\":false,\"ScormAttemptLimit\":3,\"WebAPI\":\"http://127.0.0.1:5000/api\"},\"Zoom\":2.0}";

        [Fact]
        public void ConfigReadFromJson_ChangeRaisesRootEvent_AndSerializesBack()
        {
            var root = new DataRoot(CONFIG_JSON);
            var config = DataObject.Create<VTSConfigData>(root.Data);
            AbstractData changed = null;
            object newValue = null;
            int anyChanges = 0;
            root.OnValueDataChanged += (sender, oldValue, value) =>
            {
                changed = sender;
                newValue = value;
            };
            root.OnAnyChange += data => ++anyChanges;

            Assert.Equal("http://127.0.0.1:5000/api", config.Prod.WebAPI.Value);
            Assert.Equal(3, config.Prod.ScormAttemptLimit.Value);
            // Keys missing from the text are created with their defaults.
            Assert.Equal(-1, config.Dev.ScormAttemptLimit.Value);

            // A single assignment must raise exactly one OnAnyChange and report the leaf node
            // itself as the sender.
            config.Prod.UseScorm.Value = true;

            Assert.Same(config.Prod.UseScorm, changed);
            Assert.Equal(true, newValue);
            Assert.Equal(1, anyChanges);

            string json = root.Serialize();
            Assert.StartsWith("{", json);
            // The serialized text is read back with no DataRoot, so values must survive the text
            // round trip alone.
            var reloaded = DataObject.Create<VTSConfigData>(DataFactory.CreateFromJson(json));
            Assert.True(reloaded.Prod.UseScorm.Value);
            Assert.Equal(3, reloaded.Prod.ScormAttemptLimit.Value);
            Assert.Equal("http://127.0.0.1:5000/api", reloaded.Prod.WebAPI.Value);
            // A whole float is written as a float, so it reloads as the same FloatData.
            FloatData zoom = reloaded.Data.GetFloatData("Zoom");
            Assert.Same(zoom, reloaded.Data.GetOrCreate("Zoom", 1f));
            Assert.Equal(2f, zoom.Value);
        }

        [Fact]
        public void JsonDeserialize_GivesIntLongFloatStringsWithEscapesAndNesting()
        {
            var obj = (Dictionary<string, object>)Json.Deserialize(
                "{ \"i\": -5, \"big\": 3000000000, \"f\": 0.25, \"e\": 1E3, " +
                "\"s\": \"a\\\"b\\\\c\\/d\\n\\u00e9\", \"l\": [true, null, {\"x\": []}] }");

            // Whole numbers within int range read as int and larger ones as long. Anything with a
            // fraction or an exponent reads as float, even 1E3.
            Assert.Equal(-5, Assert.IsType<int>(obj["i"]));
            Assert.Equal(3000000000L, Assert.IsType<long>(obj["big"]));
            Assert.Equal(0.25f, Assert.IsType<float>(obj["f"]));
            Assert.Equal(1000f, Assert.IsType<float>(obj["e"]));
            Assert.Equal("a\"b\\c/d\né", obj["s"]);
            var list = Assert.IsType<List<object>>(obj["l"]);
            Assert.Equal(true, list[0]);
            Assert.Null(list[1]);
            Assert.Empty((List<object>)((Dictionary<string, object>)list[2])["x"]);
        }

        [Fact]
        public void JsonSerialize_EscapesText_KeepsFloatsFloat_AndReadsBack()
        {
            var obj = new Dictionary<string, object>
            {
                { "f", 3f },
                { "d", 0.1 },
                { "i", 7 },
                { "s", "q\"\\\t\u0001" },
                { "l", new List<object> { false, null } },
            };

            string json = Json.Serialize(obj);

            Assert.Equal("{\"f\":3.0,\"d\":0.1,\"i\":7,\"s\":\"q\\\"\\\\\\t\\u0001\",\"l\":[false,null]}", json);
            // Output made with the flag set must read back to the same types and text.
            var back = (Dictionary<string, object>)Json.Deserialize(Json.Serialize(obj, true));
            Assert.Equal(3f, Assert.IsType<float>(back["f"]));
            Assert.Equal(7, Assert.IsType<int>(back["i"]));
            Assert.Equal("q\"\\\t\u0001", back["s"]);
        }

        /// <summary>
        /// Each text breaks the grammar in a different place. All of them must give FormatException
        /// exactly.
        /// </summary>
        [Theory]
        [InlineData("{\"a\":}")]
        [InlineData("[1, 2")]
        [InlineData("{\"a\" 1}")]
        [InlineData("\"open")]
        [InlineData("\"bad \\x escape\"")]
        [InlineData("nope")]
        public void JsonDeserialize_MalformedTextThrows(string json)
        {
            Assert.Throws<FormatException>(() => Json.Deserialize(json));
        }

        [Fact]
        public void CreateFromJson_BlankTextGivesNull_AndScalarsGiveValueData()
        {
            // Blank or null text gives null instead of throwing.
            Assert.Null(DataFactory.CreateFromJson(" "));
            Assert.Null(DataFactory.CreateFromJson(null));
            Assert.Equal(6, Assert.IsType<IntData>(DataFactory.CreateFromJson("6")).Value);
            Assert.Equal("x", Assert.IsType<StringData>(DataFactory.CreateFromJson("\"x\"")).Value);
            // A whole number beyond the int range is kept, as a float.
            Assert.Equal(3e9f, Assert.IsType<FloatData>(DataFactory.CreateFromJson("3000000000")).Value);
        }

        [Fact]
        public void GetOrCreate_KeepsSameTypeNode_ReplacesNodeOfAnotherType()
        {
            var data = (DictionaryData)DataFactory.CreateFromJson("{\"n\":3,\"s\":\"text\",\"w\":4}");
            var root = new DataRoot(data);
            var replaced = new List<string>();
            root.OnKeyValueChanged += (sender, key, oldValue, newValue) => replaced.Add(key);
            IntData n = data.GetIntData("n");

            // A node of the requested type is returned as is, so the default 0 is ignored and 3 is
            // kept.
            Assert.Same(n, data.GetOrCreate("n", 0));
            Assert.Equal(3, n.Value);

            // "s" held a string, so it is replaced by a new IntData holding the default, attached
            // to the same root.
            IntData s = data.GetOrCreate("s", 5);
            Assert.Equal(5, s.Value);
            Assert.Same(root, s.Root);
            // A whole number read from text is an IntData: asking for a float replaces it.
            FloatData w = data.GetOrCreate("w", 1.5f);
            Assert.Equal(1.5f, w.Value);
            // Only the two replacements raise OnKeyValueChanged; reusing "n" raises nothing.
            Assert.Equal(new[] { "s", "w" }, replaced);
            Assert.Equal("{\"n\":3,\"s\":5,\"w\":1.5}", data.Serialize());
        }

        [Fact]
        public void ValueSetToItsDefault_SurvivesWriteAndRead_WhenItsInitValueDiffers()
        {
            var data = new DictionaryData();
            data.DontSerializeDefaultValues = true;
            // The default is false and the init value is true. With defaults skipped on write,
            // this false must still be written, or a reload would give true.
            data.GetOrCreateWithInitValue("r", false, true).Value = false;

            var reloaded = new DictionaryData();
            reloaded.Read(Json.Deserialize(data.Serialize()));

            Assert.False(reloaded.GetOrCreateWithInitValue("r", false, true).Value);
        }

        [Fact]
        public void Location_OfNestedNode_SelectsItBackFromRoot()
        {
            var root = new DataRoot("{\"a\":[{\"b\":1},{\"b\":2}]}");
            var a = ((DictionaryData)root.Data).GetList("a");
            AbstractData b = ((DictionaryData)a[1]).GetIntData("b");

            List<object> location = b.GetLocation();

            // The path holds dictionary keys as strings and list indexes as ints, starting from
            // the root.
            Assert.Equal(new object[] { "a", 1, "b" }, location);
            Assert.Same(b, root.SelectData(location));
            // The root's own location is empty, not null.
            Assert.Empty(root.Data.GetLocation());
            // A node taken out of the tree has no location any more.
            a.RemoveAt(1);
            Assert.Null(b.GetLocation());
            // Index 1 no longer exists in the list, so the old path selects nothing.
            Assert.Null(root.SelectData(location));
        }
    }
}
