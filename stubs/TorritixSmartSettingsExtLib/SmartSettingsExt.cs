// Stand-in for TorritixSmartSettingsExtLib, the interop library of the Windows COM server that owns
// the smart settings, which can't be had here. It keeps the modes and their settings in
// SmartSettings.xml beside the program and holds only the members that the program calls.
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;

namespace TorritixSmartSettingsExtLib
{
    public enum SettingTypeCodes { FocusMode, PresentationMode, SuppressNotifications, PauseUpdates, DimBackground }

    [Flags]
    public enum SettingPolicyTypeCodes { None = 0, SettingDesiredValue = 1, SettingNotAvailable = 2 }

    public class SettingInfo
    {
        internal static readonly string DataFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SmartSettings.xml");
        readonly XElement _element;

        internal SettingInfo(XElement element)
        {
            _element = element;
            SettingType = (SettingTypeCodes)Enum.Parse(typeof(SettingTypeCodes), (string)element.Attribute("Type"));
            IsAvailable = (bool?)element.Attribute("IsAvailable") ?? true;
            PoliciesApplied = (SettingPolicyTypeCodes)Enum.Parse(typeof(SettingPolicyTypeCodes), (string)element.Attribute("Policies") ?? "None");
            DesiredValue = (bool)element.Attribute("DesiredValue");
            DefaultValue = (bool?)element.Attribute("DefaultValue") ?? false;
            IsConflicted = (bool?)element.Attribute("IsConflicted") ?? false;
        }

        public SettingTypeCodes SettingType { get; private set; }
        public bool IsAvailable { get; private set; }
        public SettingPolicyTypeCodes PoliciesApplied { get; private set; }
        public bool DesiredValue { get; set; }
        public bool DefaultValue { get; private set; }
        public bool IsConflicted { get; private set; }

        public void Save()
        {
            Write(_element, "DesiredValue", DesiredValue);
        }

        internal static void Write(XElement element, string attribute, bool value)
        {
            element.SetAttributeValue(attribute, value);
            element.Document.Save(DataFile);
        }
    }

    public class ModeInfo
    {
        readonly XElement _element;
        readonly ArrayList _settings;

        ModeInfo(XElement element)
        {
            _element = element;
            ModeSetting = new SettingInfo(element);
            _settings = new ArrayList(element.Elements("Setting").Select(_ => new SettingInfo(_)).ToArray());
        }

        /// <summary>Reads every mode from the data file beside the program.</summary>
        public static ModeInfo[] LoadAll()
        {
            return XDocument.Load(SettingInfo.DataFile).Root.Elements("Mode").Select(_ => new ModeInfo(_)).ToArray();
        }

        /// <summary>The mode's own setting; its DesiredValue means the mode is wanted on.</summary>
        public SettingInfo ModeSetting { get; private set; }
        public IEnumerable Settings { get { return _settings; } }
        public int SettingsCount { get { return _settings.Count; } }

        public void TurnOff()
        {
            SettingInfo.Write(_element, "IsOn", false);
        }

        /// <summary>Refuses with the server's configuration error while a setting of the mode is conflicted.</summary>
        public void TurnOn()
        {
            if (_settings.Cast<SettingInfo>().Any(_ => _.IsConflicted))
                throw new COMException("A setting of the mode is conflicted.", -1610608637);
            SettingInfo.Write(_element, "IsOn", true);
        }
    }
}
