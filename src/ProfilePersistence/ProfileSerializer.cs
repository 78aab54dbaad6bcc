/*
 * Converts a PlayerProfile to XML text and back with XmlSerializer. Every type assignable to
 * Challenge, plus AudioOptions, is registered as an extra known type so that derived challenge
 * objects can be written and read through the profile. Both directions rebuild the serializer and
 * rescan the loaded assemblies on each call. Reading turns any exception into a false result with
 * a null profile, while writing lets exceptions reach the caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;

namespace ProfilePersistence {
    public class ProfileSerializer {
        public bool DeserializeProfile(string iFileString, out PlayerProfile outSerializedProfile) {
            try {
                Type[] _extraProfileTypes = GetProfileExtraTypes();

                XmlSerializer _xmlSerializer = new XmlSerializer(typeof(PlayerProfile), _extraProfileTypes);

                // DTD processing is prohibited and no resolver is set, so input with a document
                // type declaration throws and ends up in the catch block as a failed load.
                XmlReaderSettings _readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };

                using (TextReader reader = new StringReader(iFileString))
                using (XmlReader xmlReader = XmlReader.Create(reader, _readerSettings)) {
                    // The as cast yields null rather than throwing when the result is not a
                    // PlayerProfile.
                    outSerializedProfile = _xmlSerializer.Deserialize(xmlReader) as PlayerProfile;
                }
                return true;
            }
            catch (Exception e) {
                Debug.LogError(e + " " + e.Message);
                outSerializedProfile = null;
                return false;
            }
        }

        public string SerializeProfile(PlayerProfile iProfile) {
            try {
                Type[] _extraProfileTypes = GetProfileExtraTypes();

                XmlSerializer _xmlSerializer = new XmlSerializer(typeof(PlayerProfile), _extraProfileTypes);

                using (StringWriter textWriter = new StringWriter()) {
                    _xmlSerializer.Serialize(textWriter, iProfile);
                    return textWriter.ToString();
                }
            }
            catch (Exception) {
                // A bare throw rethrows the exception with its stack intact, so a serialization
                // error reaches the save path.
                throw;
            }
        }

        /// <summary>
        /// IsAssignableFrom is also true for Challenge itself, so the base type is included along
        /// with every subclass found.
        /// </summary>
        private static Type[] GetProfileExtraTypes() {
            //Find out every class that's been inherited from challenge, add all them to the possible types being serialized
            List<Type> finalTypes = (from _domainAssembly in AppDomain.CurrentDomain.GetAssemblies()
                from _assemblyType in _domainAssembly.GetTypes()
                where typeof(Challenge).IsAssignableFrom(_assemblyType)
                select _assemblyType).ToList();
            
            finalTypes.Add(typeof(AudioOptions));

            return finalTypes.ToArray();
        }
    }
}
