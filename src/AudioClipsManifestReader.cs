using System.IO;
using System.Xml.Serialization;

using UnityEngine;

/// <summary>
/// Reads the sound manifest, the XML text asset at Resources/Sound/AudioClipsManifest that lists
/// every AudioGroup with its subgroups and the names of their clips:
/// &lt;AudioGroups&gt;&lt;AudioGroup name=".."&gt;&lt;SubGroup name=".."&gt;&lt;Clip&gt;..&lt;/Clip&gt;...
/// </summary>
public class AudioClipsManifestReader
{
    private const string ManifestLocation = "Sound/AudioClipsManifest";

    /// <summary>
    /// Null when the manifest is missing; the error is logged.
    /// </summary>
    public AudioGroup[] ReadAudioGroupFile()
    {
        TextAsset lManifest = Resources.Load(ManifestLocation) as TextAsset;

        if (lManifest == null)
        {
            Debug.LogError("Audio Clips Manifest Reader: Unable to load the manifest at " + ManifestLocation);
            return null;
        }

        XmlSerializer lSerializer = new XmlSerializer(typeof(AudioGroup[]), new XmlRootAttribute("AudioGroups"));
        using (TextReader tTextReader = new StringReader(lManifest.text))
        {
            return lSerializer.Deserialize(tTextReader) as AudioGroup[];
        }
    }
}
