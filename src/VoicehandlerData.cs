/*
 * Data records for effects, owners, scenes, characters and triggers, each made of public fields
 * with default values. Every class except Trigger starts mlId at -1 and overrides ToString to
 * return msName. Controls that show objects as text therefore display that name.
 */
using System.Collections.Generic;

namespace Voicehandler
{
    class Effect
    {
        public int mlId = -1;
        public string msName = "Effect";
        public string msGlobalStartEffectFile = "";
        public string msGlobalEndEffectFile = "";
        public bool mbGlobal = false;
        public float mfGlobalVoiceOffset = 0f;

        public override string ToString()
        {
            return msName;
        }
    }

    class Owner
    {
        public int mlId = -1;
        public string msName = "Owner";
        public bool mbGlobal = false;

        public override string ToString()
        {
            return msName;
        }
    }

    public class Scene
    {
        public int mlId = -1;
        public string msName = "Scene";
        public string msDefaultCriteria = "";
        public bool mbGlobal = false;
        public float mfVolume = 1f;
        public float mfReverbVolume = 1f;
        public int mlFocusPrio = 0;
        public bool mbForceMaxVol = false;

        public override string ToString()
        {
            return msName;
        }
    }

    public class Character
    {
        public int mlId = -1;
        /// <summary>
        /// GenerateSpeech puts msName, not msDisplayName, into each generated file name.
        /// </summary>
        public string msName = "Character";
        public string msDisplayName = "Character";
        public string msActor = "Actor";
        /// <summary>
        /// GenerateSpeech passes this to SpeechSynthesizer.SelectVoice. A name matching no
        /// installed voice leaves the synthesizer's default voice in use.
        /// </summary>
        public string msVoice = "Default";
        public string msDefaultCriteria = "";
        public bool mb3DSound = true;
        public string msAutoGenVoiceFile = "";
        public float mfAutoGenVoiceSoundFreq = 1f;
        public string msEntityType = "";
        public float mfVolume = 1f;
        public float mfReverbVolume = 1f;
        public float mfSpeakerSpread = 40f;
        public string msEntitySource = "";
        public float mfMaxListeningDist = -1f;
        public float mfMinFreq = 22000f;
        public float mfMaxFreq = 22000f;
        public string msFrequencyFilter = "None";
        public bool mbGlobal = false;
        public bool mbAutoGenVoice = false;
        public bool mbAffectedByReverb = false;
        public float mfMinDist = 0f;
        public float mfMaxDist = 0f;

        public override string ToString()
        {
            return msName;
        }
    }

    class Trigger
    {
        /// <summary>
        /// msName and msDescription start as null, unlike the string fields of the other classes,
        /// while mvCriteria starts as an empty list.
        /// </summary>
        public string msName;
        public List<string> mvCriteria = new List<string>();
        public string msDescription;
    }
}
