using System.Linq;
using System.Xml.Serialization;

/// <summary>
/// A named sound of the sound manifest, made of subgroups of clip variations.
/// </summary>
public class AudioGroup
{
    [XmlAttribute]
    public string name;

    [XmlElement("SubGroup")]
    public AudioSubGroup[] subGroups;

    /// <summary>
    /// Null when the group has no subgroup of that name.
    /// </summary>
    public AudioSubGroup GetSubGroup(string iSubGroupName)
    {
        return subGroups.FirstOrDefault(_subGroup => _subGroup.name == iSubGroupName);
    }
}
