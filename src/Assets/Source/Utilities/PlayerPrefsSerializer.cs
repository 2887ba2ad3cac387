/*
 * Stores objects in PlayerPrefs as XML strings and reads them back. Values are written with the
 * object's runtime type but read as T, and a missing or empty key yields default(T).
 */
using UnityEngine;
using System.IO;
using System.Xml.Serialization;

public class PlayerPrefsSerializer
{
    public PlayerPrefsSerializer()
    {
    }

    public static void SetObject(string key, object obj)
    {
        // A null obj throws here, before anything is stored.
        XmlSerializer fieldSerializer = new XmlSerializer(obj.GetType());
        StringWriter writer = new StringWriter();
        fieldSerializer.Serialize(writer, obj);
        writer.Flush();
        PlayerPrefs.SetString(key, writer.ToString());
        writer.Close();
    }

    public static T GetObject<T>(string key)
    {

        XmlSerializer fieldSerializer = new XmlSerializer(typeof(T));
        string objectAsString = PlayerPrefs.GetString(key);



        if (string.IsNullOrEmpty(objectAsString))
        {
            return default(T);
        }

        return (T)fieldSerializer.Deserialize(new StringReader(objectAsString));
    }
}
