using System.Xml.Serialization;

/// <summary>
/// One named set of clip variations inside an AudioGroup; a random one of them is played.
/// </summary>
public class AudioSubGroup
{
    [XmlAttribute]
    public string name;

    [XmlElement("Clip")]
    public string[] clipNames;
}
