/*
 * Tests the framework's value types: Range and Area bounds and overlaps, Unit lookup, unit
 * stripping and relative or absolute replacements, and typed values written to XML and read back.
 * RoundTrip mirrors a real read. It serializes each object under one root element, then rebuilds
 * each child from its element name, its attributes and its inner text, so the typed Retrieve calls
 * parse text as they would after loading a file.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml;
using Brimerel.MethodEditor.Framework.Implementation;
using Brimerel.MethodEditor.Link.Toolbox.Serialization;
using Xunit;

namespace MethodEditor.Tests.Framework
{
    public class RangeTests
    {
        [Fact]
        public void ContainsTakesTheEndsAndEnclosesDoesNot()
        {
            // Contains includes both ends, while Encloses includes only the interior: 2 is
            // contained but not enclosed, and 3 is both.
            var range = new Range(2m, 5m);
            Assert.True(range.Contains(2m));
            Assert.True(range.Contains(5m));
            Assert.False(range.Encloses(2m));
            Assert.True(range.Encloses(3m));
        }

        [Fact]
        public void TouchingRangesDoNotOverlapAndDisjointOnesIntersectReversed()
        {
            // [0,2] and [2,5] only touch at 2, which does not count as an overlap, while [0,3] and
            // [2,5] share [2,3].
            Assert.False(new Range(0m, 2m).IntersectsWith(new Range(2m, 5m)));
            Assert.True(new Range(0m, 3m).IntersectsWith(new Range(2m, 5m)));

            // Intersecting the disjoint ranges [0,2] and [5,8] gives a reversed result of width
            // -3, which Exists reports as false. Gap, even when called on the later range, gives
            // the forward range [2,5] between them.
            var none = new Range(0m, 2m).Intersection(new Range(5m, 8m));
            Assert.Equal(-3m, none.Width);
            Assert.False(none.Exists);
            Assert.Equal(new Range(2m, 5m), new Range(5m, 8m).Gap(new Range(0m, 2m)));
        }

        [Fact]
        public void ChangedFiresOnlyOnARealChange()
        {
            var range = new Range(1m, 2m);
            int fired = 0;
            range.Changed += (s, e) => fired++;
            // Setting the bounds the range already has raises no Changed. Only the move of the end
            // to 3 does, so the count is 1.
            range.Set(1m, 2m);
            range.Set(1m, 3m);
            Assert.Equal(1, fired);
        }
    }

    public class AreaTests
    {
        [Fact]
        public void EdgesCountAsInsideButTouchingAreasDoNotIntersect()
        {
            // The far corner (10,10) counts as inside. An area starting at x 10 only touches this
            // one and does not intersect it, while one starting at (9,9) overlaps it.
            var area = new Area(0m, 0m, 10m, 10m);
            Assert.True(area.Contains(new Position(10m, 10m)));
            Assert.False(area.IntersectsWith(new Area(10m, 0m, 5m, 5m)));
            Assert.True(area.IntersectsWith(new Area(9m, 9m, 5m, 5m)));
        }
    }

    public class UnitTests
    {
        [Fact]
        public void UnitsAreFoundByTrimmedNameRegardlessOfCase()
        {
            // " H " is trimmed and matched to hours regardless of case, giving a factor of 60
            // against the Minutes base. An unknown name gives null instead of throwing.
            Assert.Equal(60m, Unit.Get(Unit.Minutes, " H "));
            Assert.Null(Unit.Get(Unit.Minutes, "day"));
        }

        [Fact]
        public void ResolveUnitStripsTheSuffixAndGivesItsFactor()
        {
            decimal factor;
            // "2 h" loses its unit suffix, leaving "2" with a factor of 60. A bare number under
            // OptionalMinutes keeps its text and gets a factor of 1.
            Assert.Equal("2", ValueReplacement.ResolveUnit(Unit.Minutes, "2 h", out factor));
            Assert.Equal(60m, factor);
            Assert.Equal("7", ValueReplacement.ResolveUnit(Unit.OptionalMinutes, "7", out factor));
            Assert.Equal(1m, factor);
        }

        [Fact]
        public void RelativeReplacementsScaleWithTheUnitAndAbsoluteOnesDoNot()
        {
            var list = new List<Brimerel.MethodEditor.Link.PropertyGrids.IValueReplacement>
            {
                new ValueReplacement("auto", System.StringComparison.OrdinalIgnoreCase, 2m, false),
                new ValueReplacement("off", System.StringComparison.OrdinalIgnoreCase, -1m, true),
            };
            // The last constructor argument marks a replacement as absolute. "auto" is relative,
            // so its 2 is scaled by the unit 60 to 120, while "off" is absolute and stays -1.
            // Names match ignoring case, as each replacement's comparison asks.
            Assert.Equal(120m, ValueReplacement.Get(list, "Auto", 60m));
            Assert.Equal(-1m, ValueReplacement.Get(list, "OFF", 60m));
        }
    }

    public class SerializationTests
    {
        private static SerializationDictionary RoundTrip(params ISerializationObject[] items)
        {
            var doc = new XmlDocument();
            var root = doc.CreateElement("root");
            doc.AppendChild(root);
            foreach (var item in items)
                item.Serialize(root);

            var read = new List<ISerializationObject>();
            foreach (XmlElement element in root.ChildNodes)
            {
                var attributes = new SerializationAttributes();
                foreach (XmlAttribute a in element.Attributes)
                    attributes[a.Name] = a.Value;
                SerializationObject value;
                // Every element written above must yield an entry. FullInternalName is taken from
                // the attributes read back off the element.
                Assert.True(SerializationObject.TryCreateEmpty(element.Name, attributes["FullInternalName"], attributes, out value));
                value.Text = element.InnerText;
                read.Add(value);
            }
            return new SerializationDictionary(read);
        }

        [Fact]
        public void ValuesComeBackThroughXmlWithTheirTypesAndUnits()
        {
            var values = RoundTrip(
                new SerializationObject("Duration", 2.5m, new SerializationAttributes { { "unit", "h" } }),
                new SerializationObject("Enabled", true, null),
                new SerializationObject("Count", 7, null));

            ISerializationAttributes attributes;
            // 2.5 stored with unit h reads as 2.5 × 60 = 150 when minutes are asked for. The bool
            // and int come back typed from their text, and a missing name gives null only through
            // OptRetrieveDecimal.
            Assert.Equal(150m, values.RetrieveDecimal("Duration", out attributes, Unit.Minutes));
            Assert.True(values.RetrieveBool("Enabled", out attributes));
            Assert.Equal(7, values.RetrieveInt("Count", out attributes, null));
            Assert.Null(values.OptRetrieveDecimal("Missing", out attributes, null));
        }

        [Fact]
        public void AMissingOrUnknownUnitOrAWrongTypeIsRefused()
        {
            var values = new SerializationDictionary(new List<ISerializationObject>
            {
                new SerializationObject("Time", 1m, null),
                new SerializationObject("Span", 1m, new SerializationAttributes { { "unit", "day" } }),
            });
            ISerializationAttributes attributes;
            // When a unit is requested, an entry with no unit attribute throws, and so does one
            // with an unknown unit. Reading a decimal as a bool throws too, as does asking the
            // non-optional call for an absent name.
            Assert.Throws<SerializationException>(() => values.RetrieveDecimal("Time", out attributes, Unit.Minutes));
            Assert.Throws<SerializationException>(() => values.RetrieveDecimal("Span", out attributes, Unit.Minutes));
            Assert.Throws<SerializationException>(() => values.RetrieveBool("Time", out attributes));
            Assert.Throws<SerializationException>(() => values.RetrieveDecimal("Absent", out attributes, null));
        }

        [Fact]
        public void AttributeKeysIgnoreCase()
        {
            // Keys are compared ignoring case, so "UNIT" finds "Unit", and adding "unit" counts as
            // a duplicate key, which Add refuses.
            var attributes = new SerializationAttributes { { "Unit", "min" } };
            Assert.True(attributes.ContainsKey("UNIT"));
            Assert.Throws<System.ArgumentException>(() => attributes.Add("unit", "h"));
        }
    }
}
