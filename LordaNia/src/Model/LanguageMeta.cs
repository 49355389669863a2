/*
 * Describes one language by wrapping a CultureInfo, plus translation details such as translator,
 * version, assembly name and date. The culture is built only from LanguageName, and the name,
 * display and native-name properties are read from it. Only LanguageName and the plain translation
 * properties go through XML serialization; culture-derived and file-path members are marked
 * XmlIgnore. Equality and hashing depend only on the culture, so metadata never makes two
 * languages differ.
 */
using System;
using System.Globalization;
using System.IO;
using System.Xml.Serialization;

namespace LordaNia.Model
{
    [Serializable]
    public class LanguageMeta
    {
        #region Fields

        /// <summary>
        /// Null until LanguageName is assigned; every culture-derived getter returns null while it
        /// is unset.
        /// </summary>
        private CultureInfo _cultureInfo;

        #endregion

        #region Methods

        /// <summary>
        /// Tries the native name first, then the display name, then the culture's own string; with
        /// no culture it falls back to the type name from object.ToString.
        /// </summary>
        public override string ToString()
        {
            if (_cultureInfo == null)
                return base.ToString();
            if (!string.IsNullOrWhiteSpace(_cultureInfo.NativeName))
                return _cultureInfo.NativeName;
            if (!string.IsNullOrWhiteSpace(_cultureInfo.DisplayName))
                return _cultureInfo.DisplayName;

            return _cultureInfo.ToString();
        }

        /// <summary>
        /// Unset cultures hash to 0, so every meta without a LanguageName shares that value.
        /// </summary>
        public override int GetHashCode()
        {
            if (_cultureInfo != null)
                return _cultureInfo.GetHashCode();
            return 0;
        }

        /// <summary>
        /// Compares hash codes only, so Translator, Version and FilePath are ignored and two metas
        /// with no culture count as equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            if (!(obj is LanguageMeta))
                return false;
            return obj.GetHashCode() == GetHashCode();
        }

        #endregion

        #region Properties

        /// <summary>
        /// A blank or whitespace value throws; any other value replaces the culture, and
        /// CultureInfo itself throws for names it does not recognize.
        /// </summary>
        public string LanguageName
        {
            get { return _cultureInfo == null ? null : _cultureInfo.Name; }
            set
            {
                if (string.IsNullOrWhiteSpace(value))
                    throw new ArgumentNullException("LanguageName");
                _cultureInfo = new CultureInfo(value);
            }
        }

        [XmlIgnore]
        public string DisplayName
        {
            get { return _cultureInfo == null ? null : _cultureInfo.DisplayName; }
        }

        [XmlIgnore]
        public string EnglishName
        {
            get { return _cultureInfo == null ? null : _cultureInfo.EnglishName; }
        }

        [XmlIgnore]
        public string NativeName
        {
            get { return _cultureInfo == null ? null : _cultureInfo.NativeName; }
        }
        
        public string Translator { get; set; }
        public float Version { get; set; }
        public string AssemblyName { get; set; }
        public DateTime? DateOfTranslation { get; set; }

        /// <summary>
        /// Kept out of XML; FileName reduces it to the last path segment, e.g. "lang/de.xml" gives
        /// "de.xml".
        /// </summary>
        [XmlIgnore]
        public string FilePath { get; set; }

        [XmlIgnore]
        public string FileName
        {
            get { return FilePath == null ? null : Path.GetFileName(FilePath); }
        }

        [XmlIgnore]
        public CultureInfo CultureInfo
        {
            get { return _cultureInfo; }
        }

        #endregion
    }
}
