/*
 * Holds the editor's shared sets of characters, effects, owners, event scenes, voice scenes,
 * triggers and facial animations in static lists, with one next-ID counter per kind except
 * triggers and facial animations. LoadVoice and LoadEvents append items read from XML child nodes,
 * mark each one global or not, and push the matching counter past every ID they read. SaveVoice
 * and SaveEvent write back only the non-global items; triggers and facial animations are never
 * written. Add methods hand out the next counter value as an ID. Lookups by ID, index or name are
 * linear scans over the same lists, and Clear and ClearGlobalData reset this shared state in
 * different ways.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Voicehandler
{
	static class GlobalData
	{
		/// <summary>
		/// Only stored here; nothing in this class reads it, so any effect it has comes from
		/// callers.
		/// </summary>
		static public bool VoiceOnly
		{ 
			get { return mbVoiceOnly; }
			set { mbVoiceOnly = value; }
		}

		static public bool EventOnly 
		{ 
			get { return mbEventOnly; }
			set { mbEventOnly = value; }
		}

		/// <summary>
		/// Written only by SaveVoice, which resets it to false and then sets it when a saved
		/// non-global character has a null or whitespace name, so read it right after a save.
		/// </summary>
		static public bool CharacterNameError { get; set; }

		/// <summary>
		/// These lists are public, so items added directly, without the Add methods, get no ID from
		/// the counters below.
		/// </summary>
		static public List<Character> mvCharacters = new List<Character>();
		static public List<Effect> mvEffects = new List<Effect>();
		static public List<Owner> mvOwners = new List<Owner>();
		static public List<Scene> mvEventScenes = new List<Scene>();
		static public List<Scene> mvVoiceScenes = new List<Scene>();
		static public List<Trigger> mvTriggers = new List<Trigger>();
		/// <summary>
		/// Keyed by animation name; AddFacialAnimation uses Dictionary.Add, so a repeated name
		/// throws instead of replacing.
		/// </summary>
		static public Dictionary<string, string> mvFacialAnimations = new Dictionary<string, string>();

		/// <summary>
		/// Each counter is the next ID its Add method will hand out; loads and SetLimit only raise
		/// them, and only Clear lowers them back to 0.
		/// </summary>
		static private int mlCharacterId = 0;
		static private int mlEffectId = 0;
		static private int mlOwnerId = 0;
		static private int mlEventSceneId = 0;
		static private int mlVoiceSceneId = 0;
		static bool mbEventOnly = false;
		static bool mbVoiceOnly = false;

		/// <summary>
		/// Resets lists and counters for a fresh project, but leaves mvTriggers and
		/// mvFacialAnimations untouched; ClearGlobalData is what empties those.
		/// </summary>
		static public void Clear()
		{
			mvCharacters.Clear();
			mvEffects.Clear();
			mvOwners.Clear();
			mvEventScenes.Clear();
			mvVoiceScenes.Clear();

			mlEventSceneId = mlVoiceSceneId = mlOwnerId = mlEffectId = mlCharacterId = 0;
		}

		/// <summary>
		/// Raises every counter to at least alLimit and never lowers one: a counter at 12 with
		/// limit 10 stays 12, while one at 3 hands out 10 next.
		/// </summary>
		static public void SetLimit(int alLimit)
		{
			mlCharacterId = Math.Max(mlCharacterId, alLimit);
			mlEffectId = Math.Max(mlEffectId, alLimit);
			mlOwnerId = Math.Max(mlOwnerId, alLimit);
			mlVoiceSceneId = Math.Max(mlVoiceSceneId, alLimit);
			mlEventSceneId = Math.Max(mlEventSceneId, alLimit);
		}

		/// <summary>
		/// Removes only the global items and keeps the non-global ones, but empties triggers and
		/// facial animations completely; counters are not reset, so later IDs keep climbing above
		/// those already issued.
		/// </summary>
		static public void ClearGlobalData()
		{
			for (int i = 0; i < mvCharacters.Count; i++)
			{
				if (mvCharacters[i].mbGlobal)
				{
					// Renamed before removal, so any object that still holds a reference to this
					// item shows it as deleted.
					mvCharacters[i].msName = "<Global Deleted>";
					// The post-decrement makes the loop's i++ land on the same index again, since
					// the next item has shifted down: removing at index 2 sets i to 1, and the
					// next pass checks index 2.
					mvCharacters.RemoveAt(i--);
				}
			}

			for (int i = 0; i < mvEffects.Count; i++)
			{
				if (mvEffects[i].mbGlobal)
				{
					mvEffects[i].msName = "<Global Deleted>";
					mvEffects.RemoveAt(i--);
				}
			}

			for (int i = 0; i < mvOwners.Count; i++)
			{
				if (mvOwners[i].mbGlobal)
				{
					mvOwners[i].msName = "<Global Deleted>";
					mvOwners.RemoveAt(i--);
				}
			}

			for (int i = 0; i < mvEventScenes.Count; i++)
			{
				if (mvEventScenes[i].mbGlobal)
				{
					mvEventScenes[i].msName = "<Global Deleted>";
					mvEventScenes.RemoveAt(i--);
				}
			}

			for (int i = 0; i < mvVoiceScenes.Count; i++)
			{
				if (mvVoiceScenes[i].mbGlobal)
				{
					mvVoiceScenes[i].msName = "<Global Deleted>";
					mvVoiceScenes.RemoveAt(i--);
				}
			}

			mvTriggers.Clear();
			mvFacialAnimations.Clear();
		}

		/// <summary>
		/// No duplicate-name check and no ID are applied; the trigger is appended and returned so
		/// the caller can fill in the rest.
		/// </summary>
		static public Trigger AddTrigger(string asName, string asDescription)
		{
			Trigger value = new Trigger();
			value.msName = asName;
			value.msDescription = asDescription;
			mvTriggers.Add(value);

			return value;
		}

		/// <summary>
		/// Throws if asName is already a key or is null.
		/// </summary>
		static public void AddFacialAnimation(string asName, string asAnimation)
		{
			mvFacialAnimations.Add(asName, asAnimation);
		}

		private static XmlAttribute CreateAttribute(XmlDocument apDoc, string asName, string asContent)
		{
			XmlAttribute attribute = apDoc.CreateAttribute(asName);
			attribute.Value = asContent;
			return attribute;
		}

		/// <summary>
		/// Always appends Characters, Effects and Scenes elements in that order, even when empty,
		/// and skips every global item. Numbers are written with ToString, so they follow the
		/// current culture, the same culture LoadVoice uses to parse them.
		/// </summary>
		static public void SaveVoice(XmlElement apParent, XmlDocument apDoc)
		{
			XmlElement characters = apDoc.CreateElement("Characters");
			apParent.AppendChild(characters);
			// Reset before the loop so the flag reflects only this save.
			CharacterNameError = false;

			for (int i = 0; i < mvCharacters.Count; i++)
			{
				if (!mvCharacters[i].mbGlobal)
				{
					XmlElement character;
					character = apDoc.CreateElement("Character");
					characters.AppendChild(character);
					XmlAttributeCollection attributes = character.Attributes;
					attributes.Append(CreateAttribute(apDoc, "ID", mvCharacters[i].mlId.ToString()));
					attributes.Append(CreateAttribute(apDoc, "Name", mvCharacters[i].msName));
					attributes.Append(CreateAttribute(apDoc, "DisplayName", mvCharacters[i].msDisplayName));
					attributes.Append(CreateAttribute(apDoc, "Actor", mvCharacters[i].msActor));
					attributes.Append(CreateAttribute(apDoc, "AutoGenVoice", mvCharacters[i].mbAutoGenVoice.ToString()));
					attributes.Append(CreateAttribute(apDoc, "AutoGenVoiceFile", mvCharacters[i].msAutoGenVoiceFile.ToString()));
					attributes.Append(CreateAttribute(apDoc, "AutoGenVoiceSoundFreq", mvCharacters[i].mfAutoGenVoiceSoundFreq.ToString()));
					attributes.Append(CreateAttribute(apDoc, "WorldSpace", mvCharacters[i].mb3DSound.ToString()));
					attributes.Append(CreateAttribute(apDoc, "AffectedByReverb", mvCharacters[i].mbAffectedByReverb.ToString()));
					attributes.Append(CreateAttribute(apDoc, "TextToSpeechVoice", mvCharacters[i].msVoice));
					attributes.Append(CreateAttribute(apDoc, "DefaultCriteria", mvCharacters[i].msDefaultCriteria));
					// Written under the name EntryType, which LoadVoice checks before EntityType.
					attributes.Append(CreateAttribute(apDoc, "EntryType", mvCharacters[i].msEntityType.ToString()));
					attributes.Append(CreateAttribute(apDoc, "Volume", mvCharacters[i].mfVolume.ToString()));
					attributes.Append(CreateAttribute(apDoc, "ReverbVolume", mvCharacters[i].mfReverbVolume.ToString()));
					attributes.Append(CreateAttribute(apDoc, "SpeakerSpread", mvCharacters[i].mfSpeakerSpread.ToString()));
					attributes.Append(CreateAttribute(apDoc, "EntitySource", mvCharacters[i].msEntitySource.ToString()));

					attributes.Append(CreateAttribute(apDoc, "MinDist", mvCharacters[i].mfMinDist.ToString()));
					attributes.Append(CreateAttribute(apDoc, "MaxDist", mvCharacters[i].mfMaxDist.ToString()));
					attributes.Append(CreateAttribute(apDoc, "MinFreq", mvCharacters[i].mfMinFreq.ToString()));
					attributes.Append(CreateAttribute(apDoc, "MaxFreq", mvCharacters[i].mfMaxFreq.ToString()));
					attributes.Append(CreateAttribute(apDoc, "MaxListeningDist", mvCharacters[i].mfMaxListeningDist.ToString()));
					attributes.Append(CreateAttribute(apDoc, "FrequencyFilter", mvCharacters[i].msFrequencyFilter.ToString()));
					// A blank name is still saved; it only raises the flag for the caller to
					// report.
					if(string.IsNullOrWhiteSpace(mvCharacters[i].msName))
					{
						CharacterNameError = true;
					}
				}
			}

			XmlElement effects = apDoc.CreateElement("Effects");
			apParent.AppendChild(effects);
			for (int i = 0; i < mvEffects.Count; i++)
			{
				if (!mvEffects[i].mbGlobal)
				{
					XmlElement effect;
					effect = apDoc.CreateElement("Effect");
					effects.AppendChild(effect);
					XmlAttributeCollection attributes = effect.Attributes;
					attributes.Append(CreateAttribute(apDoc, "ID", mvEffects[i].mlId.ToString()));
					attributes.Append(CreateAttribute(apDoc, "Name", mvEffects[i].msName));
					attributes.Append(CreateAttribute(apDoc, "GlobalStartEffectFile", mvEffects[i].msGlobalStartEffectFile));
					attributes.Append(CreateAttribute(apDoc, "GlobalEndEffectFile", mvEffects[i].msGlobalEndEffectFile));
					attributes.Append(CreateAttribute(apDoc, "GlobalVoiceOffset", mvEffects[i].mfGlobalVoiceOffset.ToString()));
				}
			}

			// The same element name is used for event scenes in SaveEvent; which list a Scenes
			// node fills depends on whether LoadVoice or LoadEvents reads it.
			XmlElement voiceScenes = apDoc.CreateElement("Scenes");
			apParent.AppendChild(voiceScenes);
			for (int i = 0; i < mvVoiceScenes.Count; i++)
			{
				if (!mvVoiceScenes[i].mbGlobal)
				{
					XmlElement voiceScene;
					voiceScene = apDoc.CreateElement("Scene");
					voiceScenes.AppendChild(voiceScene);
					XmlAttributeCollection attributes = voiceScene.Attributes;
					attributes.Append(CreateAttribute(apDoc, "ID", mvVoiceScenes[i].mlId.ToString()));
					attributes.Append(CreateAttribute(apDoc, "Name", mvVoiceScenes[i].msName));
					attributes.Append(CreateAttribute(apDoc, "FocusPrio", mvVoiceScenes[i].mlFocusPrio.ToString()));
					attributes.Append(CreateAttribute(apDoc, "ForceMaxVolume", mvVoiceScenes[i].mbForceMaxVol.ToString()));
					attributes.Append(CreateAttribute(apDoc, "DefaultCriteria", mvVoiceScenes[i].msDefaultCriteria));
					attributes.Append(CreateAttribute(apDoc, "Volume", mvVoiceScenes[i].mfVolume.ToString()));
					attributes.Append(CreateAttribute(apDoc, "ReverbVolume", mvVoiceScenes[i].mfReverbVolume.ToString()));
				}
			}

		}

		/// <summary>
		/// The default applies only when the attribute is missing; an attribute present with an
		/// empty value returns "", so DisplayName="" gives "" rather than the name.
		/// </summary>
		static private string GetAttributeValue(XmlNode apNode, string name, string asDefault)
		{
			if (apNode.Attributes[name] == null)
				return asDefault;

			return apNode.Attributes[name].Value;
		}

		/// <summary>
		/// Mirrors SaveVoice for owners and event scenes: both container elements are always
		/// appended, and only non-global items get an ID and Name.
		/// </summary>
		static public void SaveEvent(XmlElement apParent, XmlDocument apDoc)
		{
			XmlElement owners = apDoc.CreateElement("Owners");
			apParent.AppendChild(owners);

			for (int i = 0; i < mvOwners.Count; i++)
			{
				if (!mvOwners[i].mbGlobal)
				{
					XmlElement owner;
					owner = apDoc.CreateElement("Owner");
					owners.AppendChild(owner);
					XmlAttributeCollection attributes = owner.Attributes;
					attributes.Append(CreateAttribute(apDoc, "ID", mvOwners[i].mlId.ToString()));
					attributes.Append(CreateAttribute(apDoc, "Name", mvOwners[i].msName));
				}
			}

			XmlElement eventScenes = apDoc.CreateElement("Scenes");
			apParent.AppendChild(eventScenes);

			for (int i = 0; i < mvEventScenes.Count; i++)
			{
				if (!mvEventScenes[i].mbGlobal)
				{
					XmlElement eventScene;
					eventScene = apDoc.CreateElement("Scene");
					eventScenes.AppendChild(eventScene);
					XmlAttributeCollection attributes = eventScene.Attributes;
					attributes.Append(CreateAttribute(apDoc, "ID", mvEventScenes[i].mlId.ToString()));
					attributes.Append(CreateAttribute(apDoc, "Name", mvEventScenes[i].msName));
				}
			}
		}

		/// <summary>
		/// Appends to the lists without clearing them first, so loading the same node twice
		/// duplicates every item. Child nodes with other names are ignored, and each child node
		/// under a known container becomes one item, whatever its own name.
		/// </summary>
		static public void LoadVoice(XmlNode apParent, bool abGlobal)
		{
			foreach (XmlNode node in apParent.ChildNodes)
			{
				if (node.Name == "Characters")//load characters
				{
					foreach (XmlNode curChar in node.ChildNodes)
					{
						// AddCharacter assigns and consumes a counter ID, which the next line
						// overwrites. A missing ID attribute gives -1, while an unparseable one
						// gives 0, because int.TryParse writes 0 on failure.
						Character character = AddCharacter();
						character.mbGlobal = abGlobal;
						int.TryParse(GetAttributeValue(curChar, "ID", "-1"), out character.mlId);
						character.msName = GetAttributeValue(curChar, "Name", "");
						// The fallback is the name just read, so a character without DisplayName
						// shows its Name.
						character.msDisplayName = GetAttributeValue(curChar, "DisplayName", character.msName);
						character.msActor = GetAttributeValue(curChar, "Actor", "");
						character.msVoice = GetAttributeValue(curChar, "TextToSpeechVoice", "Default");
						character.msDefaultCriteria = GetAttributeValue(curChar, "DefaultCriteria", "");
						// On a parse failure TryParse leaves 0 here, not 1, because this line has
						// no fallback.
						float.TryParse(GetAttributeValue(curChar, "AutoGenVoiceSoundFreq", "1"), out character.mfAutoGenVoiceSoundFreq);
						// Only a case-insensitive "true" counts as true; any other text, such as
						// "yes" or "1", gives false.
						character.mbAutoGenVoice = GetAttributeValue(curChar, "AutoGenVoice", "False").ToLower() == "true";
						character.mb3DSound = GetAttributeValue(curChar, "WorldSpace", "True").ToLower() == "true";
						character.mbAffectedByReverb = GetAttributeValue(curChar, "AffectedByReverb", "False").ToLower() == "true";
						character.msAutoGenVoiceFile = GetAttributeValue(curChar, "AutoGenVoiceFile", "");
						character.msEntityType = GetAttributeValue(curChar, "EntryType", ""); //older attribute name
						// An EntryType that is present but empty also falls through to EntityType.
						if (string.IsNullOrEmpty(character.msEntityType))
							character.msEntityType = GetAttributeValue(curChar, "EntityType", "World"); //newer attribute name
						character.msEntitySource = GetAttributeValue(curChar, "EntitySource", "");
						// The explicit assignment is needed because a failed TryParse has already
						// set the field to 0; for example, Volume="loud" ends up as 1.
						if (!float.TryParse(GetAttributeValue(curChar, "Volume", "1"), out character.mfVolume)) character.mfVolume = 1;
						if (!float.TryParse(GetAttributeValue(curChar, "ReverbVolume", "1"), out character.mfReverbVolume)) character.mfReverbVolume = 1;
						if (!float.TryParse(GetAttributeValue(curChar, "SpeakerSpread", "40"), out character.mfSpeakerSpread)) character.mfSpeakerSpread = 40;

						if (!float.TryParse(GetAttributeValue(curChar, "MinDist", "0"), out character.mfMinDist)) character.mfMinDist = 0;
						if (!float.TryParse(GetAttributeValue(curChar, "MaxDist", "0"), out character.mfMaxDist)) character.mfMaxDist = 0;
						if (!float.TryParse(GetAttributeValue(curChar, "MinFreq", "22000"), out character.mfMinFreq)) character.mfMinFreq = 22000;
						if (!float.TryParse(GetAttributeValue(curChar, "MaxFreq", "22000"), out character.mfMaxFreq)) character.mfMaxFreq = 22000;
						// -1 is kept as a default whenever the attribute is missing or unreadable.
						if (!float.TryParse(GetAttributeValue(curChar, "MaxListeningDist", "-1"), out character.mfMaxListeningDist)) character.mfMaxListeningDist = -1;

						character.msFrequencyFilter = GetAttributeValue(curChar, "FrequencyFilter", "None");
						
						// Keeps future AddCharacter IDs above every ID loaded. For example, with
						// the counter at 5 after AddCharacter and a file ID of 9, the counter
						// becomes 10; an ID of -1 gives max(5, 0) and leaves it at 5.
						mlCharacterId = Math.Max(mlCharacterId, character.mlId + 1);
					}
				}
				else if (node.Name == "Scenes") //load voice scenes
				{
					foreach (XmlNode curScene in node.ChildNodes)
					{
						Scene voiceScene = AddVoiceScene();
						voiceScene.mbGlobal = abGlobal;
						int.TryParse(GetAttributeValue(curScene, "ID", "-1"), out voiceScene.mlId);
						voiceScene.msName = GetAttributeValue(curScene, "Name", "");
						voiceScene.msDefaultCriteria = GetAttributeValue(curScene, "DefaultCriteria", "");
						// Done before the remaining attributes are parsed, but it depends only on
						// the ID, so the order does not change the result.
						mlVoiceSceneId = Math.Max(mlVoiceSceneId, voiceScene.mlId + 1);

						// An unparseable FocusPrio leaves 0, the same as a missing one.
						int.TryParse(GetAttributeValue(curScene, "FocusPrio", "0"), out voiceScene.mlFocusPrio);
						if (!float.TryParse(GetAttributeValue(curScene, "Volume", "1"), out voiceScene.mfVolume)) voiceScene.mfVolume = 1;
						if (!float.TryParse(GetAttributeValue(curScene, "ReverbVolume", "1"), out voiceScene.mfReverbVolume)) voiceScene.mfReverbVolume = 1;
						voiceScene.mbForceMaxVol = GetAttributeValue(curScene, "ForceMaxVolume", "False").ToLower() == "true";
					}
				}
				else if (node.Name == "Effects")//load effects
				{
					foreach (XmlNode curEffect in node.ChildNodes)
					{
						Effect effect = AddEffect();
						effect.mbGlobal = abGlobal;

						int.TryParse(GetAttributeValue(curEffect, "ID", "-1"), out effect.mlId);
						effect.msName = GetAttributeValue(curEffect, "Name", "");
						effect.msGlobalStartEffectFile = GetAttributeValue(curEffect, "GlobalStartEffectFile", "");
						effect.msGlobalEndEffectFile = GetAttributeValue(curEffect, "GlobalEndEffectFile", "");
						// A failed parse leaves 0, which matches the default.
						float.TryParse(GetAttributeValue(curEffect, "GlobalVoiceOffset", "0"), out effect.mfGlobalVoiceOffset);

						mlEffectId = Math.Max(mlEffectId, effect.mlId + 1);
					}
				}
			}
		}

		/// <summary>
		/// Same pattern as LoadVoice: items are appended, IDs come from the file, with -1 when the
		/// attribute is missing and 0 when it is unreadable, and each counter is raised to the
		/// loaded ID plus one.
		/// </summary>
		static public void LoadEvents(XmlNode apParent, bool abGlobal)
		{
			//load owners
			foreach (XmlNode node in apParent.ChildNodes)
			{
				if (node.Name == "Owners")
				{
					foreach (XmlNode curOwner in node.ChildNodes)
					{
						Owner owner = AddOwner();
						owner.mbGlobal = abGlobal;

						int.TryParse(GetAttributeValue(curOwner, "ID", "-1"), out owner.mlId);
						owner.msName = GetAttributeValue(curOwner, "Name", "");

						mlOwnerId = Math.Max(mlOwnerId, owner.mlId + 1);
					}
				}
				else if (node.Name == "Scenes") //load event scenes
				{
					foreach (XmlNode curScene in node.ChildNodes)
					{
						Scene eventScene = AddEventScene();
						eventScene.mbGlobal = abGlobal;

						int.TryParse(GetAttributeValue(curScene, "ID", "-1"), out eventScene.mlId);
						eventScene.msName = GetAttributeValue(curScene, "Name", "");

						mlEventSceneId = Math.Max(mlEventSceneId, eventScene.mlId + 1);
					}
				}
			}
		}

		/// <summary>
		/// Post-increment, so right after Clear the first character gets ID 0 and the counter moves
		/// to 1. All other fields keep their defaults.
		/// </summary>
		static public Character AddCharacter()
		{
			Character character = new Character();
			character.mlId = mlCharacterId++;
			mvCharacters.Add(character);
			return character;
		}

		static public Effect AddEffect()
		{
			Effect effect = new Effect();
			effect.mlId = mlEffectId++;
			mvEffects.Add(effect);
			return effect;
		}

		static public Owner AddOwner()
		{
			Owner owner = new Owner();
			owner.mlId = mlOwnerId++;
			mvOwners.Add(owner);
			return owner;
		}

		static public Scene AddEventScene()
		{
			Scene eventScene = new Scene();
			eventScene.mlId = mlEventSceneId++;
			mvEventScenes.Add(eventScene);
			return eventScene;
		}

		static public Scene AddVoiceScene()
		{
			Scene voiceScene = new Scene();
			voiceScene.mlId = mlVoiceSceneId++;
			mvVoiceScenes.Add(voiceScene);
			return voiceScene;
		}

		/// <summary>
		/// The rename happens even if apRemove is not in the list, in which case Remove just
		/// returns false.
		/// </summary>
		static public void DeleteCharacter(Character apRemove)
		{
			apRemove.msName = "<Deleted>";
			mvCharacters.Remove(apRemove);
		}

		static public void DeleteEffect(Effect apRemove)
		{
			apRemove.msName = "<Deleted>";
			mvEffects.Remove(apRemove);
		}

		static public void DeleteOwner(Owner apRemove)
		{
			apRemove.msName = "<Deleted>";
			mvOwners.Remove(apRemove);
		}

		static public void DeleteEventScene(Scene apRemove)
		{
			apRemove.msName = "<Deleted>";
			mvEventScenes.Remove(apRemove);
		}

		static public void DeleteVoiceScene(Scene apRemove)
		{
			apRemove.msName = "<Deleted>";
			mvVoiceScenes.Remove(apRemove);
		}

		/// <summary>
		/// Returns the first character with this ID, or null if none has it. Loading can create
		/// repeated IDs, and then the earliest one in the list wins.
		/// </summary>
		static public Character GetCharacter(int alId)
		{
			foreach (Character curCharacter in mvCharacters)
			{
				if (curCharacter.mlId == alId)
				{
					return curCharacter;
				}
			}

			return null;
		}

		static public Effect GetEffect(int alId)
		{
			foreach (Effect curEffect in mvEffects)
			{
				if (curEffect.mlId == alId)
				{
					return curEffect;
				}
			}

			return null;
		}

		static public Scene GetVoiceScene(int alId)
		{
			foreach (Scene curScene in mvVoiceScenes)
			{
				if (curScene.mlId == alId)
				{
					return curScene;
				}
			}

			return null;
		}

		static public Scene GetEventScene(int alId)
		{
			foreach (Scene curScene in mvEventScenes)
			{
				if (curScene.mlId == alId)
				{
					return curScene;
				}
			}

			return null;
		}

		static public Owner GetOwner(int alId)
		{
			foreach (Owner curOwner in mvOwners)
			{
				if (curOwner.mlId == alId)
				{
					return curOwner;
				}
			}
			return null;
		}

		/// <summary>
		/// With abSkipGlobal it counts only the items SaveVoice would write; without it, globals
		/// are included.
		/// </summary>
		static public int GetCharacterNum(bool abSkipGlobal = false)
		{
			if (abSkipGlobal)
			{
				int num = 0;

				foreach (Character curCharacter in mvCharacters)
				{
					if (!curCharacter.mbGlobal)
					{
						num++;
					}
				}
				return num;
			}

			return mvCharacters.Count;
		}

		static public int GetEffectNum(bool abSkipGlobal = false)
		{
			if (abSkipGlobal)
			{
				int num = 0;

				foreach (Effect curEffect in mvEffects)
				{
					if (!curEffect.mbGlobal)
					{
						num++;
					}
				}
				return num;
			}

			return mvEffects.Count;
		}

		static public int GetVoiceSceneNum(bool abSkipGlobal = false)
		{
			if (abSkipGlobal)
			{
				int num = 0;

				foreach (Scene curScene in mvVoiceScenes)
				{
					if (!curScene.mbGlobal)
					{
						num++;
					}
				}
				return num;
			}

			return mvVoiceScenes.Count;
		}

		static public int GetEventSceneNum(bool abSkipGlobal = false)
		{
			if (abSkipGlobal)
			{
				int num = 0;

				foreach (Scene curScene in mvEventScenes)
				{
					if (!curScene.mbGlobal)
					{
						num++;
					}
				}
				return num;
			}

			return mvEventScenes.Count;
		}

		static public int GetOwnerNum(bool abSkipGlobal = false)
		{
			if (abSkipGlobal)
			{
				int num = 0;

				foreach (Owner curOwner in mvOwners)
				{
					if (!curOwner.mbGlobal)
					{
						num++;
					}
				}
				return num;
			}

			return mvOwners.Count;
		}

		/// <summary>
		/// alId is a list position, not an item ID, and an out-of-range value throws
		/// ArgumentOutOfRangeException.
		/// </summary>
		static public Character GetCharacterAt(int alId)
		{
			return mvCharacters[alId];
		}

		static public Effect GetEffectAt(int alId)
		{
			return mvEffects[alId];
		}

		static public Scene GetVoiceSceneAt(int alId)
		{
			return mvVoiceScenes[alId];
		}

		static public Scene GetEventSceneAt(int alId)
		{
			return mvEventScenes[alId];
		}

		static public Owner GetOwnerAt(int alId)
		{
			return mvOwners[alId];
		}

		/// <summary>
		/// Returns true for a null or whitespace name as well as for a taken one, so true means the
		/// name cannot be used. Matching is exact and case-sensitive, and it covers global items
		/// too.
		/// </summary>
		static public bool CheckDuplicateCharacter(string asName)
		{
			if (string.IsNullOrWhiteSpace(asName))
				return true;

			foreach (Character curCharacter in mvCharacters)
			{
				if (curCharacter.msName == asName)
				{
					return true;
				}
			}

			return false;
		}

		static public bool CheckDuplicateOwner(string asName)
		{
			if (string.IsNullOrWhiteSpace(asName))
				return true;

			foreach (Owner curOwner in mvOwners)
			{
				if ( curOwner.msName == asName)
				{
					return true;
				}
			}
			return false;
		}

		static public bool CheckDuplicateEventScene(string asName)
		{
			if (string.IsNullOrWhiteSpace(asName))
				return true;


			foreach (Scene curScene in mvEventScenes)
			{
				if (curScene.msName == asName)
				{
					return true;
				}
			}

			return false;
		}

		static public bool CheckDuplicateVoiceScene(string asName)
		{
			if (string.IsNullOrWhiteSpace(asName))
				return true;

			foreach (Scene curScene in mvVoiceScenes)
			{
				if (curScene.msName == asName)
				{
					return true;
				}
			}

			return false;
		}

		static public bool CheckDuplicateEffect(string asName)
		{
			if (string.IsNullOrWhiteSpace(asName))
				return true;

			foreach (Effect curEffect in mvEffects)
			{
				if (curEffect.msName == asName)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// When abGlobal is false, global owners are skipped; when it is true, both kinds can
		/// match. The first match in list order is returned, or null if there is none.
		/// </summary>
		static public Owner GetOwner(string asName, bool abGlobal)
		{
			foreach (Owner curOwner in mvOwners)
			{
				if (curOwner.msName == asName && (!curOwner.mbGlobal || abGlobal))
				{
					return curOwner;
				}
			}
			return null;
		}

		static public Scene GetEventScene(string asName, bool abGlobal)
		{
			foreach (Scene curScene in mvEventScenes)
			{
				if (curScene.msName == asName && (!curScene.mbGlobal || abGlobal))
				{
					return curScene;
				}
			}

			return null;
		}

		static public Scene GetVoiceScene(string asName, bool abGlobal)
		{
			foreach (Scene curScene in mvVoiceScenes)
			{
				if (curScene.msName == asName && (!curScene.mbGlobal || abGlobal))
				{
					return curScene;
				}
			}

			return null;
		}

		static public Effect GetEffect(string asName, bool abGlobal)
		{
			foreach (Effect curEffect in mvEffects)
			{
				if (curEffect.msName == asName && (!curEffect.mbGlobal || abGlobal))
				{
					return curEffect;
				}
			}

			return null;
		}

		static public Character GetCharacter(string asName, bool abGlobal)
		{
			foreach (Character curCharacter in mvCharacters)
			{
				if (curCharacter.msName == asName && (!curCharacter.mbGlobal || abGlobal))
				{
					return curCharacter;
				}
			}

			return null;
		}
	}
}
