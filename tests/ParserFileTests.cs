/*
 * Checks how ParserFile reads a CANopen device description: the XDC text is written to a temp
 * file, StartParserReadObjects parses it, and GetObjectElement is expected to return the kept
 * objects in document order. Entries whose access type is read-only are expected to be left out,
 * while rw and rww ones are kept, subobjects included.
 */
using System.IO;
using CalreTor.HelperFunction;
using Xunit;

namespace Gripper.Tests
{
    public class ParserFileTests
    {
        /// <summary>
        /// Four entries should survive: 0x6081, 0x607A, and subobjects 01 and 05 of 0x2C00;
        /// Statusword, Count and the 0x2C00 record itself are not among them.
        /// </summary>
        private const string Xdc =
@"<?xml version=""1.0"" encoding=""utf-8""?>
<ISO15745ProfileContainer><ISO15745Profile><ProfileBody><ApplicationLayers><CANopenObjectList>
  <CANopenObject index=""6081"" name=""Profile velocity"" objectType=""7"" dataType=""0x0007"" accessType=""rw"" actualValue=""100""/>
  <CANopenObject index=""0x607A"" name=""Target position"" objectType=""7"" dataType=""0x0010"" accessType=""rww"" actualValue=""0""/>
  <CANopenObject index=""0x6041"" name=""Statusword"" objectType=""7"" dataType=""0x0006"" accessType=""ro"" actualValue=""0""/>
  <CANopenObject index=""0x2C00"" name=""Gripper"" objectType=""9"" SubNumber=""3"">
    <CANopenSubObject subIndex=""00"" name=""Count"" objectType=""7"" dataType=""0x0005"" accessType=""ro"" actualValue=""2""/>
    <CANopenSubObject subIndex=""01"" name=""Status"" objectType=""7"" dataType=""0x0007"" accessType=""rw"" actualValue=""0""/>
    <CANopenSubObject subIndex=""05"" name=""Control"" dataType=""0x0007"" accessType=""rw"" actualValue=""5""/>
  </CANopenObject>
</CANopenObjectList></ApplicationLayers></ProfileBody></ISO15745Profile></ISO15745ProfileContainer>";

        [Fact]
        public void KeepsWritableObjectsWithHexIndexDeclaredSubIndexAndType()
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, Xdc);
            ParserFile parser = new ParserFile();
            parser.SetFilePath(path);

            // 0 is the expected success result; the file is deleted right after, so the getters
            // below must work from what parsing stored.
            Assert.Equal(0, parser.StartParserReadObjects());
            File.Delete(path);

            Assert.Equal(4, parser.GetNumObjectDbase());
            ObjectType velocity = parser.GetObjectElement(0);
            // The index is written as 6081 without 0x yet expected as 0x6081, so it is read as hex
            // with or without the prefix.
            Assert.Equal(0x6081, velocity.Index);
            Assert.Equal(7, velocity.DataType);
            Assert.Equal("100", velocity.ActualValue);
            ObjectType target = parser.GetObjectElement(1);
            Assert.Equal(0x607A, target.Index);
            Assert.Equal(0x10, target.DataType);
            Assert.Equal(1, parser.GetObjectElement(2).SubIndex);
            ObjectType control = parser.GetObjectElement(3);
            Assert.Equal(0x2C00, control.Index);
            Assert.Equal(5, control.SubIndex);
            Assert.Equal("Control", control.Name);
        }
    }
}
