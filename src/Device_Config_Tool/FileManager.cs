/*
 * Loads and saves the tool's files through Windows open and save dialogs. A project is written and
 * read as XML, a firmware image is read as raw bytes, and a preset XML is read into a stringPreset
 * and then turned into a device-specific preset object. Each parameterless Deserialize method only
 * shows a dialog and hands the chosen path, or null on cancel, to its string overload, which
 * callers can also use directly. Preset building matches each module's CellName against tags and
 * passes the module to a private parser. The parser cuts a name out of the parentheses, caps its
 * length and takes an address from the module parameters.
 */
using System;
using System.Linq;

using System.Xml;
using System.Xml.Serialization;
using System.IO;
using Microsoft.Win32;
using System.Windows;

namespace Device_Config_Tool
{
    public class FileManager
    {
        /// <summary>
        /// Longest name kept for the VolumeMaster module; ParseVolume cuts longer names to their
        /// first 14 characters.
        /// </summary>
        private const int MaxMasterNameLength = 14;
        /// <summary>
        /// Name cap for every other parsed module: volumes 1 to 4, delays, switches and the switch
        /// input.
        /// </summary>
        private const int MaxParamNameLength = 10;

        /// <summary>
        /// Upper bounds that ParseDelay applies to the converted maximum delay, chosen per device:
        /// 1000 in the ADAU1452 branch and 400 in the ADAU1701 branch.
        /// </summary>
        private const int MaxDelay1452 = 1000;
        private const int MaxDelay1701 = 400;

        /// <summary>
        /// Holds no state; each call works only on its arguments and the dialogs it opens.
        /// </summary>
        public FileManager() { }

        /*      FUNCTIONS UTILIZZATE NELLA GUI PER LA GESTIONE DEL
         *          PROGETO      */
        public void SerializeProject(Proj project)
        {
            // Writes the whole Proj as XML to a path the user chooses; the serializer is built for
            // Proj, so only Proj's public serializable members reach the file.
            XmlSerializer xml_serialize = new XmlSerializer(typeof(Proj));

            // The suggested name is Project; the filter offers .prj, but the user may pick any
            // extension through All files.
            SaveFileDialog dialog = new SaveFileDialog
            {
                Filter = "Project (*.prj)|*.prj|All files (*.*)|*.*",
                FileName = "Project"
            };

            // ShowDialog returns a nullable bool, so comparing with true treats both cancel and
            // null as no save.
            if (dialog.ShowDialog() == true)
            {
                // FileMode.Create replaces an existing file of the same name, so a save overwrites
                // rather than appends.
                using (System.IO.FileStream fs = new System.IO.FileStream(dialog.FileName, System.IO.FileMode.Create))
                {
                    xml_serialize.Serialize(fs, project);
                }
            }
        }

        /// <summary>
        /// Asks the user for a .prj file and returns its Proj with the preset and update paths
        /// rebuilt as absolute paths. Returns null when the dialog is cancelled or reading fails.
        /// </summary>
        public Proj DeserializeProject()
        {
            // Stays null when the dialog is cancelled, and the final return then gives that null.
            Proj project = null;
            string path = null;

            /// libreri e oggetti necessari x deserializzazione.
            System.IO.FileStream fs;
            XmlSerializer xml_deserialize = new XmlSerializer(typeof(Proj));

            /// interfaccia grafica explorer.
            OpenFileDialog OpenProjectBrowser = new OpenFileDialog();
            OpenProjectBrowser.Filter = "Project (*.prj)|*.prj|All files (*.*)|*.*";


            if (OpenProjectBrowser.ShowDialog() == true)
            {
                /// Cartella in cui  stato aperto il file
                path = System.IO.Path.GetDirectoryName(OpenProjectBrowser.FileName);

                /// Ritorn il progetto deserializzato.
                try
                {
                    // DTDs are ignored and no resolver is set, so the reader fetches no external
                    // entities or documents while parsing.
                    using (fs = new System.IO.FileStream(OpenProjectBrowser.FileName, System.IO.FileMode.Open))
                    using (XmlReader reader = XmlReader.Create(fs, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }))
                    {
                        // The 'as' cast gives null for an object of another type; the member
                        // access below would then throw and reach the catch.
                        project = xml_deserialize.Deserialize(reader) as Proj;

                        // The project file stores preset names relative to its own folder, so each
                        // of the first Preset_Number entries gets that folder prefixed; e.g.
                        // folder proj and entry a.xml become proj\a.xml. Preset must hold at least
                        // Preset_Number entries, or the index error ends in the catch.
                        for (int i = 0; i < project.Preset_Number; i++)
                            project.Preset[i] = path + "\\" + project.Preset[i];

                        // The update name is made absolute only when FW_Enable is true; otherwise
                        // it is left as stored.
                        if (project.FW_Enable == true)
                        {
                            project.Update = path + "\\" + project.Update;
                        }
                    }
                }
                catch
                {
                    // Any exception from opening, parsing or rebuilding paths arrives here, so
                    // callers see only null and must check for it.
                    MessageBox.Show("Error reading project file.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return null;
                }
            }
            return project;
        }

        /// FUNZIONI UTILIZZATE NELLA GUI PER LA GESTIONE DEI PRESET
        /// E DELL'IMMAGINE DEL FIRMWARE
        /// In ingresso non acetta parametri ma apre un'interfaccia grafica
        /// per scegliere il file,
        public Update DeserializeUpdate()
        {
            /// Metodo explorer 
            OpenFileDialog OpenUpdateBrowser = new OpenFileDialog();
            // Only .bin files are offered; cancelling leaves filename null, and the overload turns
            // that into a null result.
            OpenUpdateBrowser.Filter = "Binary File (*.bin)|*.bin";
            string filename = null;

            if (OpenUpdateBrowser.ShowDialog() == true)
            {
                filename = OpenUpdateBrowser.FileName;
            }

            return DeserializeUpdate(filename);     /// passo al riferimento alla funzione serializer preset  
        }

        /// Funzione azionata da UI_input IN OVERLAOD in cui l'open browser si nasconde all'interno
        /// del file e viene passato direttamente il file da deserializzare.
        public Update DeserializeUpdate(String filename)
        {
            /// Utilizzata per il caso in cui si preleva dai campioni il file del firmware.
            Update update = new Update();

            /////////////////////////////////////////////////////////////////////////////////////////////////////////////
            /// Controllo se il browser  stato chiuso senza selezionare alcun file.
            if (filename == null)
            {
                // A null path means no file was chosen, so null is returned before any disk
                // access.
                return null;
            }

            /// Salvataggio dell'array di byte ed il suo size all'interno del dato update restituito.
            try
            {
                // The whole image is loaded into memory at once; any I/O error, such as a missing
                // file or denied access, goes to the catch.
                update.Data = File.ReadAllBytes(filename);
            }
            catch
            {
                MessageBox.Show("Error reading update file.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return null;
            }
            /////////////////////////////////////////////////////////////////////////////////////////////////////////////
            /// Controllo se l'update  stato letto correttamente
            if (filename == null)
            {
                return null;
            }
            if (update != null)
            {
                // Size mirrors the byte count and Name drops the directory; e.g. fw\image.bin
                // gives Name image.bin.
                update.Size = update.Data.Length;
                update.Name = Path.GetFileName(filename);
            }

            return update;
        }

        /// FUNZIONI UTILIZZATE NELLA GUI PER LA GESTIONE DEI PRESET
        /// E DEL PROJECT
        /// In ingresso non acetta parametri ma apre un'interfaccia grafica
        /// per scegliere il file,
        public object DeserializePreset()
        {
            /// oggetti necessari alla gestione dell GUI di selezione.
            OpenFileDialog OpenPresetBrowser = new OpenFileDialog();
            // Only .xml preset files are offered; the chosen path, or null on cancel, goes to the
            // overload.
            OpenPresetBrowser.Filter = "XML Files (*.xml)|*.xml";
            string filename = null;

            if (OpenPresetBrowser.ShowDialog() == true)
            {
                filename = OpenPresetBrowser.FileName;
            }

            return DeserializePreset(filename);     /// passo al riferimento alla funzione serializer preset  

        }

        /// Funzione azionata da UI_input IN OVERLOAD, in cui i parametri di input includo il 
        /// file stesso, il browser viene quindi nascosto.
        public object DeserializePreset(String filename)
        {
            // Stays null unless the IC name matches one of the two handled devices, so an unknown
            // device yields null without a message.
            object temp = null;
            stringPreset file = null;

            /// Controllo se il file non  stato selezionato
            if (filename == null)
            {
                return null;
            }

            // Read access with FileShare.Read lets other readers keep the file open while it is
            // parsed.
            using (System.IO.FileStream fs = new System.IO.FileStream(filename, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
            {
                /// Considero lo stringpreset come un oggetto ottenuto dalla deserizzazzione
                /// in cui sono contenuti i dati scritti inizialmente sul file e la possibilit di poter
                /// identificare tipo di device a cui  legato e le parti fuziona correttamente ed  
                /// ritorna il puntatore all'oggetto.
                try
                {
                    /// Deseriallizzazione del preset in cui la classe di deseriallizzazione
                    /// lavora sulla base della struttura dei campi dell'oggetto stringpreset
                    XmlSerializer deserializer = new XmlSerializer(typeof(stringPreset));
                    // Uses the same reader settings as project loading: DTDs ignored and no
                    // external resolution.
                    using (XmlReader reader = XmlReader.Create(fs, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }))
                    {
                        // Malformed XML and a failed cast both end in the catch below.
                        file = (stringPreset)deserializer.Deserialize(reader);
                    }

                }
                catch
                {
                    MessageBox.Show("Error reading preset file.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return null;
                }
            }

            /////////////////////////////////////////////////////////////////////////////////////////////////////////////
            /// Controllo se il preset  stato letto correttamente
            if (filename == null)
            {
                return null;
            }

            // The IC name picks the preset type and the tags and limits that apply; the string
            // comparison is exact and case-sensitive.
            if (file.IC.Name == "ADAU1701")
            {
                Preset_ADAU1701 preset = new Preset_ADAU1701();

                /// salva il filepath.
                preset.filePath = filename;

                /// NUOVO METODO.
                foreach (Register reg in file.IC.Register)
                {
                    // Only the register named Param becomes data memory; if several carry that
                    // name the last one wins, and if none does, DM is not assigned here.
                    if (reg.Name == "Param")
                    {
                        preset.DM = StringToByte(reg.Data, reg.Size);
                    }
                }

                // Program memory comes from the Program element and is converted using its
                // declared Size.
                preset.PM = StringToByte(file.IC.Program.Data, file.IC.Program.Size);
                /////////////////////////////////////////////////////////////////////////////////////////////////////////////

                foreach (Module mod in file.IC.Module)
                {
                    // Tags are found with Contains, so a cell name can match more than one tag and
                    // every matching branch runs. A later module with the same tag replaces an
                    // earlier result. This branch handles volumes, delays and switches only.
                    if (mod.CellName.Contains("[VolumeMaster]"))
                    {
                        // VolumeMaster gets the 14-character name limit; Volume1 to Volume4 use
                        // 10.
                        preset.VolumeMaster = ParseVolume(mod, MaxMasterNameLength);
                    }

                    if (mod.CellName.Contains("[Volume1]"))
                    {
                        preset.Volume1 = ParseVolume(mod, MaxParamNameLength);
                    }

                    if (mod.CellName.Contains("[Volume2]"))
                    {
                        preset.Volume2 = ParseVolume(mod, MaxParamNameLength);
                    }

                    if (mod.CellName.Contains("[Volume3]"))
                    {
                        preset.Volume3 = ParseVolume(mod, MaxParamNameLength);
                    }

                    if (mod.CellName.Contains("[Volume4]"))
                    {
                        preset.Volume4 = ParseVolume(mod, MaxParamNameLength);
                    }

                    if (mod.CellName.Contains("[Delay1]"))
                    {
                        // Delays in this branch are capped at MaxDelay1701.
                        preset.Delay1 = ParseDelay(mod, MaxParamNameLength, MaxDelay1701);
                    }

                    if (mod.CellName.Contains("[Delay2]"))
                    {
                        preset.Delay2 = ParseDelay(mod, MaxParamNameLength, MaxDelay1701);
                    }

                    if (mod.CellName.Contains("[Delay3]"))
                    {
                        preset.Delay3 = ParseDelay(mod, MaxParamNameLength, MaxDelay1701);
                    }

                    if (mod.CellName.Contains("[Delay4]"))
                    {
                        preset.Delay4 = ParseDelay(mod, MaxParamNameLength, MaxDelay1701);
                    }

                    if (mod.CellName.Contains("[Switch1]"))
                    {
                        // The device type selects which description rules ParseSwitch applies.
                        preset.Switch1 = ParseSwitch(mod, MaxParamNameLength, DeviceType.ADAU1701);
                    }

                    if (mod.CellName.Contains("[Switch2]"))
                    {
                        preset.Switch2 = ParseSwitch(mod, MaxParamNameLength, DeviceType.ADAU1701);
                    }

                    if (mod.CellName.Contains("[Switch3]"))
                    {
                        preset.Switch3 = ParseSwitch(mod, MaxParamNameLength, DeviceType.ADAU1701);
                    }

                    if (mod.CellName.Contains("[Switch4]"))
                    {
                        preset.Switch4 = ParseSwitch(mod, MaxParamNameLength, DeviceType.ADAU1701);
                    }
                }

                /// Restituisce l'oggetto 
                temp = preset;
            }
            else if (file.IC.Name == "ADAU1452")
            {
                Preset_ADAU1452 preset = new Preset_ADAU1452();

                /// salva il filepath
                preset.filePath = filename;

                /// NUOVO METODO.
                foreach (Register reg in file.IC.Register)
                {
                    // This branch reads two data memory blocks, each from its own register name.
                    if (reg.Name == "DM0 Data")
                    {
                        preset.DM0 = StringToByte(reg.Data, reg.Size);
                    }

                    if (reg.Name == "DM1 Data")
                    {
                        preset.DM1 = StringToByte(reg.Data, reg.Size);
                    }
                }

                preset.PM = StringToByte(file.IC.Program.Data, file.IC.Program.Size);

                /////////////////////////////////////////////////////////////////////////////////////////////////////////////

                foreach (Module mod in file.IC.Module)
                {


                    // SwitchInput is matched without brackets, so any cell name containing that
                    // text is parsed as the switch input.
                    if (mod.CellName.Contains("SwitchInput"))
                    {
                        preset.SwichInput = ParseSwitchInput(mod, MaxParamNameLength);
                    }

                    if (mod.CellName.Contains("[VolumeMaster]"))
                    {
                        preset.VolumeMaster = ParseVolume(mod, MaxMasterNameLength);
                    }

                    if (mod.CellName.Contains("[Volume1]"))
                    {
                        preset.Volume1 = ParseVolume(mod, MaxParamNameLength);
                    }

                    if (mod.CellName.Contains("[Volume2]"))
                    {
                        preset.Volume2 = ParseVolume(mod, MaxParamNameLength);
                    }

                    if (mod.CellName.Contains("[Volume3]"))
                    {
                        preset.Volume3 = ParseVolume(mod, MaxParamNameLength);
                    }

                    if (mod.CellName.Contains("[Volume4]"))
                    {
                        preset.Volume4 = ParseVolume(mod, MaxParamNameLength);
                    }

                    if (mod.CellName.Contains("[Mute1]"))
                    {
                        // Mute entries keep the address of the second module parameter, not the
                        // first as the other tags do, so the module needs at least two parameters.
                        preset.Mute1 = mod.Algorithm.ModuleParameter[1].Address;
                    }

                    if (mod.CellName.Contains("[Mute2]"))
                    {
                        preset.Mute2 = mod.Algorithm.ModuleParameter[1].Address;
                    }

                    if (mod.CellName.Contains("[Mute3]"))
                    {
                        preset.Mute3 = mod.Algorithm.ModuleParameter[1].Address;
                    }

                    if (mod.CellName.Contains("[Mute4]"))
                    {
                        preset.Mute4 = mod.Algorithm.ModuleParameter[1].Address;
                    }

                    if (mod.CellName.Contains("[LevelIndicator1]"))
                    {
                        // Level indicators and read-backs store only the first parameter's
                        // address; no name is taken from the cell name.
                        preset.LevelIndicator1 = mod.Algorithm.ModuleParameter[0].Address;
                    }

                    if (mod.CellName.Contains("[LevelIndicator2]"))
                    {
                        preset.LevelIndicator2 = mod.Algorithm.ModuleParameter[0].Address;
                    }

                    if (mod.CellName.Contains("[LevelIndicator3]"))
                    {
                        preset.LevelIndicator3 = mod.Algorithm.ModuleParameter[0].Address;
                    }

                    if (mod.CellName.Contains("[LevelIndicator4]"))
                    {
                        preset.LevelIndicator4 = mod.Algorithm.ModuleParameter[0].Address;
                    }

                    if (mod.CellName.Contains("[ReadBack1]"))
                    {
                        preset.ReadBack1 = mod.Algorithm.ModuleParameter[0].Address;
                    }

                    if (mod.CellName.Contains("[ReadBack2]"))
                    {
                        preset.ReadBack2 = mod.Algorithm.ModuleParameter[0].Address;
                    }

                    if (mod.CellName.Contains("[ReadBack3]"))
                    {
                        preset.ReadBack3 = mod.Algorithm.ModuleParameter[0].Address;
                    }

                    if (mod.CellName.Contains("[ReadBack4]"))
                    {
                        preset.ReadBack4 = mod.Algorithm.ModuleParameter[0].Address;
                    }

                    if (mod.CellName.Contains("[Delay1]"))
                    {
                        // Delays in this branch are capped at MaxDelay1452 instead of the ADAU1701
                        // limit.
                        preset.Delay1 = ParseDelay(mod, MaxParamNameLength, MaxDelay1452);
                    }

                    if (mod.CellName.Contains("[Delay2]"))
                    {
                        preset.Delay2 = ParseDelay(mod, MaxParamNameLength, MaxDelay1452);
                    }

                    if (mod.CellName.Contains("[Delay3]"))
                    {
                        preset.Delay3 = ParseDelay(mod, MaxParamNameLength, MaxDelay1452);
                    }

                    if (mod.CellName.Contains("[Delay4]"))
                    {
                        preset.Delay4 = ParseDelay(mod, MaxParamNameLength, MaxDelay1452);
                    }

                    if (mod.CellName.Contains("[Switch1]"))
                    {
                        preset.Switch1 = ParseSwitch(mod, MaxParamNameLength, DeviceType.ADAU1452);
                    }

                    if (mod.CellName.Contains("[Switch2]"))
                    {
                        preset.Switch2 = ParseSwitch(mod, MaxParamNameLength, DeviceType.ADAU1452);
                    }

                    if (mod.CellName.Contains("[Switch3]"))
                    {
                        preset.Switch3 = ParseSwitch(mod, MaxParamNameLength, DeviceType.ADAU1452);
                    }

                    if (mod.CellName.Contains("[Switch4]"))
                    {
                        preset.Switch4 = ParseSwitch(mod, MaxParamNameLength, DeviceType.ADAU1452);
                    }
                }

                /// Restituisce l'oggetto 
                temp = preset;
            }

            // Returns a Preset_ADAU1701, a Preset_ADAU1452 or null, so callers must test the
            // runtime type before casting.
            return temp;
        }

        /// <summary>
        /// Parses a comma-separated list of hex byte values into an array of exactly size bytes,
        /// with spaces inside each item ignored. E.g. str "00, 1A,FF" with size 3 gives {0x00,
        /// 0x1A, 0xFF}. Items past size are ignored, and a size larger than the item count makes
        /// s[j] throw.
        /// </summary>
        private byte[] StringToByte(string str, int size)
        {
            /// str: stringa di input da trasformare in array di byte.
            /// size: dimensione dell array in output.

            string[] s = str.Split(',');    ///      elementi str di tipo string da convertire in singoli valori di tipo byte
            byte[] bytes = new byte[size];

            /// Assegna i valori degli array di stringhe ai valori dell'array di byte.
            for (int j = 0; j < size; ++j)
            {
                // Replace removes spaces anywhere in the item, and base-16 parsing raises an
                // overflow for values above FF.
                bytes[j] = Convert.ToByte(s[j].Replace(" ", ""), 16);
            }
            return bytes;      /// restituisce l'array di byte corrispondente alla stringa di input.
        }

        /// <summary>
        /// Builds a Volume from a cell name of the form tag(name). The text between the first '('
        /// and the next ')' becomes the name, cut to MaxNameLength. E.g.
        /// "[Volume1](FrontLeftSpeaker)" with limit 10 gives name FrontLeftS and size 10. Without
        /// both brackets, the Volume is returned with none of its fields set here.
        /// </summary>
        private Volume ParseVolume(Module mod, int MaxNameLength)
        {
            Volume volume = new Volume();

            if (mod.CellName.Contains("(") && mod.CellName.Contains(")"))
            {
                int start = mod.CellName.IndexOf('(', 0);
                int end = mod.CellName.IndexOf(')', start);

                if (start != 0 && end != 0)
                {
                    /// Contiene il nome del volume
                    string stringName = mod.CellName.Substring(start + 1, (end - start - 1));

                    /// Controllo di massimo numero di caratteri per il nome del volume
                    int length = stringName.Length;

                    if (length > MaxNameLength)
                    {
                        length = MaxNameLength;
                    }

                    // The stored size is the truncated length, so it always matches the length of
                    // Volume_Name.
                    volume.Volume_Name_Size = length;
                    volume.Volume_Name = stringName.Substring(0, length);
                    // The address comes from the first module parameter, so the module must have
                    // at least one.
                    volume.Volume_ADDR = mod.Algorithm.ModuleParameter[0].Address;
                }
            }
            return volume;
        }

        /// <summary>
        /// Uses the same bracket parsing and truncation as ParseVolume to fill the SwitchInput
        /// name, its size and the first parameter's address.
        /// </summary>
        private SwitchInput ParseSwitchInput(Module mod, int MaxNameLength)
        {
            SwitchInput switchInput = new SwitchInput();

            if (mod.CellName.Contains("(") && mod.CellName.Contains(")"))
            {
                int start = mod.CellName.IndexOf('(', 0);
                int end = mod.CellName.IndexOf(')', start);

                if (start != 0 && end != 0)
                {
                    /// Contiene il nome dello switch input
                    string stringName = mod.CellName.Substring(start + 1, (end - start - 1));

                    /// Controllo di massimo numero di caratteri per il nome dello switch input
                    int length = stringName.Length;

                    if (length > MaxNameLength)
                    {
                        length = MaxNameLength;
                    }

                    switchInput.SwitchInput_Name_Size = length;
                    switchInput.SwitchInput_Name = stringName.Substring(0, length);
                    switchInput.SwitchInput_ADDR = mod.Algorithm.ModuleParameter[0].Address;
                }
            }

            return switchInput;
        }

        /// <summary>
        /// Parses and truncates the switch name as ParseVolume does. It then takes the first module
        /// parameter's address only when the algorithm description contains "Mono( 2 )" or "Stereo(
        /// 2 )". Any other description, or a device type other than the two handled, stores 0xFFFF.
        /// </summary>
        private Switch ParseSwitch(Module mod, int MaxNameLength, DeviceType device)
        {
            Switch switchvalue = new Switch();

            if (mod.CellName.Contains("(") && mod.CellName.Contains(")"))
            {
                int start = mod.CellName.IndexOf('(', 0);
                int end = mod.CellName.IndexOf(')', start);

                if (start != 0 && end != 0)
                {
                    /// Contiene il nome dello switch
                    string stringName = mod.CellName.Substring(start + 1, (end - start - 1));

                    /// Controllo di massimo numero di caratteri per il nome dello switch
                    int length = stringName.Length;

                    if (length > MaxNameLength)
                    {
                        length = MaxNameLength;
                    }

                    /// memorizza al nome dello switch
                    switchvalue.Switch_Name_Size = length;
                    switchvalue.Switch_Name = stringName.Substring(0, length);

                    // The name is already stored at this point; only the address depends on the
                    // description text.
                    string description = mod.Algorithm.Description;

                    if (device == DeviceType.ADAU1701)
                    {
                        if (description.Contains("Mono( 2 )"))
                        {
                            switchvalue.Switch_ADDR = mod.Algorithm.ModuleParameter[0].Address;
                        }
                        else if (description.Contains("Stereo( 2 )"))
                        {
                            switchvalue.Switch_ADDR = mod.Algorithm.ModuleParameter[0].Address;
                        }
                        else
                        {
                            switchvalue.Switch_ADDR = 0xFFFF;       ///  assegno un valore arbitrario strano nel caso non identifichi correttamente
                        }
                    }
                    else if (device == DeviceType.ADAU1452)
                    {
                        if (description.Contains("Mono( 2 )"))
                        {
                            switchvalue.Switch_ADDR = mod.Algorithm.ModuleParameter[0].Address;
                        }
                        else if (description.Contains("Stereo( 2 )"))
                        {
                            switchvalue.Switch_ADDR = mod.Algorithm.ModuleParameter[0].Address;
                        }
                        else
                        {
                            switchvalue.Switch_ADDR = 0xFFFF;       ///  assegno un valore arbitrario strano nel caso non identifichi correttamente
                        }
                    }
                    else
                    {
                        switchvalue.Switch_ADDR = 0xFFFF;           /// assegno un valore arbitrario strano nel caso non identifichi correttamente
                    }
                }
            }

            return switchvalue;
        }

        /// <summary>
        /// Parses cell names of the form tag(name;max): the name lies between '(' and ';', and the
        /// maximum between ';' and ')'. The maximum is scaled and capped. E.g.
        /// "[Delay1](Rear;4800)" gives name Rear and 4800 / 48.0 * 10.0 = 1000. That is kept at
        /// 1000 with MaxDelay 1000 and cut to 400 with MaxDelay 400.
        /// </summary>
        private Delay ParseDelay(Module mod, int MaxNameLength, int MaxDelay)
        {
            Delay delay = new Delay();

            if (mod.CellName.Contains("(") && mod.CellName.Contains(";") && mod.CellName.Contains(")"))
            {
                int start = mod.CellName.IndexOf('(', 0);
                // Both ';' and ')' are searched from the '(' position onward.
                int mid = mod.CellName.IndexOf(';', start);
                int end = mod.CellName.IndexOf(')', start);

                if (start != 0 && mid != 0 && end != 0)
                {
                    /// Contiene il nome del Delay                    
                    string stringName = mod.CellName.Substring(start + 1, (mid - start - 1));

                    /// Contiene il tempo massimo del delay
                    string stringMaxDelay = mod.CellName.Substring(mid + 1, (end - mid - 1));


                    /// Controllo di massimo numero di caratteri per il nome del delay
                    int length = stringName.Length;

                    if (length > MaxNameLength)
                    {
                        length = MaxNameLength;
                    }

                    /// Estrae il valore massimo del delay
                    int tempDelay;

                    // On text that is not a whole integer, TryParse leaves tempDelay at 0, so the
                    // stored maximum becomes 0.
                    Int32.TryParse(stringMaxDelay, out tempDelay);
                    // The cast truncates toward zero; e.g. 100 gives 100 / 48.0 * 10.0 = 20.83,
                    // stored as 20.
                    tempDelay = (int)(tempDelay / 48.0 * 10.0);

                    // Capping happens after scaling, so the limit applies to the converted value,
                    // not to the number in the cell name.
                    if (tempDelay > MaxDelay)
                    {
                        tempDelay = MaxDelay;
                    }

                    delay.Delay_Name_Size = length;
                    delay.Delay_Name = stringName.Substring(0, length);
                    // Address and maximum are set together with the name; if the bracket checks
                    // fail, the Delay is returned without them.
                    delay.Delay_ADDR = mod.Algorithm.ModuleParameter[0].Address;
                    delay.Delay_MAX = tempDelay;
                }
            }

            return delay;
        }
    }
}
