/*
 * Swaps the WPF application's localized resource dictionaries at run time. Init records the merged
 * Language.xaml and LocalizedInformation dictionaries. It keeps the original strings of each
 * Language.xaml as per-assembly defaults and scans Assets/Languages for *.lang XAML files, grouped
 * by the AssemblyName in each file's LanguageMeta. A switch resolves the requested name to the
 * closest available one. Then, on a background task under SwitchLock, it rebuilds each registered
 * dictionary from the chosen file, fills gaps from the defaults, and puts the result into the same
 * slot of Application.Current.Resources.MergedDictionaries. Events are raised on the dispatcher
 * thread, and AddDynamicAssembly needs Init to have run first.
 */
using AbCommons.Models;
using LordaNia.Model;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Markup;
using System.Xaml;
using XamlReader = System.Windows.Markup.XamlReader;

namespace LordaNia
{
	/// <summary>
	/// One shared instance reached through Reference; all state below stays empty until Init fills
	/// it.
	/// </summary>
	public class LanguageHelper
	{
		/// <summary>
		/// Created lazily by Reference and never replaced afterwards.
		/// </summary>
		private static LanguageHelper _reference;
		/// <summary>
		/// Guards singleton creation and every edit of MergedDictionaries and
		/// _languageDictionaries, so a merge in AddDynamicAssembly cannot interleave with a slot
		/// swap.
		/// </summary>
		private static readonly object LockObject = new object();
		/// <summary>
		/// Serializes whole language switches, including the single-dictionary rebuild started by
		/// AddDynamicAssembly.
		/// </summary>
		private static readonly object SwitchLock = new object();
		/// <summary>
		/// Keyed by LanguageMeta.AssemblyName; each list holds the metas read from the .lang files,
		/// with FilePath set so the strings can be reloaded at switch time.
		/// </summary>
		private Dictionary<string, List<LanguageMeta>> _languages;
		/// <summary>
		/// Assembly name to key/text pairs taken from the Language.xaml dictionaries as they stood
		/// at Init (or when added). These are the fallback for keys a selected .lang file lacks.
		/// </summary>
		private Dictionary<string, Dictionary<string, string>> _defaultEntries;
		/// <summary>
		/// Language name to a complete LocalizedInformation dictionary, built once at Init and
		/// swapped in whole.
		/// </summary>
		private Dictionary<string, ResourceDictionary> _localizedInformationEntries;
		/// <summary>
		/// The LocalizedInformation dictionary currently merged; kept so the next swap can find its
		/// index in MergedDictionaries.
		/// </summary>
		private ResourceDictionary _appInformationDictionary;
		/// <summary>
		/// The entry assembly's language dictionary; it is replaced by each rebuilt copy, and
		/// SelectedLanguage and Languages read its LanguageMeta.
		/// </summary>
		private ResourceDictionary _mainAppLanguageDictionary;
		/// <summary>
		/// Every merged dictionary whose Source ends in /Language.xaml, plus those added at run
		/// time; a switch overwrites each element with its rebuilt copy.
		/// </summary>
		private List<ResourceDictionary> _languageDictionaries;

		/// <summary>
		/// Set in OnInitializationFinished, so it becomes true even when no language could be
		/// applied.
		/// </summary>
		public bool IsInitialized { get; private set; }

		/// <summary>
		/// Raised after every switch and after a dynamic assembly's dictionary is rebuilt.
		/// </summary>
		public event LanguageChanged LanguageChanged;
		/// <summary>
		/// Raised when Init ends; the argument is null when no language was applied.
		/// </summary>
		public event LanguageChanged InitializationFinished;

		/// <summary>
		/// The lock makes concurrent first calls create a single instance.
		/// </summary>
		public static LanguageHelper Reference
		{
			get
			{
				lock (LockObject)
				{
					if (_reference == null)
					{
						_reference = new LanguageHelper();
					}
				}

				return _reference;
			}
		}

		/// <summary>
		/// Just a simple constructor, but because it's private this is called Singleton.
		/// </summary>
		private LanguageHelper() { }

		/// <summary>
		/// Initialize the language resource system. This method has to be called at the beginning of the application.
		/// </summary>
		/// <param name="appInfo">AppInformation object container</param>
		/// <param name="language">the language which should be used at startup, if this param is null or empty the current (.net) cultureinfo will be checked if this language exists in the application</param>
		public void Init(AppInformation appInfo, string language = null)
		{
			// LocalizedInformation is merged first because the per-language information
			// dictionaries below are built from its key set.
			_appInformationDictionary = GetLocalizedInformation();
			_localizedInformationEntries = GetDefaultLocalizedInformationEntries(_appInformationDictionary);

			// The language dictionaries are read before any switch, so _defaultEntries captures
			// their original texts.
			_mainAppLanguageDictionary = GetMainAppLanguageDictionary();
			_languageDictionaries = GetAllReferencedLanguageDictionaries();
			_defaultEntries = GetDefaultEntries(_languageDictionaries);

			// A missing directory yields an empty map, so Languages is null and SetLanguage
			// returns false.
			var assemblyDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Assets", "Languages");
			_languages = GetLanguages(assemblyDir);

			// A blank argument falls back to a choice based on the current culture.
			language = string.IsNullOrWhiteSpace(language) ? GetBestInitialLanguage() : language;
			// SetLanguage returns false when no language files exist for the main assembly or no
			// best match is found, and no language is chosen when nothing matches the culture;
			// initialization is then finished with a null language so subscribers are still told
			// setup ended.
			if (string.IsNullOrWhiteSpace(language) || !SetLanguage(language, true))
			{
				OnInitializationFinished(null);
			}
		}

		/// <summary>
		/// An extension to support loading additional languages at runtime from 
		/// external assemblies
		/// </summary>
		/// <param name="assembly">The assembly for LordaNia to load the languages from</param>
		public void AddDynamicAssembly(Assembly assembly)
		{
			// _defaultEntries and _languageDictionaries are only set by Init, so they must exist
			// first.
			if (!IsInitialized)
				throw new InvalidOperationException("LordaNia has to be initialized before you add dynamic assemblies!");

			if (assembly == null)
				throw new ArgumentNullException(nameof(assembly));

			var assemblyName = assembly.GetName().Name;

			var dict = new ResourceDictionary();

			// Setting Source loads the dictionary at once; the assembly must contain
			// Resources/Languages/Language.xaml.
			dict.Source = new Uri("pack://application:,,,/" + assemblyName +
					";component/Resources/Languages/Language.xaml");

			// Without a LanguageMeta entry the dictionary cannot be matched to any group of
			// language files.
			var referencedLanguageMeta = GetLanguageMetaObjectFromLanguageResource(dict);
			if (referencedLanguageMeta == null)
				throw new KeyNotFoundException("LanguageMeta object not found in referenced ResourceDictionary");

			// Only the first assembly entry is taken, and only when that assembly name is not yet
			// known, so existing defaults win.
			var assemblyDefaultEntries = GetDefaultEntries(new List<ResourceDictionary> { dict });
			if (assemblyDefaultEntries != null && assemblyDefaultEntries.Count > 0)
			{
				if (!_defaultEntries.ContainsKey(assemblyDefaultEntries.First().Key))
				{
					_defaultEntries.Add(assemblyDefaultEntries.First().Key, assemblyDefaultEntries.First().Value);
				}
			}

			// Merged before any rebuild so that SetLanguageForSpecificDictionary finds it in both
			// collections and replaces it in place.
			lock (LockObject)
			{
				Application.Current.Resources.MergedDictionaries.Add(dict);
				_languageDictionaries.Add(dict);
			}

			// The new dictionary is rebuilt to the current SelectedLanguage in the background.
			// ContinueWith runs whether or not that task faulted, so LanguageChanged is still
			// raised.
			Task.Factory.StartNew(() =>
				{
					lock (SwitchLock)
						SetLanguageForSpecificDictionary(SelectedLanguage.LanguageName, dict, referencedLanguageMeta);
				})
				.ContinueWith(e =>
				{
					OnLanguageChanged(SelectedLanguage);
				});
		}

		/// <summary>
		/// The library's LocalizedInformation dictionary is required and the entry assembly's is
		/// optional. Keys the library lacks are copied in from the app, and library values win on
		/// shared keys. The library instance itself is changed and returned.
		/// </summary>
		private static ResourceDictionary GetLocalizedInformation()
		{
			// An inline merged dictionary has no Source and matches neither.
			var dictionary = Application.Current.Resources.MergedDictionaries.FirstOrDefault(dic => dic.Source?.ToString() == "pack://application:,,,/LordaNia;component/Resources/LocalizedInformation/LocalizedInformation.xaml");
			var appDictionary = Application.Current.Resources.MergedDictionaries.FirstOrDefault(dic => dic.Source?.ToString() ==
						   "pack://application:,,,/" + Assembly.GetEntryAssembly().GetName().Name + ";component/Resources/LocalizedInformation/LocalizedInformation.xaml");

			if (dictionary == null)
			{
				throw new ApplicationException("LocalizedInformation does not exist at LordaNia;component/Resources/LocalizedInformation/LocalizedInformation.xaml or  is not referenced in the App.xaml file");

			}

			// Without an app dictionary the library one is used unchanged.
			if (appDictionary == null)
				return dictionary;

			//Merge
			foreach (var entry in
			  from DictionaryEntry entry in
			appDictionary where !dictionary.Contains(entry.Key) select entry)
			{
				dictionary.Add(entry.Key, appDictionary[entry.Key]);
			}

			return dictionary;
		}

		/// <summary>
		/// Builds one dictionary per language from the compiled LocalizedInformation XAML of the
		/// library and the entry assembly. For a library language, each key of the merged
		/// dictionary takes the first non-blank text from the app file of that language, then the
		/// library file, then the merged value. For example, app de gives "" and library de gives
		/// "Hallo", so "Hallo" is used.
		/// </summary>
		private Dictionary<string, ResourceDictionary> GetDefaultLocalizedInformationEntries(ResourceDictionary dictionary)
		{
			var dict = new Dictionary<string, ResourceDictionary>();
			var libraryDictionaries = GetResourceDictionaries(new List<DictionaryEntry>(GetLocalizedInformationResources("LordaNia")));
			var appDictionaries = GetResourceDictionaries(new List<DictionaryEntry>(GetLocalizedInformationResources(Assembly.GetEntryAssembly().GetName().Name)));

			if (libraryDictionaries != null)
			{
				foreach (var libraryDictionary in libraryDictionaries)
				{
					// Empty dictionaries and ones without a LanguageMeta cannot be assigned to a
					// language and are skipped.
					if (libraryDictionary == null || libraryDictionary.Count <= 0) continue;

					var key = GetMetaKey(libraryDictionary);

					if (string.IsNullOrWhiteSpace(key)) continue;
					if (!(libraryDictionary[key] is LanguageMeta info)) continue;

					var appDictionary = GetDictionaryByLanguage(info.LanguageName, appDictionaries);

					//Instantiate a new one to avoid referencing the current one.
					var rd = new ResourceDictionary();

					foreach (string k in dictionary.Keys)
					{
						if (appDictionary != null)
						{
							if (appDictionary.Contains(k))
							{
								if (appDictionary[k] is string appText && !string.IsNullOrWhiteSpace(appText))
								{
									rd.Add(k, appText);
									continue;
								}
							}
						}
						if (libraryDictionary.Contains(k))
						{
							if (libraryDictionary[k] is string libraryText && !string.IsNullOrWhiteSpace(libraryText))
							{
								rd.Add(k, libraryText);
								continue;
							}
						}
						// Non-string merged values are left out; the meta is added once below
						// under the plain key.
						if (!(dictionary[k] is string)) continue;
						rd.Add(k, dictionary[k]);
					}

					rd.Add("LanguageMeta", info);
					// A second library file with the same LanguageName would make this Add throw.
					dict.Add(info.LanguageName, rd);
				}
			}

			// Languages that exist only in the app are completed from the merged dictionary; the
			// loaded app dictionary is changed in place rather than copied.
			foreach (var appDictionary in appDictionaries)
			{
				if (appDictionary == null || appDictionary.Count <= 0) continue;

				var key = GetMetaKey(appDictionary);
				if (string.IsNullOrWhiteSpace(key)) continue;
				if (!(appDictionary[key] is LanguageMeta appMeta)) continue;

				// Languages already built from a library file take precedence, and names are
				// compared ignoring case.
				if (dict.Keys.Contains(appMeta.LanguageName, StringComparer.InvariantCultureIgnoreCase))
				{
					continue;
				}

				foreach (string k in dictionary.Keys)
				{
					// Skipping meta keys keeps the app file's own LanguageMeta instead of the
					// merged one.
					if (k.IndexOf("LanguageMeta", StringComparison.InvariantCultureIgnoreCase) > -1)
						continue;
					if (!appDictionary.Contains(k))
						appDictionary.Add(k, dictionary[k]);
					else if (string.IsNullOrWhiteSpace(appDictionary[k] as string))
						appDictionary[k] = dictionary[k];
				}
				dict.Add(appMeta.LanguageName, appDictionary);
			}


			return dict;
		}

		/// <summary>
		/// Finds the entry assembly's Language.xaml among the merged dictionaries and throws when
		/// it is not merged.
		/// </summary>
		private static ResourceDictionary GetMainAppLanguageDictionary()
		{
			Assembly entry = Assembly.GetEntryAssembly();

			string mainAssemblyName = entry.GetName().Name;
			ResourceDictionary mainAppDict = Application.Current.Resources.MergedDictionaries.FirstOrDefault(dic => dic.Source.ToString() ==
						   "pack://application:,,,/" + mainAssemblyName + ";component/Resources/Languages/Language.xaml");

			if (mainAppDict == null)
			{
				throw new ApplicationException("Language ResourceDictionary does not exist at Resources\\Languages\\Language.xaml or is not referenced in the App.xaml file");

			}

			return mainAppDict;
		}

		/// <summary>
		/// Collects the language dictionary of every assembly merged in App.xaml, the entry
		/// assembly's included.
		/// </summary>
		private static List<ResourceDictionary> GetAllReferencedLanguageDictionaries()
		{
			return Application.Current.Resources.MergedDictionaries.Where(rd => rd.Source.ToString().EndsWith("/Language.xaml", StringComparison.InvariantCultureIgnoreCase)).ToList();
		}

		/// <summary>
		/// Maps LanguageMeta.AssemblyName to the dictionary's string entries. A key of
		/// "LanguageMeta" or one ending in ".LanguageMeta" marks the meta; every other value is
		/// cast to string, so any non-string value makes the cast throw.
		/// </summary>
		private static Dictionary<string, Dictionary<string, string>> GetDefaultEntries(List<ResourceDictionary> languageDictionaries)
		{
			Dictionary<string, Dictionary<string, string>> dict = new Dictionary<string, Dictionary<string, string>>();

			foreach (ResourceDictionary dictionary in languageDictionaries)
			{
				if (dictionary.Keys.Count > 0)
				{
					LanguageMeta langMeta = null;
					Dictionary<string, string> langDictionary = new Dictionary<string, string>();

					foreach (DictionaryEntry langEntry in dictionary)
					{
						if (langEntry.Key.ToString().EndsWith(".LanguageMeta", StringComparison.InvariantCultureIgnoreCase) ||
							langEntry.Key.ToString().Equals("LanguageMeta", StringComparison.InvariantCultureIgnoreCase))
						{
							langMeta = langEntry.Value as LanguageMeta;
							continue;
						}
						langDictionary.Add((string)langEntry.Key, (string)langEntry.Value);
					}

					// Dictionaries with no meta, no assembly name or no strings give no entry; a
					// repeated assembly name would make Add throw.
					if (langMeta != null && !string.IsNullOrWhiteSpace(langMeta.AssemblyName) && langDictionary.Count > 0)
						dict.Add(langMeta.AssemblyName, langDictionary);
				}
			}

			return dict;
		}

		/// <summary>
		/// Parses each stream-valued resource as XAML and keeps only results whose root is a
		/// ResourceDictionary.
		/// </summary>
		private List<ResourceDictionary> GetResourceDictionaries(List<DictionaryEntry> entries)
		{
			var newRd = new List<ResourceDictionary>();

			if (entries.Count <= 0) return newRd;

			foreach (var entry in entries)
			{
				if (!(entry.Value is Stream stream)) continue;

				var rd = XamlReader.Load(stream) as ResourceDictionary;
				if (rd != null)
				{
					newRd.Add(rd);
				}
			}

			return newRd;
		}

		/// <summary>
		/// Matches a key equal to or ending in "LanguageMeta" with no dot required, so
		/// "AppLanguageMeta" matches here but not in GetLanguageMetaObjectFromLanguageResource;
		/// Cast&lt;string&gt; requires string keys.
		/// </summary>
		private string GetMetaKey(ResourceDictionary dictionary) => dictionary.Keys.Cast<string>().FirstOrDefault(p => p.Equals("LanguageMeta", StringComparison.InvariantCultureIgnoreCase) || p.EndsWith("LanguageMeta", StringComparison.CurrentCultureIgnoreCase));

		/// <summary>
		/// Returns the first dictionary whose meta's LanguageName equals lang ignoring case, or
		/// null for an empty list or no match.
		/// </summary>
		private ResourceDictionary GetDictionaryByLanguage(string lang, List<ResourceDictionary> dictionaries)
		{
			if (dictionaries == null || dictionaries.Count <= 0)
				return null;

			foreach (ResourceDictionary rd in dictionaries)
			{
				var key = GetMetaKey(rd);
				if (string.IsNullOrWhiteSpace(key)) continue;
				if (!(rd[key] is LanguageMeta meta)) continue;

				if (meta.LanguageName.Equals(lang,
						StringComparison.InvariantCultureIgnoreCase))
				{
					return rd;
				}
			}

			return null;
		}

		/// <summary>
		/// Reads the compiled WPF resources ("&lt;name&gt;.g.resources") of the assembly whose full
		/// name begins with the name plus a comma, so "LordaNia" does not match "LordaNia.Extra".
		/// Only XAML files under Resources/LocalizedInformation are kept.
		/// </summary>
		private static IEnumerable<DictionaryEntry> GetLocalizedInformationResources(string assemblyName)
		{
			Assembly asm = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(p => p.FullName.StartsWith(assemblyName + ",",
				StringComparison.InvariantCultureIgnoreCase));

			if (asm == null)
				throw new ApplicationException(assemblyName + " assembly is not referenced");

			// Both a missing assembly and a missing resource stream end in the same exception
			// text.
			Stream resourceStream = asm.GetManifestResourceStream(assemblyName + ".g.resources");

			if (resourceStream == null)
				throw new ApplicationException(assemblyName + " assembly is not referenced");

			// The query is lazy; callers wrap it in a List, which reads the stream at once.
			return new ResourceReader(resourceStream).Cast<DictionaryEntry>().Where(r =>
				r.Key.ToString().StartsWith("Resources/LocalizedInformation", StringComparison.InvariantCultureIgnoreCase) &&
				r.Key.ToString().EndsWith(".xaml", StringComparison.InvariantCultureIgnoreCase));
		}

		/// <summary>
		/// Gets all languages which are available for LordaNia.
		/// </summary>
		/// <param name="langDir">Directory where all language files are located</param>
		private static Dictionary<string, List<LanguageMeta>> GetLanguages(string langDir)
		{
			// Init always passes a combined, non-empty path.
			if (string.IsNullOrEmpty(langDir))
				throw new NullReferenceException(nameof(langDir));

			var languages = new Dictionary<string, List<LanguageMeta>>();
			if (!Directory.Exists(langDir)) return languages;

			// Only the top directory is searched.
			var files = Directory.GetFiles(langDir, "*.lang");

			if (files.Length == 0) return languages;

			foreach (var fileName in files)
			{
				// Each file is parsed fully just to read its meta; its strings are read again by
				// GetSelectedDictionary at switch time.
				var reader = new XamlXmlReader(fileName);
				var rd = XamlReader.Load(reader) as ResourceDictionary;

				if (rd == null) continue;

				LanguageMeta meta = GetLanguageMetaObjectFromLanguageResource(rd);

				if (meta == null) continue;

				meta.FilePath = fileName;

				// Files of one assembly share a list, one meta per file.
				if (languages.ContainsKey(meta.AssemblyName))
				{
					languages[meta.AssemblyName].Add(meta);
				}
				else
				{
					languages.Add(meta.AssemblyName, new List<LanguageMeta> { meta });
				}
			}

			return languages;
		}

		/// <summary>
		/// IsInitialized is set before the event, so handlers already see true; Dispatcher.Invoke
		/// blocks until the UI thread has run the handlers.
		/// </summary>
		private void OnInitializationFinished(LanguageMeta selectedLanguage)
		{
			IsInitialized = true;
			if (Application.Current != null && Application.Current.Dispatcher != null &&
			!Application.Current.Dispatcher.CheckAccess())
			{
				Application.Current.Dispatcher.Invoke(() => InitializationFinished?.Invoke(selectedLanguage));
			}
			else
				InitializationFinished?.Invoke(selectedLanguage);
		}

		/// <summary>
		/// Marshals the same way as OnInitializationFinished, so handlers may touch UI elements.
		/// </summary>
		private void OnLanguageChanged(LanguageMeta selectedLanguage)
		{
			if (Application.Current != null && Application.Current.Dispatcher != null &&
			!Application.Current.Dispatcher.CheckAccess())
			{
				Application.Current.Dispatcher.Invoke(() => LanguageChanged?.Invoke(selectedLanguage));
			}
			else
				LanguageChanged?.Invoke(selectedLanguage);
		}

		/// <summary>
		/// The available languages of the entry assembly, found through the AssemblyName in its
		/// current dictionary's meta; null when it has no .lang files.
		/// </summary>
		public List<LanguageMeta> Languages
		{
			get
			{
				var meta = GetLanguageMetaObjectFromLanguageResource(_mainAppLanguageDictionary);

				if (meta != null)
				{
					if (_languages != null && _languages.ContainsKey(meta.AssemblyName))
					{
						return _languages[meta.AssemblyName];
					}
				}

				return null;
			}
		}

		/// <summary>
		/// Key matching here is case-sensitive, unlike the checks in GetDefaultEntries and
		/// BuildTranslatedDictionary.
		/// </summary>
		internal static LanguageMeta GetLanguageMetaObjectFromLanguageResource(ResourceDictionary dict)
		{
			if (dict == null) return null;

			var metaKey = dict.Keys.Cast<string>().FirstOrDefault(p => p.EndsWith(".LanguageMeta") || p.Equals("LanguageMeta"));

			if (string.IsNullOrEmpty(metaKey)) return null;

			return dict[metaKey] as LanguageMeta;
		}

		/// <summary>
		/// After a switch this is the meta of the chosen .lang file; before any switch it is the
		/// one in Language.xaml.
		/// </summary>
		public LanguageMeta SelectedLanguage
		{
			get
			{
				return GetLanguageMetaObjectFromLanguageResource(_mainAppLanguageDictionary);
			}
			set
			{
				// A null value reaches SetLanguage, which returns false when there are no
				// languages and throws ArgumentNullException otherwise.
				SetLanguage(value?.LanguageName, false);
			}
		}

		/// <summary>
		/// Returns false without switching when lang equals the current name exactly. True only
		/// means the switch was queued, not that it is finished.
		/// </summary>
		public bool SetLanguage(string lang)
		{
			return SelectedLanguage.LanguageName != lang && SetLanguage(lang, false);
		}

		/// <summary>
		/// Without an assembly name the entry assembly's list is searched; otherwise that
		/// assembly's list. An unknown assembly gives null.
		/// </summary>
		private string GetBestLanguage(string lang, string assemblyName = null)
		{
			if (string.IsNullOrWhiteSpace(lang)) return null;

			if (string.IsNullOrEmpty(assemblyName))
			{
				return SelectBestLanguage(Languages, lang);
			}
			else
			{
				if (_languages.ContainsKey(assemblyName))
				{
					return SelectBestLanguage(_languages[assemblyName], lang);
				}
			}

			return null;
		}

		/// <summary>
		/// Exact match first, then the base part, then any region of that base. For example, with
		/// list {de, en-US}, "de-AT" recurses to "de" and returns it, while "en-GB" recurses to
		/// "en", which finds "en-US". With list {fr-CA}, "fr" returns "fr-CA".
		/// </summary>
		private string SelectBestLanguage(List<LanguageMeta> list, string lang)
		{
			//Check if we have direct match
			var exactMatch = list.Find(p => p.LanguageName == lang);

			if (exactMatch != null)
			{
				return lang;
			}

			var langParts = lang.Split('-');

			if (langParts.Length > 1)
			{
				var matchBaseLang = SelectBestLanguage(list, langParts[0]);
				if (!string.IsNullOrEmpty(matchBaseLang))
				{
					return matchBaseLang;
				}
				else
				{
					var matchBestLang = list.Find(p => p.LanguageName.StartsWith(langParts[0] + "-"));

					if (matchBestLang != null)
					{
						return matchBestLang.LanguageName;
					}
				}

			}
			else
			{
				var matchPartLang = list.Find(p => p.LanguageName.StartsWith(lang + "-"));

				if (matchPartLang != null)
				{
					return matchPartLang.LanguageName;
				}
			}

			return null;
		}

		/// <summary>
		/// Exact key first, then the base part, then "en" as the last resort. For example, "pt-BR"
		/// tries "pt", and when that is missing it gets "en"; with no "en" either, the result is
		/// null and the information dictionary is left as is.
		/// </summary>
		private string GetBestLocalizedInformationLanguage(string lang)
		{
			if (string.IsNullOrWhiteSpace(lang)) return null;

			if (_localizedInformationEntries == null) return null;

			//is there a direct match?
			if (_localizedInformationEntries.ContainsKey(lang))
			{
				return lang;
			}

			var langParts = lang.Split('-');

			if (langParts.Length > 1)
			{
				return GetBestLocalizedInformationLanguage(langParts[0]);
			}
			else
			{
				// Fall back to English
				if (_localizedInformationEntries.ContainsKey("en"))
					return "en";
			}

			return null;
		}


		/// <summary>
		/// A for loop is used because SetLanguageForSpecificDictionary overwrites the element being
		/// visited, and a List foreach would throw after that change.
		/// </summary>
		private void SetAllLanguageDictionaries(string lang)
		{

			if (_languageDictionaries.Count <= 0) return;

			for (int i = 0; i < _languageDictionaries.Count; i++)
			{
				var dictionary = _languageDictionaries[i];
				var meta = GetLanguageMetaObjectFromLanguageResource(dictionary);

				// is metaInfo found and are we registered for this assemblyname
				if (meta == null || !_languages.ContainsKey(meta.AssemblyName)) continue;

				SetLanguageForSpecificDictionary(lang, dictionary, meta);
			}
		}

		/// <summary>
		/// Rebuilds one referenced dictionary for lang and swaps it into both MergedDictionaries
		/// and _languageDictionaries.
		/// </summary>
		private void SetLanguageForSpecificDictionary(string lang, ResourceDictionary referencedDictionary, LanguageMeta meta)
		{
			if (string.IsNullOrEmpty(lang)) return;
			if (referencedDictionary == null) return;
			// An assembly without language files, as one added at run time may be, stays as it is.
			if (meta == null || !_languages.ContainsKey(meta.AssemblyName)) return;

			Dictionary<string, string> defaultDict = null;
			if (_defaultEntries.ContainsKey(meta.AssemblyName))
			{
				defaultDict = _defaultEntries[meta.AssemblyName];
			}

			// Each assembly resolves lang against its own files, so one may get "de" while another
			// gets "de-AT"; null leaves only defaults.
			var bestMatchedLang = GetBestLanguage(lang, meta.AssemblyName);

			// A null language matches no meta, so selectedDictionary is null and
			// BuildTranslatedDictionary falls back to defaults.
			var selectedDictionary = GetSelectedDictionary(meta.AssemblyName, bestMatchedLang);

			var newDict = BuildTranslatedDictionary(referencedDictionary, meta, defaultDict, selectedDictionary);

			if (newDict == null) return;

			// Replacing at the same index keeps the merge order and so which dictionary wins on
			// shared keys; resources bound with DynamicResource pick up the new values.
			lock (LockObject)
			{
				//replace old language dictionary with the new one
				var referencedResourceDictionaryIndex = Application.Current.Resources.MergedDictionaries.IndexOf(referencedDictionary);
				if (referencedResourceDictionaryIndex > -1)
				{
					Application.Current.Resources.MergedDictionaries[referencedResourceDictionaryIndex] = newDict;
				}

				int listIndexLanguageDictionary = _languageDictionaries.IndexOf(referencedDictionary);

				if (listIndexLanguageDictionary > -1)
				{
					_languageDictionaries[listIndexLanguageDictionary] = newDict;
				}
			}

			// Keeps the main dictionary reference current, so SelectedLanguage reports the new
			// meta.
			if (SelectedLanguage.AssemblyName.Equals(meta.AssemblyName))
				_mainAppLanguageDictionary = newDict;
		}

		/// <summary>
		/// Keys come only from the referenced dictionary, and extra keys in the .lang file are
		/// ignored. Each text is taken from the selected file, then the defaults, else "". For
		/// example, if the file lacks "Save" and the default is "Save", the result is "Save".
		/// </summary>
		private ResourceDictionary BuildTranslatedDictionary(ResourceDictionary referencedDictionary, LanguageMeta meta, Dictionary<string, string> defaultDictionary, ResourceDictionary selectedDictionary)
		{
			if (referencedDictionary == null) return null;

			if (meta == null || !_languages.ContainsKey(meta.AssemblyName)) return null;

			var newDictionary = new ResourceDictionary();

			foreach (DictionaryEntry modEntry in referencedDictionary)
			{

				//check if metainfo is already in there and matches it's key
				if (modEntry.Key.ToString().EndsWith(".LanguageMeta", StringComparison.InvariantCultureIgnoreCase) ||
					modEntry.Key.ToString().Equals("LanguageMeta", StringComparison.InvariantCultureIgnoreCase))
				{
					var newLangMeta = new LanguageMeta();

					newLangMeta.AssemblyName = meta.AssemblyName;

					// Without a selected file the meta carries only AssemblyName, so
					// SelectedLanguage then has no LanguageName.
					if (selectedDictionary != null)
					{
						var refLangMeta = GetLanguageMetaObjectFromLanguageResource(selectedDictionary);
						if (refLangMeta != null)
							newLangMeta = refLangMeta;
					}

					newDictionary.Add(modEntry.Key, newLangMeta);
				}
				else
				{
					var modKey = (string)modEntry.Key;

					var modValue = "";

					//check if current dictionary contains the new key
					if (selectedDictionary != null && selectedDictionary.Contains(modKey))
					{
						// A non-string value in the file becomes null.
						modValue = selectedDictionary[modKey] as string;
					}
					else if (defaultDictionary != null && defaultDictionary.ContainsKey(modKey))
					{
						modValue = defaultDictionary[modKey];
					}

					newDictionary.Add(modEntry.Key, modValue);
				}
			}

			return newDictionary;
		}

		/// <summary>
		/// Checks and resolves the request on the calling thread, then queues the work; true means
		/// queued.
		/// </summary>
		private bool SetLanguage(string lang, bool isInit)
		{
			if (Languages == null)
				return false;

			if (string.IsNullOrWhiteSpace(lang)) throw new ArgumentNullException(nameof(lang));

			// Resolved against the entry assembly's list; each dictionary resolves again for its
			// own assembly later.
			lang = GetBestLanguage(lang);

			if (lang == null)
				return false;

			// Uses the already resolved name, so "de-AT" resolved to "de" looks up "de" first.
			var langinfo = GetBestLocalizedInformationLanguage(lang);
			Task.Factory.StartNew(() => SetLanguage(lang, langinfo, isInit));

			return true;
		}

		private void SetLanguage(string lang, string localizedInformationLang, bool isInit)
		{
			try
			{
				// One switch at a time, so a later one replaces the dictionaries the earlier one
				// merged.
				lock (SwitchLock)
				{
					SetAllLanguageDictionaries(lang);
					SetLocalizedInformationLanguage(localizedInformationLang);
				}
			}
			finally
			{
				// Raised even when a language file failed to load, so initialization still ends.
				if (isInit)
				{
					OnInitializationFinished(SelectedLanguage);
				}

				OnLanguageChanged(SelectedLanguage);
			}
		}

		/// <summary>
		/// Swaps the prepared dictionary in whole; nothing happens if the language is unknown or
		/// the tracked dictionary is no longer merged.
		/// </summary>
		private void SetLocalizedInformationLanguage(string lang)
		{
			if (string.IsNullOrWhiteSpace(lang)) return;

			if (_localizedInformationEntries == null || _localizedInformationEntries.Count <= 0) return;

			if (!_localizedInformationEntries.ContainsKey(lang)) return;

			var newDict = _localizedInformationEntries[lang];

			var referencedInfoDictionaryIndex = Application.Current.Resources.MergedDictionaries.IndexOf(_appInformationDictionary);
			if (referencedInfoDictionaryIndex <= -1)
				return;

			Application.Current.Resources.MergedDictionaries[referencedInfoDictionaryIndex] = newDict;

			// Tracked so the next switch can find this slot.
			_appInformationDictionary = newDict;
		}



		#region Get language from file

		/// <summary>
		/// Reads the chosen file fresh on every switch; the language is matched ignoring case, and
		/// an unknown language gives null. Callers check the assembly key first, since the indexer
		/// throws for a missing one.
		/// </summary>
		private ResourceDictionary GetSelectedDictionary(string assemblyName, string language)
		{
			if (string.IsNullOrEmpty(assemblyName))
				throw new ArgumentNullException(nameof(assemblyName));

			var langMeta = _languages[assemblyName].Find(p => p.LanguageName.Equals(language, StringComparison.InvariantCultureIgnoreCase));

			if (langMeta == null) return null;

			if (string.IsNullOrEmpty(langMeta.FilePath))
				throw new ApplicationException("The file path is not set for language " + language + " in " + assemblyName);

			if (!File.Exists(langMeta.FilePath))
				throw new ApplicationException("Language file was removed while program is running");

			var reader = new XamlXmlReader(langMeta.FilePath);
			return XamlReader.Load(reader) as ResourceDictionary;
		}
		#endregion

		#region Get best initial language

		/// <summary>
		/// Determines the initial language of app
		/// </summary>
		/// <returns>If found, Return culture match or default language</returns>
		private string GetBestInitialLanguage()
		{
			// Detect current culture
			var currentCulture = CultureInfo.CurrentCulture;
			var languages = Languages;

			if (languages == null || languages.Count <= 0) return null;

			// Try for match of full name (e.g. en-US)
			var selectedLanguage = languages.Find(p => p.LanguageName == currentCulture.Name);
			// The full-name and base-part comparisons are exact and case-sensitive; the English
			// fallbacks ignore case.
			if (selectedLanguage == null)
			{
				var langParts = currentCulture.Name.Split('-');
				if (langParts.Length > 0)
				{
					// Try for match of partial name (e.g. en)
					selectedLanguage = languages.Find(p => p.LanguageName == langParts[0]);
				}

				// Fall back to English
				if (selectedLanguage == null)
					selectedLanguage = languages.Find(p => p.LanguageName.Equals("en", StringComparison.InvariantCultureIgnoreCase));

				if (selectedLanguage == null)
				{
					// Fall back to English
					selectedLanguage = languages.Find(p => p.LanguageName.Equals("en-US", StringComparison.InvariantCultureIgnoreCase)
					|| p.LanguageName.Equals("en-GB", StringComparison.InvariantCultureIgnoreCase));
				}
			}

			// Null when none of the culture or English fallbacks exist among the language files.
			return selectedLanguage?.LanguageName;
		}
		#endregion
	}
}
