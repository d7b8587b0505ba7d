/*
 * Checks that two XML formats deserialize into the expected objects. A hand-written preset
 * document is read as stringPreset, and a Proj is first written with XmlSerializer and then read
 * back. Both go through the private Read helper, so both paths use the same reader settings.
 */
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Device_Config_Tool;
using Xunit;

namespace Device_Config_Tool.Tests
{
    public class FileFormatTests
    {
        // As FileManager reads presets and projects.
        private static T Read<T>(Stream stream)
        {
            XmlSerializer deserializer = new XmlSerializer(typeof(T));
            // DtdProcessing.Ignore skips a DOCTYPE instead of throwing on it, and a null
            // XmlResolver keeps the reader from fetching any external resource the document names.
            using (XmlReader reader = XmlReader.Create(stream, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }))
            {
                return (T)deserializer.Deserialize(reader);
            }
        }

        [Fact]
        public void PresetExportIsRead()
        {
            // Each Data value is bytes written as text with a trailing comma and space, and the
            // assertions below expect that string back unchanged, trailing separator included.
            string xml =
                "<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
                "<Schematic><IC><Name>ADAU1452</Name>" +
                "<Program><Name>Program Data</Name><Address>49152</Address><Size>4</Size><Data>0x00, 0x01, 0xC0, 0xFF, </Data></Program>" +
                "<Register><Name>DM0 Data</Name><Address>0</Address><Size>4</Size><Data>0x00, 0x00, 0x00, 0x10, </Data></Register>" +
                "<Register><Name>DM1 Data</Name><Address>24576</Address><Size>8</Size><Data>0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, </Data></Register>" +
                "<Module><CellName>[Volume1](Vol 1)</CellName><Algorithm><Description>Single slew ext vol</Description>" +
                "<ModuleParameter><Name>SWGain</Name><Address>24</Address><Value>1</Value></ModuleParameter></Algorithm></Module>" +
                "</IC></Schematic>";

            // The test depends on stringPreset accepting Schematic as its root element name, since
            // XmlSerializer throws on a root element it does not expect.
            stringPreset preset = Read<stringPreset>(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(xml)));

            Assert.Equal("ADAU1452", preset.IC.Name);
            Assert.Equal(4, preset.IC.Program.Size);
            Assert.Equal("0x00, 0x01, 0xC0, 0xFF, ", preset.IC.Program.Data);
            // The two Register elements must come back as items 0 and 1 in document order.
            Assert.Equal(new[] { "DM0 Data", "DM1 Data" }, new[] { preset.IC.Register[0].Name, preset.IC.Register[1].Name });
            Assert.Equal(8, preset.IC.Register[1].Size);
            Assert.Equal("0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, ", preset.IC.Register[1].Data);
            Assert.Equal("[Volume1](Vol 1)", preset.IC.Module[0].CellName);
            // Address comes from the deepest path, Module, Algorithm, ModuleParameter, so this
            // checks that every nested level maps.
            Assert.Equal(24, preset.IC.Module[0].Algorithm.ModuleParameter[0].Address);
        }

        [Fact]
        public void SavedProjectIsRead()
        {
            Proj saved = new Proj
            {
                Type = DeviceType.ADAU1701,
                StartScr_1st = "Hello",
                StartScr_2nd = "World",
                MainScr_1st = "Main",
                OutputXLR1 = true,
                Preset_Number = 2,
                FW_Enable = true,
                Update = "ADAU1701_fw.bin"
            };
            // Assigning indexes 0 and 1 directly relies on Proj creating a Preset array with at
            // least two slots.
            saved.Preset[0] = "a.xml";
            saved.Preset[1] = "b.xml";
            MemoryStream file = new MemoryStream();
            new XmlSerializer(typeof(Proj)).Serialize(file, saved);
            // Rewinding is needed because Serialize leaves the position at the end, where Read
            // would find no data.
            file.Position = 0;

            Proj read = Read<Proj>(file);

            // XmlSerializer writes enum values by member name, so this also checks that the name
            // maps back to ADAU1701.
            Assert.Equal(DeviceType.ADAU1701, read.Type);
            Assert.Equal(new[] { "Hello", "World", "Main" }, new[] { read.StartScr_1st, read.StartScr_2nd, read.MainScr_1st });
            // OutputXLR2 to OutputXLR4 are never set on saved, so this expects them to come back
            // false.
            Assert.Equal(new[] { true, false, false, false }, new[] { read.OutputXLR1, read.OutputXLR2, read.OutputXLR3, read.OutputXLR4 });
            Assert.Equal(2, read.Preset_Number);
            Assert.Equal(new[] { "a.xml", "b.xml" }, new[] { read.Preset[0], read.Preset[1] });
            Assert.True(read.FW_Enable);
            Assert.Equal("ADAU1701_fw.bin", read.Update);
        }
    }
}
