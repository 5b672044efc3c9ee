using System.Web.UI.WebControls;

namespace DictionaryTranslate
{
    /// <summary>
    /// Languae translate item class is a complex data entry, so we build this class 
    /// to hold the data.
    /// 
    /// The class houses all the aprrpriate language information in order to be able
    /// to do the translation and manipulation nicely
    /// </summary>
    public class languageTranslateItem
    {
        // the language id in Umbraco
        private int languageIDVal;
        /// <summary>
        /// This holds the Umbraco language id taken from the textbox ID.
        /// </summary>
        public int languageID
        {
            set { this.languageIDVal = value; }
            get { return this.languageIDVal; }
        }

        // the language code 
        private string languageCodeVal;
        /// <summary>
        /// This culture alias is passed to the translation service as the source or target
        /// language.
        /// </summary>
        public string languageCode
        {
            set { this.languageCodeVal = value; }
            get { return this.languageCodeVal; }
        }

        // language friendly name - the text shown in the form
        private string languageFriendlyNameVal;
        public string languageFriendlyName
        {
            set { this.languageFriendlyNameVal = value; }
            get { return this.languageFriendlyNameVal; }
        }
        
        // the dictionary item translation text
        private string languageTextToTranslateVal;
        /// <summary>
        /// It stays string.Empty for target items and holds the text only for the single filled-in
        /// source item.
        /// </summary>
        public string languageTextToTranslate
        {
            set { this.languageTextToTranslateVal = value; }
            get { return this.languageTextToTranslateVal; }
        }

        // bool to say if this item is to be translated or not
        // this is a diagnostic parameter, 
        private bool translateItemVal;
        /// <summary>
        /// True means the field was empty and should receive a translation. False marks it as the
        /// source.
        /// </summary>
        public bool translateItem
        {
            set { this.translateItemVal = value; }
            get { return this.translateItemVal; }
        }

        // reference back to the textbox in the editor, so we can
        // bypass any rendering issues
        private TextBox languageTextBoxVal;
        /// <summary>
        /// Translated text is written straight into this editor textbox, so it shows on the page
        /// after the postback.
        /// </summary>
        public TextBox langTextBox
        {
            set { this.languageTextBoxVal = value; }
            get { return this.languageTextBoxVal; }
        }
    }
}
