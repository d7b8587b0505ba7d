/*
 * Maps an XML document rooted at Schematic onto objects through XmlSerializer attributes. The root
 * holds one IC, which holds a name, one Program, and repeated Register and Module elements. Each
 * Module carries a cell name and an Algorithm whose repeated ModuleParameter elements give a name,
 * an address and a numeric value. Program and Register have the same shape and keep their payload
 * as text in Data, next to a Size element.
 */
using System;
using System.Xml.Serialization;

namespace Device_Config_Tool
{
    [Serializable, XmlRoot("Program")]
    public class Program
    {
        [XmlElement(ElementName = "Name")]
        public string Name { get; set; }
        /// <summary>
        /// Read as an XML integer, so the element text must be a plain decimal number or
        /// deserialization throws.
        /// </summary>
        [XmlElement(ElementName = "Address")]
        public int Address { get; set; }
        [XmlElement(ElementName = "Size")]
        public int Size { get; set; }
        /// <summary>
        /// Kept as the raw element text, and nothing here converts it to bytes.
        /// </summary>
        [XmlElement(ElementName = "Data")]
        public string Data { get; set; }
    }

    /* ***************************************************************************************** */
    [Serializable, XmlRoot("Register")]
    public class Register
    {
        [XmlElement(ElementName = "Name")]
        public string Name { get; set; }
        [XmlElement(ElementName = "Address")]
        public int Address { get; set; }
        [XmlElement(ElementName = "Size")]
        public int Size { get; set; }
        [XmlElement(ElementName = "Data")]
        public string Data { get; set; }
    }

    /* ***************************************************************************************** */
    [Serializable, XmlRoot("Module")]
    public class Module
    {
        [XmlElement("CellName", typeof(string))]
        public string CellName { get; set; }
        [XmlElement("Algorithm", typeof(Algorithm))]
        public Algorithm Algorithm { get; set; }
    }

    [Serializable, XmlRoot("Algorithm")]
    public class Algorithm
    {
        [XmlElement("Description", typeof(string))]
        public string Description { get; set; }
        /// <summary>
        /// Marked with XmlElement and no array wrapper, so each ModuleParameter element sits
        /// directly inside Algorithm and becomes one array entry.
        /// </summary>
        [XmlElement("ModuleParameter", typeof(ModuleParameter))]
        public ModuleParameter[] ModuleParameter { get; set; }
    }

    [Serializable, XmlRoot("ModuleParameter")]
    public class ModuleParameter
    {
        [XmlElement(ElementName = "Name")]
        public string Name { get; set; }
        [XmlElement(ElementName = "Address")]
        public int Address { get; set; }
        /// <summary>
        /// Read as an XML double, which uses a dot as the decimal separator whatever the current
        /// culture is.
        /// </summary>
        [XmlElement(ElementName = "Value")]
        public double Value { get; set; }
    }

    /* ***************************************************************************************** */
    [Serializable, XmlRoot("IC")]
    public class IC
    {
        [XmlElement("Name", typeof(string))]
        public string Name { get; set; }
        [XmlElement("Program", typeof(Program))]
        public Program Program { get; set; }
        /// <summary>
        /// Register and Module elements repeat directly under IC with no wrapper element, one array
        /// entry per element, in document order.
        /// </summary>
        [XmlElement("Register", typeof(Register))]
        public Register[] Register { get; set; }
        [XmlElement("Module", typeof(Module))]
        public Module[] Module { get; set; }
    }

    /* ***************************************************************************************** */
    [Serializable, XmlRoot("Schematic")]
    public class stringPreset
    {
        [XmlElement("IC", typeof(IC))]
        public IC IC { get; set; }
    }
}
