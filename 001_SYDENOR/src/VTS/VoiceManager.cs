/*
 * Builds a static registry of text-to-speech voices grouped by language and answers lookups over
 * it. Init first creates one empty list per configured language key plus a catch-all key. It then
 * fills those lists through per-provider helpers that all lead to AddVoice, which derives each
 * voice's ID, service name and localization strings from a "KEY|locale" language key, a region and
 * a "display|service" name. Last, it appends one shared studio voice to every list. The dictionary
 * and language list are shared static state, so Init must run before any getter, and calling Init
 * again replaces the previous registry. GetSpokenText turns a character's voice value into either
 * a studio reference or a looked-up Voice.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SYDENOR.VTS
{
	/// <summary>
	/// Every member is static, so no instance of this class carries any state of its own.
	/// </summary>
	public class VoiceManager
	{
		/// <summary>
		/// Sentinel voice value. When a context character's voice equals this string, GetSpokenText
		/// builds a studio reference instead of looking up a synthesized voice.
		/// </summary>
		public const string STUDIO_REF = "STUDIO_VTS";

		/// <summary>
		/// Extra language key registered after the configured ones. Init gives its list no provider
		/// voices, only the shared studio voice. If VTSLanguages.AllLanguages already contained
		/// this key, Dictionary.Add would throw ArgumentException.
		/// </summary>
		public const string OTHER_LANGUAGE_REF = "_OTHER_";

		// key =  Language code (ISO 639-1, ISO 639-2B)| region code (ISO 3166-1)
		private static Dictionary<string, List<Voice>> VoicesByLanguage { get; set; }

		/// <summary>
		/// Holds the dictionary's keys in registration order: every key of
		/// VTSLanguages.AllLanguages, then OTHER_LANGUAGE_REF, whether or not any provider voice
		/// was added for that key. It stays null until Init runs.
		/// </summary>
		public static List<string> AvailableLanguages { get; private set; }

		/// <summary>
		/// Each provider call below takes a language key, optionally written as "KEY|locale", plus
		/// an optional region. KEY must already be a dictionary key, and the locale part only feeds
		/// the service strings. Calls without a region reuse the key as region. A base key missing
		/// from the dictionary makes AddVoice throw KeyNotFoundException, which stops Init part way
		/// with the lists only partly filled.
		/// </summary>
		public static void Init()
		{
			// New instances on each call, so a second Init starts empty instead of appending
			// duplicates to the old lists.
			VoicesByLanguage = new Dictionary<string, List<Voice>>();
			AvailableLanguages = new List<string>();

			// One list per configured key. Regional variants such as EN with US, GB, AU or IN
			// share their base key's list rather than getting their own.
			foreach (string languageKey in VTSLanguages.AllLanguages.Keys)
			{
				VoicesByLanguage.Add(languageKey, new List<Voice>());
				AvailableLanguages.Add(languageKey);
			}

			// Added after the loop, so this key comes last both in the dictionary's insertion
			// order and in AvailableLanguages.
			VoicesByLanguage.Add(OTHER_LANGUAGE_REF, new List<Voice>());
			AvailableLanguages.Add(OTHER_LANGUAGE_REF);

			// FRENCH GOOGLE
			AddGoogleVoices("FR",
				new string[]
				{
					"Louis|Standard-B",
					"Gabriel|Standard-D",
					"Lucas|Wavenet-B",
					"Nathan|Wavenet-D"
				},
				new string[]
				{
					"Inès|Standard-A",
					"Anna|Standard-C",
					"Mélina|Standard-E",
					"Chloé|Wavenet-A",
					"Jade|Wavenet-C",
					"Zoé|Wavenet-E",
				}
			);
			// FRENCH ACAPELA
			AddAcapelaVoices("FR",
				new string[]
				{
					"Bruno",
					"Antoine"
				},
				new string[]
				{
					"Manon",
					"Alice",
					"Margaux",
					"Claire",
					"Julie",
					"Anais"
				}
			);
			// FRENCH READSPEAKER
			AddReadSpeakerVoices("FR",
				new string[]
				{
					"Thomas|Male01",
					"Benoit|Benoit-DNN",
				},
				new string[]
				{
					"Elise|Female05",
					"Audrey|Female03",
					"Celine|Female04",
					"Roxane|Roxane-DNN",
				}
			);
			// FRENCH AZURE
			AddMSAzureVoices("FR",
				new string[]
				{
					"Henri|HenriNeural",
					"Alain|AlainNeural",
					"Claude|ClaudeNeural",
					"Jerome|JeromeNeural",
					"Maurice|MauriceNeural",
					"Yves|YvesNeural"
				},
				new string[]
				{
					"Denise|DeniseNeural",
					"Brigitte|BrigitteNeural",
					"Celeste|CelesteNeural",
					"Coralie|CoralieNeural",
					"Jacqueline|JacquelineNeural",
					"Josephine|JosephineNeural",
					"Yvette|YvetteNeural"
				}
			);
			// FRENCH IBM
			AddIBMVoices("FR",
				new string[]
				{
					"Nicolas|NicolasV3",
				},
				new string[]
				{
					"Renée|ReneeV3",
				}
			);

			// FRENCH CA GOOGLE
			AddGoogleVoices("FR", "CA",
				new string[]
				{
					"Arthur|Standard-B",
					"Auguste|Standard-D",
					"Jules|Wavenet-B",
					"Léon|Wavenet-D"
				},
				new string[]
				{
					"Romy|Standard-A",
					"Livia|Standard-C",
					"Mila|Wavenet-A",
					"Charlotte|Wavenet-C"
				}
			);
			// FRENCH CA ACAPELA
			AddAcapelaVoices("FR", "CA",
				new string[]
				{
				},
				new string[]
				{
					"Louise"
				}
			);
			// FRENCH CA READSPEAKER
			AddReadSpeakerVoices("FR", "CA",
				new string[]
				{
					"Léo|Leo"
				},
				new string[]
				{
					"Chloé|Chloe"
				}
			);
			// FRENCH CA AZURE
			AddMSAzureVoices("FR", "CA",
				new string[]
				{
					"Antoine|AntoineNeural",
					"Jean|JeanNeural"
				},
				new string[]
				{
					"Sylvie|SylvieNeural"
				}
			);
			// FRENCH CA IBM
			AddIBMVoices("FR", "CA",
				new string[]
				{
				},
				new string[]
				{
					"Louise|LouiseV3"
				}
			);

			// ENGLISH US GOOGLE
			AddGoogleVoices("EN", "US",
				new string[]
				{
					"Michael|Standard-B",
					"Justin|Standard-D",

					"Ethan|Standard-I",
					"Noah|Standard-J",

					"Daniel|Wavenet-A",
					"Matthew|Wavenet-B",
					"John|Wavenet-D",

					"Tom|Wavenet-I",
					"Aaron|Wavenet-J"
				},
				new string[]
				{
					"Emily|Standard-C",
					"Hannah|Standard-E",
					"Mia|Standard-G",
					"Lana|Standard-H",

					"Ashley|Wavenet-C",
					"Jessica|Wavenet-E",
					"Katie|Wavenet-F",
					"Cassie|Wavenet-G",
					"Kayla|Wavenet-H",
				}
			);
			// ENGLISH US ACAPELA
			AddAcapelaVoices("EN", "US",
				new string[]
				{
					"Ryan",
					"Kenny",
					"Micah",
					"Rod",
					"Will",
					"Saul"
				},
				new string[]
				{
					"Karen",
					"Laura",
					"Tracy",
					"Nelly",
					"Sharon",
				}
			);
			// ENGLISH US READSPEAKER
			AddReadSpeakerVoices("EN", "US",
				new string[]
				{
					"Jeff|Male01",
					"Mark|Male06",
					"James|James-DNN",
				},
				new string[]
				{
					"Kendra|Female05",
					"Sophie|Female06",
					"Julie|Julie-DNN",
				}
			);
			// ENGLISH US AZURE
			AddMSAzureVoices("EN", "US",
				new string[]
				{
					"Guy|GuyNeural",
					"Brandon|BrandonNeural",
					"Christopher|ChristopherNeural",
					"Davis|DavisNeural",
					"Eric|EricNeural",
					"Jacob|JacobNeural",
					"Jason|JasonNeural",
					"Roger|RogerNeural",
					"Steffan|SteffanNeural",
					"tony|tonyNeural"
				},
				new string[]
				{
					"Jenny|JennyNeural",
					"Aria|AriaNeural",
					"Amber|AmberNeural",
					"Ashley|AshleyNeural",
					"Cora|CoraNeural",
					"Elizabeth|ElizabethNeural",
					"Jane|JaneNeural",
					"Michelle|MichelleNeural",
					"Monica|MonicaNeural",
					"Nancy|NancyNeural",
					"Sara|SaraNeural"
				}
			);
			// ENGLISH US IBM
			AddIBMVoices("EN", "US",
				new string[]
				{
					"Henry|HenryV3",
					"Kevin|KevinV3",
					"Michael|MichaelV3"
				},
				new string[]
				{
					"Allison|AllisonV3",
					"Emily|EmilyV3",
					"Lisa|LisaV3",
					"Olivia|OliviaV3"
				}
			);

			// ENGLISH GB GOOGLE
			AddGoogleVoices("EN", "GB",
				new string[]
				{
					"Josh|Standard-B",
					"Harry|Standard-D",

					"Jack|Wavenet-B",
					"Oliver|Wavenet-D"
				},
				new string[]
				{
					"Beth|Standard-A",
					"Rebecca|Standard-C",
					"Ruby|Standard-F",

					"Olivia|Wavenet-A",
					"Megan|Wavenet-C",
					"Victoria|Wavenet-F",
				}
			);
			// ENGLISH GB ACAPELA
			AddAcapelaVoices("EN", "UK",
				new string[]
				{
					"Graham",
					"Nizareng",
					"Peter"
				},
				new string[]
				{
					"Lucy",
					"Rachel",
				}
			);
			// ENGLISH GB READSPEAKER
			AddReadSpeakerVoices("EN", "UK",
				new string[]
				{
					"Brian|Male02",
					"Hugh|Hugh-DNN",
				},
				new string[]
				{
					"Amy|Female01",
					"Emma|Female03",
					"Alice|Alice-DNN",
					"Bridget|Bridget-DNN",
				}
			);
			// ENGLISH GB AZURE
			AddMSAzureVoices("EN", "GB",
				new string[]
				{
					"Ryan|RyanNeural",
					"Alfie|AlfieNeural",
					"Elliot|ElliotNeural",
					"Ethan|EthanNeural",
					"Noah|NoahNeural",
					"Oliver|OliverNeural",
					"Thomas|ThomasNeural"
				},
				new string[]
				{
					"Mia|SoniaNeural",
					"Libby|LibbyNeural",
					"Abbi|AbbiNeural",
					"Bella|BellaNeural",
					"Hollie|HollieNeural",
					"Olivia|OliviaNeural"
				}
			);
			// ENGLISH GB IBM
			AddIBMVoices("EN", "GB",
				new string[]
				{
					"James|JamesV3"
				},
				new string[]
				{
					"Charlotte|CharlotteV3",
					"Kate|KateV3"
				}
			);

			// ENGLISH AU GOOGLE
			AddGoogleVoices("EN", "AU",
				new string[]
				{
					"Zach|Standard-B",
					"Quinlan|Standard-D",

					"Steven|Wavenet-B",
					"Dominick|Wavenet-D"
				},
				new string[]
				{
					"Cerys|Standard-A",
					"Hermione|Standard-C",

					"Felicity|Wavenet-A",
					"Pepper|Wavenet-C"
				}
			);
			// ENGLISH AU ACAPELA
			AddAcapelaVoices("EN", "AU",
				new string[]
				{
					"Tyler"
				},
				new string[]
				{
					"Lisa",
				}
			);
			// ENGLISH AU AZURE
			AddMSAzureVoices("EN", "AU",
				new string[]
				{
					"William|WilliamNeural",
					"Darren|DarrenNeural",
					"Duncan|DuncanNeural",
					"Ken|KenNeural",
					"Neil|NeilNeural",
					"Tim|TimNeural"
				},
				new string[]
				{
					"Natasha|NatashaNeural",
					"Annette|AnnetteNeural",
					"Elsie|ElsieNeural",
					"freya|freyaNeural",
					"Joanne|JoanneNeural",
					"Kim|KimNeural",
					"Tina|TinaNeural",
				}
			);
			// ENGLISH AU IBM
			MarkAsDeprecated(AddIBMVoices("EN", "AU",
				new string[]
				{
					"Craig",
					"Steve"
				},
				new string[]
				{
					"Madison"
				}
			), new DateTime(2023, 3, 31));

			// ENGLISH IN GOOGLE
			AddGoogleVoices("EN", "IN",
				new string[]
				{
					"Abhijeet|Standard-B",
					"Ganesh|Standard-C",

					"Amrit|Wavenet-B",
					"Darshan|Wavenet-C"
				},
				new string[]
				{
					"Arya|Standard-A",
					"Mira|Standard-D",

					"Neela|Wavenet-A",
					"Kali|Wavenet-D"
				}
			);
			// ENGLISH IN ACAPELA
			AddAcapelaVoices("EN", "IN",
				new string[]
				{
				},
				new string[]
				{
					"Deepa"
				}
			);
			// ENGLISH IN AZURE
			AddMSAzureVoices("EN", "IN",
				new string[]
				{
					"Prabhat|PrabhatNeural"
				},
				new string[]
				{
					"Neerja|NeerjaNeural"
				}
			);

			// CZECH ACAPELA
			AddAcapelaVoices("CZ", // there is no available Google
				new string[]
				{
				},
				new string[]
				{
					"Eliska"
				}
			);
			// CZECH AZURE
			AddMSAzureVoices("CZ|CS", "CZ", // there is no available Google
				new string[]
				{
					"Antonín|AntoninNeural"
				},
				new string[]
				{
					"Vlasta|VlastaNeural"
				}
			);
			// CZECH IBM
			MarkAsDeprecated(AddIBMVoices("CZ|CS", "CZ",//there is no available Google
				new string[]
				{
				},
				new string[]
				{
					"Alena"
				}
			), new DateTime(2023, 3, 31));

			// JAPANESE GOOGLE
			AddGoogleVoices("JP|JA", "JP",
				new string[]
				{
					"Kenzo|Standard-C",
					"Nao|Standard-D",

					"Kenji|Wavenet-C",
					"Hiro|Wavenet-D"
				},
				new string[]
				{
					"Yui|Standard-A",
					"Aïna|Standard-B",

					"Yuki|Wavenet-A",
					"Rima|Wavenet-B"
				}
			);
			// JAPANESE ACAPELA
			AddAcapelaVoices("JP",
				new string[]
				{
				},
				new string[]
				{
					"Sakura"
				}
			);
			// JAPANESE AZURE
			AddMSAzureVoices("JP|JA", "JP",
				new string[]
				{
					"Keita|KeitaNeural",
					"Daichi|DaichiNeural",
					"Naoki|NaokiNeural"
				},
				new string[]
				{
					"Nanami|NanamiNeural",
					"Mayu|MayuNeural",
					"shiori|shioriNeural",
				}
			);
			// JAPANESE IBM
			AddIBMVoices("JP|JA", "JP",
				new string[]
				{
				},
				new string[]
				{
					"Emi|EmiV3"
				}
			);

			// GERMAN GOOGLE
			AddGoogleVoices("DE",
				new string[]
				{
					"Philipp|Standard-B",
					"Armand|Standard-E",

					"Marcel|Wavenet-B",
					"Tim|Wavenet-D",
					"Johan|Wavenet-E"
				},
				new string[]
				{
					"Alina|Standard-A",
					"Alicia|Standard-F",

					"Nina|Wavenet-A",
					"Kora|Wavenet-C",
					"Eléonore|Wavenet-F"
				}
			);
			// GERMAN ACAPELA
			AddAcapelaVoices("DE",
				new string[]
				{
					"Andreas",
					"Klaus"
				},
				new string[]
				{
					"Claudia",
					"Julia",
					"Sarah",
				}
			);
			// GERMAN READSPEAKER
			AddReadSpeakerVoices("DE",
				new string[]
				{
					"Max|Male04",
					"Tim|Tim",
				},
				new string[]
				{
					"Marlene|Female01",
					"Lena|Lena",
				}
			);
			// GERMAN AZURE
			AddMSAzureVoices("DE",
				new string[]
				{
					"Conrad|ConradNeural",
					"Bernd|BerndNeural",
					"Christoph|ChristophNeural",
					"Kasper|KasperNeural",
					"Killian|KillianNeural",
					"Klaus|KlausNeural",
					"Ralf|RalfNeural",
				},
				new string[]
				{
					"Katja|KatjaNeural",
					"Amala|AmalaNeural",
					"Elke|ElkeNeural",
					"Klarissa|KlarissaNeural",
					"Louisa|LouisaNeural",
					"Maja|MajaNeural",
					"Tanja|TanjaNeural",
				}
			);
			// GERMAN IBM
			AddIBMVoices("DE",
				new string[]
				{
					"Dieter|DieterV3",
				},
				new string[]
				{
					"Birgit|BirgitV3",
					"Erika|ErikaV3",
				}
			);

			// ITALIAN GOOGLE
			AddGoogleVoices("IT",
				new string[]
				{
					"Enzo|Standard-C",
					"Diego|Standard-D",

					"Luca|Wavenet-C",
					"Giulian|Wavenet-D"
				},
				new string[]
				{
					"Giulia|Standard-B",
					"Valentina|Wavenet-B"
				}
			);

			//deprecated voices
			MarkAsDeprecated(AddGoogleVoices("IT",
				new string[]
				{
				},
				new string[]
				{
					"Francesca|Standard-A",
					"Livia|Wavenet-A"
				}
			), new DateTime(2023, 7, 9));
			// ITALIAN ACAPELA
			AddAcapelaVoices("IT",
				new string[]
				{
					"Vittorio"
				},
				new string[]
				{
					"Chiara",
					"Fabiana"
				}
			);
			// ITALIAN READSPEAKER
			AddReadSpeakerVoices("IT",
				new string[]
				{
					"Giorgio|Male02",
					"Roberto|Roberto",
				},
				new string[]
				{
					"Carla|Female02",
					"Elisa|Elisa",
					"Gina|Gina",
				}
			);
			// ITALIAN AZURE
			AddMSAzureVoices("IT",
				new string[]
				{
					"Diego|DiegoNeural",
					"Benigno|benignoNeural",
					"Calimero|CalimeroNeural",
					"Cataldo|CataldoNeural",
					"Gianni|GianniNeural",
					"Lisandro|LisandroNeural",
					"Rinaldo|RinaldoNeural"
				},
				new string[]
				{
					"Isabella|IsabellaNeural",
					"Elsa|ElsaNeural",
					"Fabiola|FabiolaNeural",
					"Fiamma|FiammaNeural",
					"Imelda|ImeldaNeural",
					"Irma|IrmaNeural",
					"Palmira|PalmiraNeural",
				}
			);
			// ITALIAN IBM
			AddIBMVoices("IT",
				new string[]
				{
				},
				new string[]
				{
					"Francesca|FrancescaV3"
				}
			);

			// SPANISH GOOGLE
			AddGoogleVoices("ES",
				new string[]
				{
				},
				new string[]
				{
					"Elena|Standard-C",
				}
			);
			// SPANISH ACAPELA
			AddAcapelaVoices("ES",
				new string[]
				{
					"Antonio"
				},
				new string[]
				{
					"Ines",
					"Maria",
					"Laia"
				}
			);
			// SPANISH READSPEAKER
			AddReadSpeakerVoices("ES",
				new string[]
				{
					"Victor|Manuel"
				},
				new string[]
				{
					"Pilar|Female04",
					"Lola|Lola"
				}
			);
			// SPANISH AZURE
			AddMSAzureVoices("ES",
				new string[]
				{
					"Alvaro|AlvaroNeural",
					"Arnau|ArnauNeural",
					"Dario|DarioNeural",
					"Elias|EliasNeural",
					"Nil|NilNeural",
					"Saul|SaulNeural",
					"Teo|TeoNeural"
				},
				new string[]
				{
					"Elvira|ElviraNeural",
					"Abril|AbrilNeural",
					"Estrella|EstrellaNeural",
					"Laia|LaiaNeural",
					"Lia|LiaNeural",
					"Triana|TrianaNeural",
					"Vera|VeraNeural"
				}
			);
			// SPANISH IBM
			AddIBMVoices("ES",
				new string[]
				{
					"Enrique|EnriqueV3"
				},
				new string[]
				{
					"Laura|LauraV3",
				}
			);

			// SPANISH AMERICAN ACAPELA
			AddAcapelaVoices("ES", "US",
				new string[]
				{
					"Rodrigo"
				},
				new string[]
				{
					"Rosa"
				}
			);
			// SPANISH AMERICAN READSPEAKER
			AddReadSpeakerVoices("ES", "US",
				new string[]
				{
					"Miguel|Male01",
				},
				new string[]
				{
					"Penelope|Female01",
				}
			);
			// SPANISH AMERICAN IBM
			AddIBMVoices("ES", "US",
				new string[]
				{
				},
				new string[]
				{
					"Sofia|SofiaV3",
				}
			);
			// SPANISH AMERICAN AZURE
			AddMSAzureVoices("ES", "US",
				new string[]
				{
					"Alonso|AlonsoNeural",
				},
				new string[]
				{
					"Paloma|PalomaNeural",
				}
			);

			// CHINESE ACAPELA
			AddAcapelaVoices("CN",
				new string[]
				{
				},
				new string[]
				{
					"Lulu"
				}
			);
			// CHINESE GOOGLE
			AddGoogleVoices("CN|CMN", "CN",
				new string[]
				{
					"Tao|Standard-B",
					"Shun|Standard-C",

					"Lian|Wavenet-B",
					"Bao|Wavenet-C"
				},
				new string[]
				{
					"Liya|Standard-A",
					"Mei|Standard-D",

					"Linh|Wavenet-A",
					"An|Wavenet-D"
				}
			);
			// CHINESE AZURE
			AddMSAzureVoices("CN|ZH", "CN",
				new string[]
				{
					"Yunyang|YunyangNeural",
					"Yunye|YunyeNeural",
					"yunfeng|yunfengNeural",
					"yunhao|yunhaoNeural",
					"yunjian|yunjianNeural",
					"yunxi|yunxiNeural",
					"yunze|yunzeNeural",
				},
				new string[]
				{
					"Xiaoxiao|XiaoxiaoNeural",
					"Xiaoyou|XiaoyouNeural",
					"Xiaochen|XiaochenNeural",
					"Xiaohan|XiaohanNeural",
					"Xiaomeng|XiaomengNeural",
					"Xiaomo|XiaomoNeural",
					"Xiaoqiu|XiaoqiuNeural",
					"Xiaorui|XiaoruiNeural",
					"Xiaoyan|XiaoyanNeural",
					"Xiaoyi|XiaoyiNeural",
					"Xiaozhen|XiaozhenNeural"
				}
			);
			// Deprecation is applied per call: only the voices returned by this Add call get the
			// expiration date, while the same-language voices added by the previous call keep
			// none.
			MarkAsDeprecated(AddMSAzureVoices("CN|ZH", "CN", new string[] { }, new string[]
			{
				"Xiaoxuan|XiaoxuanNeural"
			}), new DateTime(2024, 2, 29));

			// CHINESE IBM
			MarkAsDeprecated(AddIBMVoices("CN|ZH", "CN",
				new string[]
				{
					"WangWei"
				},
				new string[]
				{
					"LiNa",
					"ZhangJing"
				}
			), new DateTime(2023, 3, 31));

			// CHINESE TW GOOGLE
			AddGoogleVoices("CN|CMN", "TW",
				new string[]
				{
					"Yu|Standard-B",
					"Jian|Standard-C",

					"Shan|Wavenet-B",
					"Sun|Wavenet-C"
				},
				new string[]
				{
					"Mai-Linh|Standard-A",

					"Ngoc|Wavenet-A",
				}
			);
			// CHINESE TW AZURE
			AddMSAzureVoices("CN|ZH", "TW",
				new string[]
				{
					"YunJhe|YunJheNeural",
				},
				new string[]
				{
					"HsiaoChen|HsiaoChenNeural",
					"HsiaoYu|HsiaoYuNeural",
				}
			);
			// CHINESE HK AZURE
			AddMSAzureVoices("CN|ZH", "HK",
				new string[]{
					"WanLung|WanLungNeural",
				},
				new string[]
				{
					"HiuGaai|HiuGaaiNeural",
					"HiuMaan|HiuMaanNeural",
				}
			);

			// DANISH GOOGLE
			AddGoogleVoices("DK|DA", "DK",
				new string[]
				{
					"Storm|Standard-C",
					"Marwin|Wavenet-C"
				},
				new string[]
				{
					"Else|Standard-A",
					"Vigga|Standard-D",
					"Saga|Standard-E",

					"Inger|Wavenet-A",
					"Esther|Wavenet-D",
					"Ellen|Wavenet-E"
				}
			);
			// DANISH ACAPELA
			AddAcapelaVoices("DK",
				new string[]
				{
					"Rasmus"
				},
				new string[]
				{
					"Mette"
				}
			);
			// DANISH AZURE
			AddMSAzureVoices("DK|DA", "DK",
				new string[]{
					"Jeppe|JeppeNeural",
				},
				new string[]
				{
					"Christel|ChristelNeural",
				}
			);

			// DUTCH GOOGLE
			AddGoogleVoices("NL",
				new string[]
				{
					"Maarten|Standard-B",
					"Magnus|Standard-C",

					"Maike|Wavenet-B",
					"Johannes|Wavenet-C"
				},
				new string[]
				{
					"Sanne|Standard-A",
					"Gonda|Standard-D",
					"Juliana|Standard-E",

					"Merel|Wavenet-A",
					"Tina|Wavenet-D",
					"Zulma|Wavenet-E"
				}
			);
			// DUTCH ACAPELA
			AddAcapelaVoices("NL",
				new string[]
				{
					"Daan",
					"Max",
					"Thijs"
				},
				new string[]
				{
					"Femke",
					"Jasmijn",
					"Merel",
				}
			);
			// DUTCH READSPEAKER
			AddReadSpeakerVoices("NL",
				new string[]
				{
					"Guus|Guus",
					"Alex|Alex",
				},
				new string[]
				{
					"Anne|Anne",
					"Kirsten|Female01",
				}
			);
			// DUTCH AZURE
			AddMSAzureVoices("NL",
				new string[]
				{
					"Maarten|MaartenNeural",
				},
				new string[]
				{
					"Colette|ColetteNeural",
					"Fenna|FennaNeural"
				}
			);
			// DUTCH IBM
			MarkAsDeprecated(AddIBMVoices("NL",
				new string[]
				{
					"Liam"
				},
				new string[]
				{
					"Emma"
				}
			), new DateTime(2023, 3, 31));

			// DUTCH BE ACAPELA
			AddAcapelaVoices("NL", "BE",
				new string[]
				{
					"Jeroen"
				},
				new string[]
				{
					"Sofie",
					"Zoe"
				}
			);
			// DUTCH BE AZURE
			AddMSAzureVoices("NL", "BE",
				new string[]
				{
					"Arnaud|ArnaudNeural",
				},
				new string[]
				{
					"Dena|DenaNeural",
				}
			);
			// DUTCH BE IBM
			MarkAsDeprecated(AddIBMVoices("NL", "BE",
				new string[]{
					"Bram"
				},
				new string[]{
					"Adele"
				}
			), new DateTime(2023, 3, 31));

			// FINNISH ACAPELA
			AddAcapelaVoices("FI",//there is no available Google
				new string[]
				{
				},
				new string[]
				{
					"Sanna",
				}
			);
			// FINNISH AZURE
			AddMSAzureVoices("FI",// there is no available Google
				new string[]
				{
					"Harri|HarriNeural"
				},
				new string[]
				{
					"Selma|SelmaNeural",
					"Noora|NooraNeural"
				}
			);

			// GREEK GOOGLE
			AddGoogleVoices("GR|EL", "GR",
				new string[]
				{
				},
				new string[]
				{
					"Léna|Standard-A",
					"Calie|Wavenet-A"
				}
			);
			// GREEK ACAPELA
			AddAcapelaVoices("GR",
				new string[]
				{
					"Dimitris"
				},
				new string[]
				{
				}
			);
			// GREEK AZURE
			AddMSAzureVoices("GR|EL", "GR",
				new string[]
				{
					"Nestoras|NestorasNeural"
				},
				new string[]
				{
					"Athina|AthinaNeural"
				}
			);

			// KOREAN GOOGLE
			AddGoogleVoices("KR|KO", "KR",
				new string[]
				{
					"Shin|Standard-C",
					"Song|Standard-D",
					"Lim|Wavenet-C",
					"Cho|Wavenet-D"
				},
				new string[]
				{
					"Kim|Standard-A",
					"Park|Standard-B",

					"Jin|Wavenet-A",
					"Jisu|Wavenet-B"
				}
			);
			// KOREAN ACAPELA
			AddAcapelaVoices("KR",
				new string[]
				{
				},
				new string[]
				{
					"Minji"
				}
			);
			// KOREAN AZURE
			AddMSAzureVoices("KR|KO", "KR",
				new string[]
				{
					"InJoon|InJoonNeural",
					"BongJin|BongJinNeural",
					"GookMin|GookMinNeural"
				},
				new string[]
				{
					"AtSun-Hihina|SunHiNeural",
					"JiMin|JiMinNeural",
					"SoonBok|SoonBokNeural",
					"YuJin|YuJinNeural"
				}
			);
			// KOREAN IBM
			MarkAsDeprecated(AddIBMVoices("KR|KO", "KR",
				new string[]
				{
					"Hyunjun",
					"SiWoo"
				},
				new string[]
				{
					"Youngmi",
					"Yuna"
				}
			), new DateTime(2023, 3, 31));

			// NORWEGIAN GOOGLE
			AddGoogleVoices("NO|NB", "NO",
				new string[]
				{
					"Jonas|Standard-B",
					"Henrik|Standard-D",

					"Magnus|Wavenet-B",
					"Sander|Wavenet-D"
				},
				new string[]
				{
					"Ingrid|Standard-A",
					"Amalie|Standard-C",
					"Silje|Standard-E",

					"Thea|Wavenet-A",
					"Selma|Wavenet-C",
					"Ingeborg|Wavenet-E"
				}
			);
			// NORWEGIAN ACAPELA
			AddAcapelaVoices("NO",
				new string[]
				{
					"Olav"
				},
				new string[]
				{
					"Bente",
					"Kari",
				}
			);
			// NORWEGIAN AZURE
			AddMSAzureVoices("NO|NB", "NO",
				new string[]
				{
					"Finn|FinnNeural"
				},
				new string[]
				{
					"Iselin|IselinNeural",
					"Pernille|PernilleNeural"
				}
			);

			// POLISH GOOGLE
			AddGoogleVoices("PL", "PL",
				new string[]
				{
					"Szymon|Standard-B",
					"Jakub|Standard-C",

					"Dawid|Wavenet-B",
					"Przemek|Wavenet-C"
				},
				new string[]
				{
					"Karolina|Standard-A",
					"Dominika|Standard-D",
					"Magdalena|Standard-E",

					"Ola|Wavenet-A",
					"Maja|Wavenet-D",
					"Zuzanna|Wavenet-E"
				}
			);
			// POLISH ACAPELA
			AddAcapelaVoices("PL",
				new string[]
				{
				},
				new string[]
				{
					"Ania",
					"Monika"
				}
			);
			// POLISH READSPEAKER
			AddReadSpeakerVoices("PL",
				new string[]
				{
					"Jacek|Male01",
					"Jan|Male02",
				},
				new string[]
				{
					"Maja|Female01",
					"Ania|Ania"
				}
			);
			// POLISH AZURE
			AddMSAzureVoices("PL",
				new string[]
				{
					"Marek|MarekNeural",
				},
				new string[]
				{
					"Agnieszka|AgnieszkaNeural",
					"Zofia|ZofiaNeural"
				}
			);

			// PORTUGAL GOOGLE
			AddGoogleVoices("PT",
				new string[]
				{
					"Afonso|Standard-B",
					"Pedro|Standard-C",

					"Miguel|Wavenet-B",
					"Rúben|Wavenet-C",
				},
				new string[]
				{
					"Rita|Standard-A",
					"Raquel|Standard-D",

					"Filipa|Wavenet-A",
					"Isabel|Wavenet-D"
				}
			);
			// PORTUGAL ACAPELA
			AddAcapelaVoices("PT",
				new string[]
				{
				},
				new string[]
				{
					"Celia"
				}
			);
			// PORTUGAL READSPEAKER
			AddReadSpeakerVoices("PT",
				new string[]
				{
					"Tiago|Tiago",
				},
				new string[]
				{
					"Carolina|Carolina",
				}
			);
			// PORTUGAL AZURE
			AddMSAzureVoices("PT",
				new string[]
				{
					"Duarte|DuarteNeural",
				},
				new string[]
				{
					"Fernanda|FernandaNeural",
					"Raquel|RaquelNeural",
				}
			);

			// PORTUGAL BRAZIL GOOGLE
			AddGoogleVoices("PT", "BR",
				new string[]
				{
				},
				new string[]
				{
					"Beatriz|Standard-A",

					"Sabrina|Wavenet-A"
				}
			);
			// PORTUGAL BRAZIL ACAPELA
			AddAcapelaVoices("PT", "BR",
				new string[]
				{
				},
				new string[]
				{
					"Marcia"
				}
			);
			// PORTUGAL BRAZIL READSPEAKER
			AddReadSpeakerVoices("PT", "BR",
				new string[]
				{
					"Rafael|Rafael",
				},
				new string[]
				{
					"Helena|Helena"
				}
			);
			// PORTUGAL BRAZIL AZURE
			AddMSAzureVoices("PT", "BR",
				new string[]
				{
					"Antonio|AntonioNeural",
					"Donato|DonatoNeural",
					"Fabio|FabioNeural",
					"Humberto|HumbertoNeural",
					"Julio|JulioNeural",
					"Nicolau|NicolauNeural",
					"Valerio|ValerioNeural"
				},
				new string[]
				{
					"Francisca|FranciscaNeural",
					"Brenda|BrendaNeural",
					"Elza|ElzaNeural",
					"Giovanna|GiovannaNeural",
					"Leila|LeilaNeural",
					"Manuela|ManuelaNeural",
					"Yara|YaraNeural"
				}
			);
			// PORTUGAL BRAZIL IBM
			AddIBMVoices("PT", "BR",
				new string[]
				{
				},
				new string[]
				{
					"Isabela|IsabelaV3"
				}
			);

			// RUSSIAN GOOGLE
			AddGoogleVoices("RU", "RU",
				new string[]
				{
					"Vlad|Standard-B",
					"Alexander|Standard-D",

					"Igor|Wavenet-B",
					"Alexey|Wavenet-D"
				},
				new string[]
				{
					"Olga|Standard-A",
					"Anastasia|Standard-C",
					"Yéléna|Standard-E",

					"Ksenia|Wavenet-A",
					"Masha|Wavenet-C",
					"Tatiana|Wavenet-E"
				}
			);
			// RUSSIAN ACAPELA
			AddAcapelaVoices("RU", "RU",
				new string[]
				{
				},
				new string[]
				{
					"Alyona"
				}
			);
			// RUSSIAN READSPEAKER
			AddReadSpeakerVoices("RU", "RU",
				new string[]
				{
					"Sergei|Male01",
				},
				new string[]
				{
					"Vera|Vera",
				}
			);
			// RUSSIAN AZURE
			AddMSAzureVoices("RU", "RU",
				new string[]
				{
					"Dmitry|DmitryNeural",
				},
				new string[]
				{
					"Svetlana|SvetlanaNeural",
					"Dariya|DariyaNeural",
				}
			);

			// SWEDISH GOOGLE
			AddGoogleVoices("SE|SV", "SE",
				new string[]
				{
				},
				new string[]
				{
					"Elise|Standard-A",
					"Tilda|Wavenet-A"
				}
			);
			// SWEDISH ACAPELA
			AddAcapelaVoices("SE",
				new string[]
				{
					"Emil",
					"Erik",
					"Kal"
				},
				new string[]
				{
					"Elin",
					"Emma",
					"Mia"
				}
			);
			// SWEDISH AZURE
			AddMSAzureVoices("SE|SV", "SE",
				new string[]
				{
					"Mattias|MattiasNeural"
				},
				new string[]
				{
					"Sofie|SofieNeural",
					"Hillevi|HilleviNeural"
				}
			);
			// SWEDISH IBM
			MarkAsDeprecated(AddIBMVoices("SE|SV", "SE",
				new string[]
				{
				},
				new string[]
				{
					"Ingrid",
				}
			), new DateTime(2023, 3, 31));
			// SWEDISH FI ACAPELA
			AddAcapelaVoices("SE", "FI",
				new string[]
				{
					"Samuel"
				},
				new string[]
				{
				}
			);

			// TURKISH GOOGLE
			AddGoogleVoices("TR", "TR",
				new string[]
				{
					"Mustafa|Standard-B",
					"Can|Standard-E",
					"Kayra|Wavenet-B",
					"Batuhan|Wavenet-E"
				},
				new string[]
				{
					"Betül|Standard-A",
					"Esra|Standard-C",
					"Buse|Standard-D",

					"Elif|Wavenet-A",
					"Rabia|Wavenet-C",
					"Deniz|Wavenet-D"
				}
			);
			// TURKISH ACAPELA
			AddAcapelaVoices("TR",
				new string[]
				{
				},
				new string[]
				{
					"Ipek"
				}
			);
			// TURKISH AZURE
			AddMSAzureVoices("TR", "TR",
				new string[]
				{
					"Ahmet|AhmetNeural",
				},
				new string[]
				{
					"Emel|EmelNeural",
				}
			);

			// UKRAINE AZURE
			AddMSAzureVoices("UK", "UA",
				new string[]{
					"Ostap|OstapNeural",
				},
				new string[]
				{
					"Polina|PolinaNeural",
				}
			);

			// ROMANIAN AZURE
			AddMSAzureVoices("RO", "RO",
				new string[]{
					"Emil|EmilNeural",
				},
				new string[]
				{
					"Alina|AlinaNeural",
				}
			);

			// HUNGARIA AZURE
			AddMSAzureVoices("HU", "HU",
				new string[]{
					"Tamas|TamasNeural",
				},
				new string[]
				{
					"Noemi|NoemiNeural",
				}
			);

			// SLOVENIA AZURE
			AddMSAzureVoices("SL", "SI",
				new string[]{
					"Rok|RokNeural",
				},
				new string[]
				{
					"Petra|PetraNeural",
				}
			);

			// No voice for OTHER language, used for character in studio's context.
			AddAcapelaVoices(OTHER_LANGUAGE_REF,
				new string[]
				{
				},
				new string[]
				{
				}
			);

			// Runs after every provider call, so the studio voice sits at the end of each list. A
			// single instance is shared by all lists, and GetSynthesisVoicesCount relies on there
			// being exactly one studio entry per key. The OTHER_LANGUAGE_REF list ends up holding
			// only this entry.
			StudioVoice studioVoice = new StudioVoice();
			foreach (KeyValuePair<string, List<Voice>> entry in VoicesByLanguage)
			{
				// Adding to the list values does not change the dictionary's keys, so modifying
				// entries inside this foreach is allowed.
				entry.Value.Add(studioVoice);
			}
		}

		/// <summary>
		/// Single-key form: the key doubles as the region, so AddVoice adds no region suffix to
		/// completeKey. It only suits keys without '|', because the whole key string, bar included,
		/// would become the region.
		/// </summary>
		private static Voice[] AddAcapelaVoices(string languageKey, string[] maleVoices, string[] femaleVoices)
		{
			return AddAcapelaVoices(languageKey, languageKey, maleVoices, femaleVoices);
		}

		private static Voice[] AddAcapelaVoices(string languageKey, string localization, string[] maleVoices, string[] femaleVoices)
		{
			// Every voice from this provider gets the fixed expiration date here, so callers need
			// not wrap these calls. A further MarkAsDeprecated on the result would overwrite that
			// date.
			return MarkAsDeprecated(AddVoices(Voice.EProvider.Acapela, languageKey, localization, maleVoices, femaleVoices), new DateTime(2024, 1, 1));
		}

		private static Voice[] AddReadSpeakerVoices(string languageKey, string[] maleVoices, string[] femaleVoices)
		{
			return AddReadSpeakerVoices(languageKey, languageKey, maleVoices, femaleVoices);
		}

		private static Voice[] AddReadSpeakerVoices(string languageKey, string localization, string[] maleVoices, string[] femaleVoices)
		{
			// Applies the same blanket expiration as the Acapela wrapper, so every ReadSpeaker
			// voice is deprecated as soon as it is registered.
			return MarkAsDeprecated(AddVoices(Voice.EProvider.ReadSpeaker, languageKey, localization, maleVoices, femaleVoices), new DateTime(2024, 1, 1));
		}

		private static Voice[] AddGoogleVoices(string languageKey, string[] maleVoices, string[] femaleVoices)
		{
			return AddGoogleVoices(languageKey, languageKey, maleVoices, femaleVoices);
		}

		private static Voice[] AddGoogleVoices(string languageKey, string localization, string[] maleVoices, string[] femaleVoices)
		{
			// Unlike the Acapela and ReadSpeaker wrappers, this one sets no expiration. These
			// voices get a date only when the caller wraps the call in MarkAsDeprecated.
			return AddVoices(Voice.EProvider.Google, languageKey, localization, maleVoices, femaleVoices);
		}

		private static Voice[] AddMSAzureVoices(string languageKey, string[] maleVoices, string[] femaleVoices)
		{
			return AddMSAzureVoices(languageKey, languageKey, maleVoices, femaleVoices);
		}

		private static Voice[] AddMSAzureVoices(string languageKey, string localization, string[] maleVoices, string[] femaleVoices)
		{
			// No expiration here either; Init sets one only on the explicitly wrapped call.
			return AddVoices(Voice.EProvider.MSAzure, languageKey, localization, maleVoices, femaleVoices);
		}

		private static Voice[] AddIBMVoices(string languageKey, string[] maleVoices, string[] femaleVoices)
		{
			return AddIBMVoices(languageKey, languageKey, maleVoices, femaleVoices);
		}

		private static Voice[] AddIBMVoices(string languageKey, string localization, string[] maleVoices, string[] femaleVoices)
		{
			// No expiration by default; several IBM calls in Init are wrapped by the caller
			// instead.
			return AddVoices(Voice.EProvider.IBM, languageKey, localization, maleVoices, femaleVoices);
		}

		/// <summary>
		/// Adds female voices before male ones, so both the returned array and the language list
		/// hold women first. The combined array is what MarkAsDeprecated receives at the call
		/// sites. Two empty arrays add nothing and yield an empty result.
		/// </summary>
		private static Voice[] AddVoices(Voice.EProvider provider, string languageKey, string localization, string[] maleVoices, string[] femaleVoices)
		{
			List<Voice> outVoices = new List<Voice>();
			outVoices.AddRange(AddVoices(provider, languageKey, localization, EGender.Woman, femaleVoices));
			outVoices.AddRange(AddVoices(provider, languageKey, localization, EGender.Man, maleVoices));
			return outVoices.ToArray();
		}

		/// <summary>
		/// Each name is registered immediately by AddVoice, so the language list is filled even
		/// when the caller discards the returned array.
		/// </summary>
		private static Voice[] AddVoices(Voice.EProvider provider, string languageKey, string localization, EGender gender, string[] voices)
		{
			List<Voice> outVoices = new List<Voice>();


			foreach (string voiceName in voices)
			{
				outVoices.Add(AddVoice(languageKey, localization, voiceName, provider, gender));
			}

			return outVoices.ToArray();
		}

		/// <summary>
		/// Derives every provider-specific string from the raw inputs and registers the voice under
		/// the base language key. region is the second key given by the caller, or the language key
		/// itself when none was given. name is either a bare name or "display|service".
		/// </summary>
		private static Voice AddVoice(string languageKey, string region, string name, Voice.EProvider provider, EGender gender)
		{
			// local name
			string localesName = null;
			// Example: "JP|JA" becomes languageKey "JP" and localesName "JA". "JP" is used for the
			// dictionary and for the ReadSpeaker and Google localization, while "JA" is lowercased
			// into the service locale by Google, Azure and IBM. Parts after the second are
			// ignored.
			if (languageKey.Contains("|"))
			{
				// the language has a name different from the region info
				string[] nameUnits = languageKey.Split('|');
				languageKey = nameUnits[0];
				localesName = nameUnits[1];
			}

			// id stays null only for a provider value outside the five cases below, such as STUDIO
			// or NULL, which the helpers in this class never pass.
			string id = null;
			string ttsName = "";
			// Starts as the raw entry; each case below either keeps it or replaces it with the
			// provider's own form.
			string nameInService = name;
			// Acapela keeps this default; every other case overwrites localization below.
			string localization = region;
			string completeKey = languageKey;

			// Compared after the split above. "JP|JA" with region "JP" keeps completeKey "JP",
			// while "EN" with "US" gives "EN-US". A null or empty region adds no suffix.
			if (languageKey != region && !String.IsNullOrEmpty(region))
			{
				// complete key for Readspeaker, Google, Microsoft
				completeKey += "-" + region;
			}

			switch (provider)
			{
				// Acapela entries carry no '|' part. A bare name such as "Ab" becomes both service
				// name and ID "ab22k", gets the display prefix "AC-", and localization stays the
				// raw region.
				case Voice.EProvider.Acapela:
					nameInService = name.ToLower() + "22k";
					id = nameInService;
					ttsName = "AC-";
					break;
				case Voice.EProvider.ReadSpeaker:
					{
						// Example: key "FR", region "FR" and name "N|Male01" give display name
						// "N", service name "Male01", localization "FR_FR" and ID
						// "ReadSpeaker_FR_FR_Male01". Without '|', the whole name is also the
						// service name.
						if (name.Contains("|"))
						{
							string[] nameUnit = name.Split('|');
							name = nameUnit[0];
							nameInService = nameUnit[1];
						}

						// Underscore form such as "EN_US". Single-key calls produce doubled forms
						// like "DE_DE".
						localization = languageKey + "_" + region;
						id = provider.ToString() + "_" + localization + "_" + nameInService;
						ttsName = "RS-";
						break;
					}
				case Voice.EProvider.Google:
					{
						// Trace with key "JP|JA", region "JP", name "N|Standard-C" and Man:
						// languageName is "ja-JP" and the service name is
						// "ja-JP#ja-JP-Standard-C#1". Localization becomes "JP_JP" and the ID
						// "Google_JP_JP_ja-JP-ja-JP-Standard-C-1". Without '|' the name passes
						// through unchanged and gets no gender suffix.
						if (name.Contains("|"))
						{
							string[] nameUnit = name.Split('|');
							name = nameUnit[0];

							string languageName;
							if (localesName == null)
								languageName = languageKey.ToLower() + "-" + region;
							else
								languageName = localesName.ToLower() + "-" + region;

							// The trailing #1 or #2 encodes gender: #1 for Man, #2 otherwise.
							// Through AddVoices the only other value is Woman.
							nameInService = languageName + "#" + languageName + "-" + nameUnit[1] + (gender == EGender.Man ? "#1" : "#2");
						}
						localization = languageKey + "_" + region;
						// Only the ID loses its '#' characters; the service name keeps them as
						// separators.
						id = provider.ToString() + "_" + localization + "_" + nameInService.Replace("#", "-");
						// The prefix depends on the ID text: an ID containing "Wavenet" yields
						// "GW-", any other "GS-". The traced example therefore displays as "GS-N".
						ttsName = "G" + (id.Contains("Wavenet") ? "W" : "S") + "-";
						break;
					}
				case Voice.EProvider.MSAzure:
					{
						// Azure entries must use "display|service". A name without '|' leaves
						// nameUnit with one element, and nameUnit[1] then throws
						// IndexOutOfRangeException. Trace with key "CZ|CS", region "CZ", name
						// "N|NNeural" and Man: localization "cs-CZ", service name
						// "cs-CZ#NNeural#1", ID "MSAzure_cs-CZ_cs-CZ-NNeural-1", display name
						// "MS-N".
						string[] nameUnit = name.Split('|');
						name = nameUnit[0];
						if (localesName == null)
							localization = languageKey.ToLower() + "-" + region;
						else
							localization = localesName.ToLower() + "-" + region;

						nameInService = localization + "#" + nameUnit[1] + (gender == EGender.Man ? "#1" : "#2");

						id = provider.ToString() + "_" + localization + "_" + nameInService.Replace("#", "-");
						ttsName = "MS-";
						break;
					}
				case Voice.EProvider.IBM:
					{
						// IBM accepts both forms, and id temporarily holds the base name until it
						// is replaced below. With "N|NV3", key and region "FR" and Man, the base
						// is "NV3", localization "fr-FR", service name "fr-FR#NV3Voice#1" and
						// final ID "IBM_fr-FR_fr-FR-NV3Voice-1". A bare name "N" uses "N" itself,
						// giving "fr-FR#NVoice#1".
						id = name;
						if (name.Contains("|"))
						{
							string[] nameUnit = name.Split('|');
							name = nameUnit[0];
							id = nameUnit[1];
						}

						if (localesName == null)
							localization = languageKey.ToLower() + "-" + region;
						else
							localization = localesName.ToLower() + "-" + region;

						nameInService = localization + "#" + id + "Voice" + (gender == EGender.Man ? "#1" : "#2");
						id = provider.ToString() + "_" + localization + "_" + nameInService.Replace("#", "-"); // Ref in JSON cannot contain start character '#'
						ttsName = "IBM-";
						break;
					}
			}

			// The display name is the prefix plus the split display part, e.g. "RS-N". The voice
			// keeps region exactly as passed, while localization holds the provider-specific form.
			Voice voice = new Voice(id, ttsName + name, provider, nameInService, gender, region, localization, completeKey);
			// Registered under the base key left by the split, so "JP|JA" voices land in the "JP"
			// list. The indexer throws KeyNotFoundException when that key was not created in Init.
			VoicesByLanguage[languageKey].Add(voice);

			return voice;
		}

		/// <summary>
		/// Changes the voices in place and returns the same array so it can wrap an Add call. A
		/// later call on the same voices replaces the earlier date, and an empty array comes back
		/// untouched.
		/// </summary>
		private static Voice[] MarkAsDeprecated(Voice[] voices, DateTime expirationDate)
		{
			foreach (Voice voice in voices)
				voice.ExpirationDate = expirationDate;

			return voices;
		}

		/// <summary>
		/// Single-provider shortcut: the default NULL provider ends up in the list, which
		/// GetVoicesForProviders treats as no provider filter.
		/// </summary>
		public static List<Voice> GetVoices(string languageKey, EGender gender = EGender.Generic, Voice.EProvider provider = Voice.EProvider.NULL)
		{
			return GetVoicesForProviders(languageKey, gender, new List<Voice.EProvider>() { provider });
		}

		/// <summary>
		/// Works on the base-key list, e.g. "EN", not "EN-US", so all regional variants of a
		/// language come back together. With no effective filter, the stored list itself is
		/// returned, not a copy, so a caller that adds or removes items changes the registry; each
		/// applied filter instead yields a new list from FindAll.
		/// </summary>
		public static List<Voice> GetVoicesForProviders(string languageKey, EGender gender = EGender.Generic, List<Voice.EProvider> providers = null)
		{
			// An unknown key throws KeyNotFoundException here. A gender filter keeps matching
			// voices plus any whose gender is Generic. The provider filter applies only when
			// providers is non-null and lacks NULL, so a list mixing NULL with real providers is
			// left unfiltered.
			List<Voice> voices = VoicesByLanguage[languageKey];

			// gender filter
			if (gender != EGender.Generic)
				voices = voices.FindAll(v => (v.Gender == gender || v.Gender == EGender.Generic));

			// provider filter
			if (providers != null && !providers.Contains(Voice.EProvider.NULL))
				voices = voices.FindAll(v => providers.Contains(v.Provider));

			return voices;
		}

		public static Voice GetVoice(string languageKey, string voiceID)
		{
			// Searches only the given language's list. List.Find returns null when no ID matches,
			// and an unknown key throws KeyNotFoundException.
			return VoicesByLanguage[languageKey].Find(v => v.ID == voiceID);
		}

		/// <summary>
		/// Scans every language list and returns the first match, or null when nothing matches. The
		/// shared studio instance is found in whichever list is scanned first, but it is the same
		/// object either way.
		/// </summary>
		public static Voice GetVoice(string voiceID)
		{
			foreach (List<Voice> voices in VoicesByLanguage.Values)
			{
				Voice outVoice = voices.Find(v => v.ID == voiceID);
				// Stops at the first list containing the ID; later lists are not searched.
				if (outVoice != null)
					return outVoice;
			}

			return null;
		}

		public static int GetSynthesisVoicesCount()
		{
			int count = 0;
			// Every list holds one studio entry, so subtracting the key count leaves only provider
			// voices. For example, two keys holding 3 and 0 provider voices total 5 entries, and 5
			// minus 2 gives 3.
			foreach (List<Voice> voiceList in VoicesByLanguage.Values)
				count += voiceList.Count;

			// remove the studio voice added to each language
			return count - VoicesByLanguage.Count;
		}

		/// <summary>
		/// Returns null when either object is missing. Otherwise it unwraps the character IDs and
		/// the stored voice value and forwards the player flag to the string overload.
		/// </summary>
		public static SpokenText GetSpokenText(Character character, string contextID, ContextCharacter contextCharacter, string textToSpeech)
		{
			if (character == null || contextCharacter == null)
				return null;

			return GetSpokenText(character.ID.Value, contextID, contextCharacter.ID.Value, contextCharacter.Voice.Value, textToSpeech, character.IsPlayer);
		}

		/// <summary>
		/// A studio voice gets a composite reference built from the three IDs: "c1", "x" and "cc"
		/// give "c1##x##cc##STUDIO_VTS", tagged with the STUDIO provider. Any other value is
		/// treated as a voice ID and looked up across all languages. If nothing matches, GetVoice
		/// yields null and that null is passed to the SpokenText constructor.
		/// </summary>
		public static SpokenText GetSpokenText(string characterID, string contextID, string contextCharacterID, string voice, string textToSpeech, bool isPlayer)
		{
			if (voice == STUDIO_REF)
				return new SpokenText(characterID + "##" + contextID + "##" + contextCharacterID + "##" + STUDIO_REF, Voice.EProvider.STUDIO, textToSpeech, isPlayer);

			return new SpokenText(GetVoice(voice), textToSpeech, isPlayer);
		}
	}
}
