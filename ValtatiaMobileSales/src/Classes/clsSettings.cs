/*
 * Keeps named application settings as strings in the database through ScannerDatabase, with an
 * in-memory dictionary copy. The dictionary is filled from ScannerDatabase.GetAppSettings on the
 * first GetSetting or SetSetting call. After that, reads come only from the dictionary, while
 * writes go to the database first and then to the dictionary. The typed properties add a default
 * for each key and convert ints, Guids and bools to and from their ToString text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valtatia.MobileSales.Databases;

namespace Valtatia.MobileSales.Classes
{
public static class clsSettings
{
    // ********** Begin members

    static Dictionary<string, string> m_dicSettings;

    // ********** End members


    // ********** Begin Public Properties


    public static string SystemPass
    {
        // Returns the stored value, or the given default when the key has never been saved. The
        // default is not written back.
        get { return loadSettingString("SystemPass", "SYSTEM_PASS_PLACEHOLDER"); }
        set { saveSetting("SystemPass", value); }
    }

    public static string DeviceName
    {
        get { return loadSettingString("DeviceName", "Device"); }
        set { saveSetting("DeviceName", value); }
    }

    public static string SyncUrl
    {
        get { return loadSettingString("SyncUrl", "http://203.0.113.10/MobileSalesSync/SyncService.asmx"); }
        set { saveSetting("SyncUrl", value); }
    }

    public static string SyncUsername
    {
        get { return loadSettingString("SyncUsername", ""); }
        set { saveSetting("SyncUsername", value); }
    }

    public static string SyncPassword
    {
        get { return loadSettingString("SyncPassword", ""); }
        set { saveSetting("SyncPassword", value); }
    }

    public static Guid DeviceGuid
    {
        // Returns Guid.Empty until a value has been saved.
        get { return loadSettingGuid("DeviceGuid", Guid.Empty); }
        set { saveSetting("DeviceGuid", value); }
    }

    public static Guid LastRepID
    {
        get { return loadSettingGuid("LastRepID", Guid.Empty); }
        set { saveSetting("LastRepID", value); }
    }

    public static int LastRunNo
    {
        get { return loadSettingInteger("LastRunNo", 0); }
        set { saveSetting("LastRunNo", value); }
    }

    public static int LastCustomerID
    {
        get { return loadSettingInteger("LastCustomerID", 0); }
        set { saveSetting("LastCustomerID", value); }
    }

    public static string LastDepartment
    {
        get { return loadSettingString("LastDepartment", "Deli"); }
        set { saveSetting("LastDepartment", value); }
    }


    // ********** End Public Properties


    // ********** Begin Public Variables

    public enum ScanType { Operation, ItemCode };

    // ********** End Public Variables


    // ********** Begin Common Settings Private Methods

    public static string GetSetting(string name)
    {
        //update settings if needed
        if (m_dicSettings == null)
        {
            // The first call loads every stored row. Later calls skip this, so rows changed
            // directly in the database afterwards are not seen here.
            initializeSettings();
        }

        // An unknown name returns null rather than throwing, and the loadSetting helpers turn that
        // null into the caller's default.
        if (m_dicSettings.ContainsKey(name))
        {
            return m_dicSettings[name];
        }
        else
        {
            return null;
        }
    }

    public static void SetSetting(string name, string value)
    {
        //update settings if needed
        if (m_dicSettings == null)
        {
            // Makes sure the dictionary exists and already holds the stored rows before this key
            // is added to it.
            initializeSettings();
        }

        // Update db
        ScannerDatabase.SaveAppSetting(new AppSettings(name, value));

        // Update cached value
        if (m_dicSettings.ContainsKey(name))
        {
            // Runs only after SaveAppSetting has returned, so if the save throws, the cached value
            // stays as it was.
            m_dicSettings[name] = value;
        }
        else
        {
            m_dicSettings.Add(name, value);
        }
    }

    static string loadSettingString(string name, string defaultValue)
    {
        string temp = GetSetting(name);
        if (temp == null)
        {
            return defaultValue;
        }
        return temp;
    }

    static int loadSettingInteger(string name, int defaultValue)
    {
        string temp = GetSetting(name);

        if (temp == null)
        {
            return defaultValue;
        }
        // Throws FormatException if the stored text is not a whole number, for example "abc".
        return int.Parse(temp);
    }

    static bool loadSettingBoolean(string name, bool defaultValue)
    {

        string temp = GetSetting(name);

        if (temp == null)
        {
            return defaultValue;
        }
        // bool.Parse reads the "True" or "False" text that saveSetting writes, ignoring case.
        return bool.Parse(temp);
    }

    static Guid loadSettingGuid(string name, Guid defaultValue)
    {
        string temp = GetSetting(name);

        if (temp == null)
        {
            return defaultValue;
        }
        // Reads the hyphenated 32-hex-digit form that Guid.ToString writes, and throws
        // FormatException on any other text.
        return Guid.Parse(temp);
    }

    static void saveSetting(string name, string value)
    {

        SetSetting(name, value);
    }

    static void saveSetting(string name, int value)
    {
        // An int is stored as its text, for example 42 becomes "42", which loadSettingInteger
        // parses back.
        SetSetting(name, value.ToString());
    }

    static void saveSetting(string name, bool value)
    {
        SetSetting(name, value.ToString());
    }

    static void saveSetting(string name, Guid value)
    {
        SetSetting(name, value.ToString());
    }

    static void initializeSettings()
    {
        //initialize dictionary
        m_dicSettings = new Dictionary<string, string>();

        //load settings from the database
        foreach (AppSettings setting in ScannerDatabase.GetAppSettings())
        {
            // If the database returns a name twice, the last value read wins instead of throwing
            // as Dictionary.Add would.
            if (m_dicSettings.ContainsKey(setting.Name))

            {
                m_dicSettings[setting.Name] = setting.Value;
            }
            else
            {
                m_dicSettings.Add(setting.Name, setting.Value);
            }
        }
    }

    // ********** End Common Settings Private Methods
}
}
