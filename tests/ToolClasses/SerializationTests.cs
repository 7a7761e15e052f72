/*
 * Checks rageSerializableObject and the rageSerializable collections through a small ToolSettings
 * subclass. The tests cover saving to and loading from a file, serializing to text and back, and
 * cloning. They also check that a missing or broken file leaves a failed status, and that the
 * typed collections survive XmlSerializer round trips.
 */
using System.IO;
using System.Xml.Serialization;
using rageUsefulCSharpToolClasses;
using Xunit;

namespace Tests.ToolClasses
{
    public class SerializationTests
    {
        public class ToolSettings : rageSerializableObject
        {
            public string Name = "";
            public rageSerializableStringCollection Paths = new rageSerializableStringCollection();
            public rageSerializableIntegerCollection Sizes = new rageSerializableIntegerCollection();

            public override object Clone()
            {
                // A new instance is filled through CopyFrom, so cloning and copying share one
                // path.
                ToolSettings copy = new ToolSettings();
                copy.CopyFrom((IRageClonableObject)this);
                return copy;
            }

            public override void CopyFrom(IRageClonableObject other)
            {
                // Paths and Sizes keep their own collection objects and take the other object's
                // items through CopyFrom. A later change to one object's lists does not reach the
                // other.
                base.CopyFrom(other);
                ToolSettings settings = (ToolSettings)other;
                Name = settings.Name;
                Paths.CopyFrom(settings.Paths);
                Sizes.CopyFrom(settings.Sizes);
            }
        }

        [Fact]
        public void ObjectSavesLoadsAndClones()
        {
            using (TempFolder temp = new TempFolder())
            {
                ToolSettings saved = new ToolSettings();
                saved.Name = "exporter";
                saved.Paths.AddRange(new[] { "a/b", "c" });
                saved.Sizes.Add(42);
                rageStatus status;
                saved.SaveFile(temp.Path + "/settings.xml", out status);
                Assert.True(status.Success(), status.ErrorString);

                ToolSettings loaded = new ToolSettings();
                loaded.LoadFile(temp.Path + "/settings.xml", out status);
                Assert.True(status.Success(), status.ErrorString);
                Assert.Equal("exporter", loaded.Name);
                Assert.Equal(new[] { "a/b", "c" }, loaded.Paths);
                Assert.Equal(new[] { 42 }, loaded.Sizes);
                // LoadFile records the folder the file came from, without the file name, as
                // OriginalFileLocation.
                Assert.Equal(temp.Path, loaded.OriginalFileLocation);

                // Serializing to text and back keeps the object's own file.
                string text = loaded.Serialize(out status);
                Assert.Equal(temp.Path, loaded.OriginalFileLocation);
                loaded.Deserialize(text, out status);
                // After the text round trip, CurrentFilename is still the full path of the file
                // loaded earlier.
                Assert.Equal(temp.Path + "/settings.xml", loaded.CurrentFilename);

                ToolSettings clone = (ToolSettings)loaded.Clone();
                loaded.Paths.Add("later");
                // The item added to the original after cloning is missing from the clone, so the
                // clone's Paths is a separate list.
                Assert.Equal(new[] { "a/b", "c" }, clone.Paths);
                Assert.Equal("exporter", clone.Name);
            }
        }

        [Fact]
        public void LoadingAMissingOrBrokenFileFails()
        {
            using (TempFolder temp = new TempFolder())
            {
                rageStatus status;
                // A missing file and truncated XML both leave a failed status instead of throwing.
                new ToolSettings().LoadFile(temp.Path + "/missing.xml", out status);
                Assert.False(status.Success());

                new ToolSettings().Deserialize("<ToolSettings><Name>", out status);
                Assert.False(status.Success());
            }
        }

        [Fact]
        public void TypedCollectionsRoundTripAndClone()
        {
            rageSerializableFloatCollection floats = new rageSerializableFloatCollection();
            floats.AddRange(new[] { 1.5f, -2f });
            XmlSerializer serializer = new XmlSerializer(typeof(rageSerializableFloatCollection));
            StringWriter writer = new StringWriter();
            serializer.Serialize(writer, floats);
            rageSerializableFloatCollection read = (rageSerializableFloatCollection)serializer.Deserialize(new StringReader(writer.ToString()));
            // read is a new object from the XmlSerializer, so this Equals holds by comparing
            // items, not references.
            Assert.True(floats.Equals(read));

            object clone = new rageSerializableBooleanCollection { true, false }.Clone();
            // Clone keeps the concrete collection type as well as its items.
            Assert.IsType<rageSerializableBooleanCollection>(clone);
            Assert.Equal(new[] { true, false }, (rageSerializableBooleanCollection)clone);

            rageSerializableList<string> list = new rageSerializableList<string>(new[] { "x", "y" });
            list.Insert(1, "z");
            list.Remove("x");
            Assert.Equal(new[] { "z", "y" }, list);
            // A list holding only some of the items is not equal.
            Assert.False(list.Equals(new rageSerializableList<string>(new[] { "z" })));
        }
    }
}
