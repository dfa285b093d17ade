/*
 * Keeps named sections of typed parameters (integer, double, string) and moves them to and from an
 * XML layout. ParameterSectionDocument builds one ParameterSection per child of the root, and each
 * section reads its values child together with its configuration child to create the parameters.
 * Update changes a value by key. saveConfigurationFile rebuilds the XML by passing each section
 * through ToXML and CreateXMLSection. Spaces, parentheses and commas are not allowed in XML
 * element names, so on save they become '_', '8', '9' and '0', and on load the reverse mapping
 * turns those characters back.
 */
using System;
using System.Linq;
using System.Windows;
using System.Xml;
using System.Globalization;
using System.Collections.Generic;
using System.ComponentModel;

namespace WpfHairStudio
{
    /// <summary>
    /// Parameters are split across three dictionaries by value type, each keyed by the display form
    /// of the parameter name.
    /// </summary>
    public class ParameterSection
    {
        public Dictionary<string, AppParameterInt> paramsInteger;
        public Dictionary<string, AppParameterDouble> paramsDouble;
        public Dictionary<string, AppParameterString> paramsString;
        /// <summary>
        /// Each Add overload raises this by one, so it counts parameters across all three
        /// dictionaries, and nothing shown lowers it.
        /// </summary>
        public int Count;
        public string SectionName = "";
        public int TabIndexNoType = 0;
        /// <summary>
        /// Converts an element name back to display text, so "Gain_8dB9" becomes "Gain (dB)".
        /// </summary>
        public ParameterSection(string SectionName)
        {
            this.SectionName = SectionName;
            this.SectionName = this.SectionName.Replace('_', ' ');
            this.SectionName = this.SectionName.Replace('8', '(');
            this.SectionName = this.SectionName.Replace('9', ')');
            this.SectionName = this.SectionName.Replace('0', ',');
            paramsInteger = new Dictionary<string, AppParameterInt>();
            paramsDouble = new Dictionary<string, AppParameterDouble>();
            paramsString = new Dictionary<string, AppParameterString>();
            Count = 0;
        }
        /// <summary>
        /// The dictionaries are searched in the order integer, double, string, and the first match
        /// is updated. TryGetValue leaves the out value null on a miss, which is why each branch
        /// checks for null. Returns false when no dictionary holds the key. Bad number text throws
        /// FormatException from the current-culture parse.
        /// </summary>
        public bool Update(string key,string value)
        {
            AppParameterInt p1;
            paramsInteger.TryGetValue(key, out p1);
            if (p1!=null)
            {
                p1.Value = int.Parse(value);
                return true;
            }
            else
            {
                AppParameterDouble p2;
                paramsDouble.TryGetValue(key, out p2);
                if (p2 != null)
                {
                    p2.Value = double.Parse(value);
                    return true;
                }
                else
                {
                    AppParameterString p3;
                    paramsString.TryGetValue(key, out p3);
                    if (p3 != null)
                    {
                        p3.Value = value;
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// The first child of the section element must hold the values and the second the
        /// configuration, matching the order CreateXMLSection writes them in.
        /// </summary>
        public ParameterSection(XmlNode root) : this(root.Name)
        {
            try
            {
                XmlNode ValuesSection = root.ChildNodes[0];
                XmlNode ConfigurationSection = root.ChildNodes[1];
                for (int j = 0; j < ValuesSection.ChildNodes.Count; j++)
                {
                    XmlNode ParamValue = ValuesSection.ChildNodes[j];
                    string Key = ParamValue.Name;
                    // The configuration element is looked up by the raw element name, before the
                    // key is mapped to display form, because saved configuration names use the
                    // encoded form.
                    XmlNode ParamConfiguration = ConfigurationSection.SelectSingleNode(Key + ".Configuration");
                    Key = Key.Replace('_', ' ');
                    Key = Key.Replace('8', '(');
                    Key = Key.Replace('9', ')');
                    Key = Key.Replace('0', ',');
                    // A value with no matching configuration element is skipped without any error.
                    if (ParamConfiguration != null)
                    {
                        string type = ParamConfiguration.SelectSingleNode("Type").InnerText;
                        string Default = ParamConfiguration.SelectSingleNode("DefaultValue").InnerText;
                        XmlNode PossibleValuesSection = ParamConfiguration.SelectSingleNode("PossibleValues");
                        // A Min child selects the range form; otherwise every child of
                        // PossibleValues, written as P0, P1 and so on, becomes one list entry.
                        bool Ranges = PossibleValuesSection.SelectSingleNode("Min") != null;
                        if (type.Equals("Integer"))
                        {
                            if (Ranges)
                            {
                                int[] Range = new int[2];
                                Range[0] = int.Parse(PossibleValuesSection.SelectSingleNode("Min").InnerText);
                                Range[1] = int.Parse(PossibleValuesSection.SelectSingleNode("Max").InnerText);
                                AppParameterInt appParameterIntRange = new AppParameterInt(Key, int.Parse(Default), Range[0], Range[1]);
                                // The stored current value is applied after construction, so it
                                // replaces the default as the parameter's value.
                                appParameterIntRange.Value = int.Parse(ParamValue.InnerText);
                                this.Add(appParameterIntRange);
                            }
                            else
                            {

                                int[] numericList = new int[PossibleValuesSection.ChildNodes.Count];
                                for (int k = 0; k < PossibleValuesSection.ChildNodes.Count; k++)
                                {
                                    numericList[k] = int.Parse(PossibleValuesSection.ChildNodes[k].InnerText);
                                }
                                AppParameterInt appParameterIntCombo = new AppParameterInt(Key, int.Parse(Default),numericList);
                                appParameterIntCombo.Value = int.Parse(ParamValue.InnerText);
                                this.Add(appParameterIntCombo);
                            }
                        }
                        else if (type.Contains("Float"))
                        {
                            if (Ranges)
                            {
                                double[] Range = new double[2];
                                Range[0] = double.Parse(PossibleValuesSection.SelectSingleNode("Min").InnerText);
                                Range[1] = double.Parse(PossibleValuesSection.SelectSingleNode("Max").InnerText);
                                AppParameterDouble appParameterDoubleRange = new AppParameterDouble(Key, double.Parse(Default), Range[0], Range[1],"#.00");
                                appParameterDoubleRange.Value = double.Parse(ParamValue.InnerText);
                                this.Add(appParameterDoubleRange);
                            }
                            else
                            {

                                double[] numericList = new double[PossibleValuesSection.ChildNodes.Count];
                                for (int k = 0; k < PossibleValuesSection.ChildNodes.Count; k++)
                                {
                                    numericList[k] = double.Parse(PossibleValuesSection.ChildNodes[k].InnerText);
                                }
                                AppParameterDouble appParameterDoubleCombo = new AppParameterDouble(Key, double.Parse(Default), numericList,"0.00");
                                appParameterDoubleCombo.Value = double.Parse(ParamValue.InnerText);
                                this.Add(appParameterDoubleCombo);
                            }
                        }
                        else
                        {
                            string[] StringList = new string[PossibleValuesSection.ChildNodes.Count];
                            for (int k = 0; k < PossibleValuesSection.ChildNodes.Count; k++)
                            {
                                StringList[k] = PossibleValuesSection.ChildNodes[k].InnerText;
                            }
                            AppParameterString appParameterString = new AppParameterString(Key, Default, StringList);
                            appParameterString.Value = ParamValue.InnerText;
                            this.Add(appParameterString);
                        }

                    }
                }
            }
            catch(System.Exception e)
            {
                // A missing Type, DefaultValue or PossibleValues child causes a
                // NullReferenceException, and bad numbers cause a FormatException; either one
                // leaves the constructor, so the caller never gets a partly built section.
                throw e;
            }
        }
        /// <summary>
        /// Dictionary.Add throws ArgumentException on a repeated key, but only within one type, so
        /// the same key can exist as both integer and double, and Update would then reach the
        /// integer one.
        /// </summary>
        public void Add(AppParameterInt p)
        {
            this.paramsInteger.Add(p.Key,p);
            Count++;
        }
        public void Add(AppParameterDouble p)
        {
            this.paramsDouble.Add(p.Key, p);
            Count++;
        }
        public void Add(AppParameterString p)
        {
            paramsString.Add(p.Key, p);
            Count++;
        }
        /// <summary>
        /// Parameters are written grouped by type, integers first, so saved order can differ from
        /// the order in the loaded file.
        /// </summary>
        public XmlNode ToXML(XmlDocument doc)
        {
            List<AppParameter> AppParameters = new List<AppParameter>();
            AppParameters.AddRange(paramsInteger.Values);
            AppParameters.AddRange(paramsDouble.Values);
            AppParameters.AddRange(paramsString.Values);
            return ParameterSectionDocument.CreateXMLSection(doc,SectionName, AppParameters.ToArray());
        }
        /// <summary>
        /// The indexer throws KeyNotFoundException when the key is absent or stored under another
        /// type.
        /// </summary>
        public int getValueInt(string Key)
        {
            return paramsInteger[Key].Value;
        }
        public double getValueDouble(string Key)
        {
            return paramsDouble[Key].Value;
        }
        public string getValueString(string Key)
        {
            return paramsString[Key].Value;
        }
        /// <summary>
        /// Values come in the dictionary's enumeration order, so indexes line up with
        /// paramsInteger.Values.
        /// </summary>
        public int[] getCurrentIntegerValues()
        {
            AppParameterInt[] IntegerParams = paramsInteger.Values.ToArray();
            int[] Values = new int[IntegerParams.Length];
            for (int i = 0; i < IntegerParams.Length; i++)
                Values[i] = IntegerParams[i].Value;
            return Values;
        }
        public double[] getCurrentDoubleValues()
        {
            AppParameterDouble[] DoubleParams = paramsDouble.Values.ToArray();
            double[] Values = new double[DoubleParams.Length];
            for (int i = 0; i < DoubleParams.Length; i++)
                Values[i] = DoubleParams[i].Value;
            return Values;
        }
        public string[] getCurrentStringValues()
        {
            AppParameterString[] StringParams = paramsString.Values.ToArray();
            string[] Values = new string[StringParams.Length];
            for (int i = 0; i < StringParams.Length; i++)
                Values[i] = StringParams[i].Value;
            return Values;
        }
    }
    public class ParameterSectionDocument
    {
        /// <summary>
        /// The settings path is built from the desktop folder by plain string concatenation with
        /// backslash separators.
        /// </summary>
        public static string DefaultSettingsFolder = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory) + "\\talreFen_App_Settings";
        public static string DefaultFileLocation = DefaultSettingsFolder + "\\DefaultHARRTSv12AppSettings.xml";
        /// <summary>
        /// GetResolutions replaces both arrays with the dimensions it generates, index-aligned with
        /// its returned strings.
        /// </summary>
        public static int[] maxWidth = { 320, 640, 720, 720, 1280, 1440, 1920, 2048, 4096 };
        public static int[] maxHeight = { 240, 480, 480, 576, 720, 1080, 1080, 1080, 2160 };
        public static string[] BaudRate = { "4800", "9600", "19200", "38400", "57600", "115200", "230400", "460800", "500000" };
        public Dictionary<string, ParameterSection> Sections; //All Application Sections
        /* Parse Document from file intialization */
        public ParameterSectionDocument(XmlNode root)
        {
            // Sections are keyed by the mapped section name, and two root children that map to the
            // same name throw on Add.
            Sections = new Dictionary<string, ParameterSection>();            
            for (int i = 0; i < root.ChildNodes.Count; i++)
            {
                ParameterSection p = new ParameterSection(root.ChildNodes[i]);
                Sections.Add(p.SectionName, p);
            }
        }        
        /// <summary>
        /// Trims the whole string and then each piece before parsing with the current culture, so "
        /// 1.5, 2 ,3" split on ',' gives {1.5, 2, 3}. An empty piece, such as one left by a
        /// trailing delimiter, throws FormatException.
        /// </summary>
        public static double[] ParseDoubleArray(string array, char delimiter)
        { /* Parse Double Array */
            array = array.Trim();
            string[] split = array.Split(delimiter);
            double[] d = new double[split.Length];
            for (int i = 0; i < d.Length; i++)
            {
                d[i] = double.Parse(split[i].Trim());
            }
            return d;
        }
        static string[] getCurrentCultures()
        {   /* Get cultures*/
            // Returns only the culture names, in the order GetCultures lists them.
            CultureInfo[] Win32Cultures = CultureInfo.GetCultures(CultureTypes.InstalledWin32Cultures);
            string[] cultures = new string[Win32Cultures.Length];
            for (int i = 0; i < Win32Cultures.Length; i++)
                cultures[i] = Win32Cultures[i].Name;
            return cultures;
        }
        /// <summary>
        /// The bounds are checked before each step, so the last entry is the first one reaching
        /// either maximum. For 16:9, multiplier 10 and a maximum of 200x200, the output is "160X90"
        /// and "320X180". The loop ends only once width or height reaches its maximum, which relies
        /// on positive aspect values and a positive multiplier.
        /// </summary>
        static string[] GetResolutions(int AspectRatioWidth,int AspectRatioHeight,int Multiplier,int MaxResolutionWidth,int MaxResolutionHeight)
        { /* Fill Resolutions */
            List<string> Resolutions = new List<string> { };
            List<int> widths = new List<int> { };
            List<int> heights = new List<int> { };
            int width = 0, height = 0;
            while (width < MaxResolutionWidth && height< MaxResolutionHeight)
            {
                width = Multiplier * AspectRatioWidth;
                height = Multiplier * AspectRatioHeight;
                widths.Add(width);
                heights.Add(height);
                Resolutions.Add(width.ToString() + "X" + height.ToString());
                Multiplier += 10;
            }           
            ParameterSectionDocument.maxWidth = widths.ToArray();
            ParameterSectionDocument.maxHeight = heights.ToArray();
            return Resolutions.ToArray();
        }
        /// <summary>
        /// Noblocks is 512+256+128+64 = 960. For num = 1024, 512, ... 2, the ratios lob/num are
        /// collected for lob = 1, 17, 33, ... 945, keeping only those where lob &lt; num, so num =
        /// 2 adds just 0.5. The list is sorted, 1.0 is appended last, and Distinct drops repeated
        /// ratios while keeping the sorted order.
        /// </summary>
        private static double[] GPUUtilisationFill()
        {
            int CUDAResolution = 1024;            
            int Noblocks = (CUDAResolution / 2) + (CUDAResolution / 4) + (CUDAResolution / 8) + (CUDAResolution / 16);
            List<double> gpuPower = new List<double> { };            
            int Granularity = 16;
            for (var num = CUDAResolution; num > 1; num /= 2)
            {
                for (var lob = 1; lob <= Noblocks; lob += Granularity)
                {
                    if (lob < num)
                        gpuPower.Add((double)lob / num);
                }
            }
            gpuPower.Sort();
            gpuPower.Add(1.0);
            return gpuPower.Distinct().ToArray();
        }
        /// <summary>
        /// Steps of 0.5 are exact in binary, so i hits 40.0 exactly and FPS gets 79 values from 1
        /// to 40. gpuFPS gets each value minus one (0 to 39) and then 40.0, making 80 entries.
        /// </summary>
        static double[] populateFPSControl(out double[] gpuFPS)
        {
            double maxFPS = 40.0;
            double Default = 1.0;
            double granularity = 0.5;
            List<double> FPS = new List<double> { };
            List<double> fpsgpu = new List<double> { };            

            for (double i = Default; i <= maxFPS; i += granularity)
            {
                FPS.Add(i);
                fpsgpu.Add(i - 1);
            }
            fpsgpu.Add(40.0);
            gpuFPS = fpsgpu.ToArray();
            return FPS.ToArray();
        }
        /* Save XML to file */
        public bool saveConfigurationFile(string filenamePathXML)
        {
            // False is returned only when Sections is null; write failures throw from Save
            // instead.
            if (Sections == null)
            {
                return false;
            }
            XmlDocument savingConfig = new XmlDocument();
            // The declaration has to be appended before the root element, because an XML
            // declaration can only come first in a document.
            savingConfig.AppendChild(savingConfig.CreateXmlDeclaration("1.0", "utf-8", "yes"));
            XmlNode root = savingConfig.CreateElement("App.Settings");
            foreach (KeyValuePair<string, ParameterSection> entry in Sections)
            {
                root.AppendChild(entry.Value.ToXML(savingConfig));                
            }
            savingConfig.AppendChild(root);
            savingConfig.Save(filenamePathXML);
            return true;
        }
        /// <summary>
        /// Encodes the key for use as an element name, so "Gain (dB)" becomes "Gain_8dB9", and
        /// appends the element with Value as its text. Any character still invalid in a name makes
        /// CreateElement throw XmlException.
        /// </summary>
        static void AddXMLNode(XmlDocument savingConfig, XmlNode root, string key, string Value)
        {
            key = key.Replace(' ', '_');
            key = key.Replace('(', '8');
            key = key.Replace(')', '9');
            key = key.Replace(',', '0');
            XmlNode p1 = savingConfig.CreateElement(key);
            p1.InnerText = Value;
            root.AppendChild(p1);
        }
        /* Configuration and values element */
        public static XmlNode CreateXMLSection(XmlDocument savingConfig,string sectionName, AppParameter[] parameters)
        {
            // The section name gets the same mapping as the parameter keys below.
            sectionName = sectionName.Replace(' ', '_');
            sectionName = sectionName.Replace('(', '8');
            sectionName = sectionName.Replace(')', '9');
            sectionName = sectionName.Replace(',', '0');
            // Builds <Name><Name.Values>…</Name.Values><Name.Configuration><Key.Configuration>
            // with Type, DefaultValue and PossibleValues children, which is the shape the XmlNode
            // constructor reads back.
            XmlNode root = savingConfig.CreateElement(sectionName);
            XmlNode ValuesRoot = savingConfig.CreateElement(sectionName + ".Values");
            for (int i = 0; i < parameters.Length; i++)
            {
                AddXMLNode(savingConfig, ValuesRoot, parameters[i].Key, parameters[i].ToStringValue());
            }         
            root.AppendChild(ValuesRoot);  
            XmlNode ConfigurationRoot = savingConfig.CreateElement(sectionName+".Configuration");
            for(int i = 0; i < parameters.Length; i++)
            {
                // The mapping is repeated inline because this element takes the ".Configuration"
                // suffix and child elements, while AddXMLNode only makes elements that hold text.
                string Key = parameters[i].Key.Replace(' ', '_');
                Key = Key.Replace('(', '8');
                Key = Key.Replace(')', '9');
                Key = Key.Replace(',', '0');
                XmlNode p = savingConfig.CreateElement(Key+".Configuration");
                AddXMLNode(savingConfig, p, "Type", parameters[i].ParameterType);
                AddXMLNode(savingConfig, p, "DefaultValue", parameters[i].DefaultValue);
                XmlNode PossibleValues = savingConfig.CreateElement("PossibleValues");
                // A range stores entries 0 and 1 as Min and Max, and a list stores every entry as
                // P0, P1 and so on. On load, the presence of Min decides which form is read.
                if (parameters[i].isRange)
                {
                    AddXMLNode(savingConfig, PossibleValues, "Min", parameters[i].PossibleValues[0]);
                    AddXMLNode(savingConfig, PossibleValues, "Max", parameters[i].PossibleValues[1]);
                }
                else
                {
                    for (int j = 0; j < parameters[i].PossibleValues.Count; j++)
                        AddXMLNode(savingConfig, PossibleValues, "P"+j.ToString(), parameters[i].PossibleValues[j]);
                }
                p.AppendChild(PossibleValues);
                ConfigurationRoot.AppendChild(p);
            }
            root.AppendChild(ConfigurationRoot);
            return root;
        }
        /// <summary>
        /// Applies Euclid's remainder steps to doubles after swapping so that m is the larger. For
        /// 1920 and 1080 the remainders are 840, 240, 120 and then 0, giving 120, and dividing by
        /// it reduces the pair to 16:9.
        /// </summary>
        private static double FindHCF(double m, double n)
        {
            if (m < n)
            {
                double temp = m;
                m = n;
                n = temp;
            }        
            while (true)
            {
                double rem = m % n; 
                if (rem == 0)
                    return n;
                m = n;
                n = rem;
            }
        }
    }
}
