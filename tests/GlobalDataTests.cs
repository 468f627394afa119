/*
 * Exercises the static GlobalData store through XML: loading voice data, writing it back, the
 * split between global and local entries, name checks, and the blank-name flag on save. Load
 * parses a string and hands its root to GlobalData.LoadVoice, and Save writes the store into a
 * fresh VoiceData element for comparison. The constructor empties both the local and global parts,
 * since xUnit builds a new instance per test while the static store persists between tests.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using Xunit;

// GlobalData is static, so no two tests may run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Voicehandler.Tests
{
    public class GlobalDataTests
    {
        /// <summary>
        /// Gives every character, effect and scene attribute a value, so comparing attribute sets
        /// after a save checks that each field is written back unchanged.
        /// </summary>
        const string LocalVoice =
            "<VoiceData>" +
            "<Characters>" +
            "<Character ID=\"3\" Name=\"Kevin\" DisplayName=\"Kevin K\" Actor=\"Bob\" AutoGenVoice=\"True\" AutoGenVoiceFile=\"gen.ogg\" AutoGenVoiceSoundFreq=\"0.5\" WorldSpace=\"False\" AffectedByReverb=\"True\" TextToSpeechVoice=\"Microsoft David\" DefaultCriteria=\"crit\" EntryType=\"Player\" Volume=\"0.8\" ReverbVolume=\"0.7\" SpeakerSpread=\"30\" EntitySource=\"src\" MinDist=\"1\" MaxDist=\"2\" MinFreq=\"100\" MaxFreq=\"200\" MaxListeningDist=\"5\" FrequencyFilter=\"Low Pass\" />" +
            "</Characters>" +
            "<Effects><Effect ID=\"4\" Name=\"Radio\" GlobalStartEffectFile=\"a.snt\" GlobalEndEffectFile=\"b.snt\" GlobalVoiceOffset=\"0.25\" /></Effects>" +
            "<Scenes><Scene ID=\"5\" Name=\"Intro\" FocusPrio=\"2\" ForceMaxVolume=\"True\" DefaultCriteria=\"c\" Volume=\"0.9\" ReverbVolume=\"0.6\" /></Scenes>" +
            "</VoiceData>";

        /// <summary>
        /// Minimal global entries whose IDs 0 to 2 and names do not overlap the local IDs 3 to 5.
        /// </summary>
        const string GlobalVoice =
            "<VoiceData>" +
            "<Characters><Character ID=\"0\" Name=\"Player\" /></Characters>" +
            "<Effects><Effect ID=\"1\" Name=\"Echo\" /></Effects>" +
            "<Scenes><Scene ID=\"2\" Name=\"World\" /></Scenes>" +
            "</VoiceData>";

        public GlobalDataTests()
        {
            // Fixes the culture so float attributes such as 0.8 parse and format with a dot
            // whatever the machine's settings.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            GlobalData.Clear();
            GlobalData.ClearGlobalData();
        }

        static XmlElement Load(string asXml, bool abGlobal)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(asXml);
            GlobalData.LoadVoice(doc.DocumentElement, abGlobal);
            return doc.DocumentElement;
        }

        static XmlElement Save()
        {
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("VoiceData");
            doc.AppendChild(root);
            GlobalData.SaveVoice(root, doc);
            return root;
        }

        /// <summary>
        /// Attributes as a name-to-value map, so the comparison covers the name and value of every
        /// attribute.
        /// </summary>
        static Dictionary<string, string> Attributes(XmlNode apNode)
        {
            return apNode.Attributes.Cast<XmlAttribute>().ToDictionary(a => a.Name, a => a.Value);
        }

        [Fact]
        public void LoadVoiceReadsFieldsAndSaveVoiceWritesThemBack()
        {
            XmlElement source = Load(LocalVoice, false);

            Character character = GlobalData.GetCharacter(3);
            Assert.Equal("Kevin", character.msName);
            Assert.Equal("Kevin K", character.msDisplayName);
            Assert.Equal("Microsoft David", character.msVoice);
            Assert.Equal("Player", character.msEntityType);
            // WorldSpace="False" in the source is what leaves mb3DSound false.
            Assert.False(character.mb3DSound);
            Assert.Equal(0.8f, character.mfVolume);
            Assert.Equal("Radio", GlobalData.GetEffect(4).msName);
            Assert.Equal(0.25f, GlobalData.GetEffect(4).mfGlobalVoiceOffset);
            Scene scene = GlobalData.GetVoiceScene(5);
            Assert.Equal("Intro", scene.msName);
            Assert.Equal(2, scene.mlFocusPrio);
            Assert.True(scene.mbForceMaxVol);

            XmlElement saved = Save();
            foreach (string path in new[] { "Characters/Character", "Effects/Effect", "Scenes/Scene" })
            {
                // Exactly one element of each kind must be written, carrying the same attributes
                // as the source.
                Assert.Single(saved.SelectNodes(path));
                Assert.Equal(Attributes(source.SelectSingleNode(path)), Attributes(saved.SelectSingleNode(path)));
            }
        }

        [Fact]
        public void GlobalEntriesAreNotSavedAndClearGlobalDataKeepsLocalOnes()
        {
            Load(GlobalVoice, true);
            // After SetLimit(8192) the next added character takes ID 8192; deleting it keeps it
            // out of the saved output below.
            GlobalData.SetLimit(8192);
            Character added = GlobalData.AddCharacter();
            Assert.Equal(8192, added.mlId);
            GlobalData.DeleteCharacter(added);
            Load(LocalVoice, false);

            XmlElement saved = Save();
            // Only locally loaded entries are saved; the global Player, Echo and World are left
            // out.
            Assert.Equal(new[] { "Kevin" }, saved.SelectNodes("Characters/Character").Cast<XmlElement>().Select(e => e.GetAttribute("Name")));
            Assert.Equal(new[] { "Radio" }, saved.SelectNodes("Effects/Effect").Cast<XmlElement>().Select(e => e.GetAttribute("Name")));
            Assert.Equal(new[] { "Intro" }, saved.SelectNodes("Scenes/Scene").Cast<XmlElement>().Select(e => e.GetAttribute("Name")));

            // ClearGlobalData drops IDs 0 to 2 from the global load and keeps 3 to 5 from the
            // local one.
            GlobalData.ClearGlobalData();
            Assert.Null(GlobalData.GetCharacter(0));
            Assert.Null(GlobalData.GetEffect(1));
            Assert.Null(GlobalData.GetVoiceScene(2));
            Assert.NotNull(GlobalData.GetCharacter(3));
            Assert.NotNull(GlobalData.GetEffect(4));
            Assert.NotNull(GlobalData.GetVoiceScene(5));
        }

        [Fact]
        public void DuplicateCheckRefusesBlankAndExistingNamesAndLookupSkipsGlobal()
        {
            Load(GlobalVoice, true);
            Load(LocalVoice, false);

            // CheckDuplicate returns true for names that would be refused: empty or whitespace, or
            // already used by a local or a global entry.
            Assert.True(GlobalData.CheckDuplicateCharacter(""));
            Assert.True(GlobalData.CheckDuplicateCharacter("  "));
            Assert.True(GlobalData.CheckDuplicateCharacter("Kevin"));
            Assert.True(GlobalData.CheckDuplicateCharacter("Player"));
            Assert.False(GlobalData.CheckDuplicateCharacter("Anna"));
            Assert.True(GlobalData.CheckDuplicateEffect("Radio"));
            Assert.False(GlobalData.CheckDuplicateEffect("Reverb"));
            Assert.True(GlobalData.CheckDuplicateVoiceScene(" "));
            Assert.True(GlobalData.CheckDuplicateVoiceScene("Intro"));
            Assert.False(GlobalData.CheckDuplicateVoiceScene("Outro"));

            // The second argument decides whether global characters are searched: Player is found
            // only with true.
            Assert.Null(GlobalData.GetCharacter("Player", false));
            Assert.NotNull(GlobalData.GetCharacter("Player", true));
            Assert.NotNull(GlobalData.GetCharacter("Kevin", false));
        }

        [Fact]
        public void SaveVoiceFlagsACharacterWithABlankName()
        {
            Load(LocalVoice, false);
            Save();
            Assert.False(GlobalData.CharacterNameError);

            // A name of one space is enough to set CharacterNameError on the next save.
            GlobalData.AddCharacter().msName = " ";
            Save();
            Assert.True(GlobalData.CharacterNameError);
        }
    }
}
