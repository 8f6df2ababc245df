/*
 * Supplies translated text to XAML through a markup extension. Key, default value and postfix come
 * from constructor arguments or properties, and ProvideValue builds the string when the markup is
 * evaluated, optionally upper-casing it.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;

namespace GarbeBex.T4RDock.Mui
{
    /// <summary>
    /// Markup extension
    /// </summary>
    public class TranslateExtension : MarkupExtension
    {
        #region Construction
        public TranslateExtension()
        {
        }

        public TranslateExtension(string key, string defaultValue)
        {
            _key = key;
            _defaultValue = defaultValue;
        }
        #endregion

        #region Properties
        [ConstructorArgument("key")]
        public string Key
        {
            get { return _key; }
            set { _key = value; }
        }

        [ConstructorArgument("defaultValue")]
        public string DefaultValue
        {
            get { return _defaultValue; }
            set { _defaultValue = value; }
        }

        [ConstructorArgument("postfix")]
        public string Postfix
        {
            get { return _postfix; }
            set { _postfix = value; }
        }

        public bool ToUpper { get; set; }
        #endregion

        #region Override
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            string result = null;
            // When no default value is set, the key-only lookup overload is used; the postfix is
            // appended in either case.
            if (_defaultValue != null)
                result = Ac.Mui.Localization.GetString(_key, _defaultValue) + _postfix;
            else
                result = Ac.Mui.Localization.GetString(_key) + _postfix;
            if (ToUpper)
            {
                // Upper-casing runs after the postfix is appended, so the postfix is converted
                // too, using the current culture's rules.
                result = result.ToUpper();
            }
            return result;
        }
        #endregion

        #region Fields
        private string _key;
        private string _defaultValue;
        /// <summary>
        /// Starts empty so appending it adds nothing when no postfix is set.
        /// </summary>
        private string _postfix = "";
        #endregion
    }
}
