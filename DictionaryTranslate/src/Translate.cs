using System;
using System.Xml;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.IO;
using DictionaryTranslate.TranslatorService;
using umbraco.cms.businesslogic.language;
using umbraco.cms.businesslogic.packager;
using umbraco.presentation.masterpages;
using umbraco.uicontrols;
using umbraco.presentation;

namespace DictionaryTranslate
{
    /// <summary>
    /// The Translator class is used to do the translation of a single dictionary item
    /// into other languages by using the Microsoft ATI translation method
    /// </summary>
    public class Translate : umbraco.BusinessLogic.ApplicationBase
    {
        /// <summary>
        /// This is kept from the page Load event so the click handler can find the panel again.
        /// It is kept per thread, as one instance serves every request and a request's Load and
        /// click run on its own thread.
        /// </summary>
        [ThreadStatic]
        private static umbracoPage _pageReference;

        [ThreadStatic]
        private static string _textToTranslate;
        [ThreadStatic]
        private static string _OriginalLangCode;

        /// <summary>
        /// This is hooked to the static umbracoPage.Load event, so every back-office master page
        /// load reaches the handler. The path check filters it down to the dictionary editor.
        /// </summary>
        public Translate()
        {
            umbracoPage.Load += new MasterPageLoadHandler(umbracoPage_Load);
        }
        
        /// <summary>
        /// Method to get the control which contains the Translate toolbar button
        /// </summary>
        /// <param name="up"></param>
        /// <returns>Control - the control containing the Translate button</returns>
        private Control GetPanel1Control(umbracoPage up)
        {
            ContentPlaceHolder body = (ContentPlaceHolder)up.FindControl("body");            
            // If "body" is not a ContentPlaceHolder, the cast throws. If it is missing, body is
            // null and FindControl throws. Only a missing Panel1 gives the null that callers check
            // for.
            return body.FindControl("Panel1");
        }

        /// <summary>
        /// An event fired from umbraco core when the page loads - used to add the Translate button to the toolbar
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void umbracoPage_Load(Object sender, EventArgs e)
        {
            _pageReference = (umbracoPage)sender;

            string path = _pageReference.Page.Request.Path.ToLower();

            // only do this on the dictionary item editor page
            if (path.EndsWith("settings/editdictionaryitem.aspx"))
            {
                // get the form for the page
                Control pane = GetPanel1Control(_pageReference);

                // the form must be present - if its not we cannot do anything
                if (pane != null)
                {
                    //  attach an event handler for when the user clicks on the translate button
                    UmbracoPanel up = (UmbracoPanel)pane;
                    // The splitter and button are added on every page load, including postbacks,
                    // so the Click handler is attached again each time. That keeps the postback
                    // event working.
                    up.Menu.InsertSplitter();
                    ImageButton translateBtn = up.Menu.NewImageButton();
                    // set the image of the translate button
                    translateBtn.ImageUrl = umbraco.GlobalSettings.Path + "/images/editor/translate.gif";
                    translateBtn.Click += new System.Web.UI.ImageClickEventHandler(translateBtn_Click);
                }
            }
        }

        /// <summary>
        /// WebForms click event handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void translateBtn_Click(object sender, ImageClickEventArgs e)
        {               
            // any fields filled diagnostic
            int anyFieldsFilled = 0;
            // find the form again
            Control pane = GetPanel1Control(_pageReference);

            // list to store a collection of the language items
            // that relate to the dictionary entry for the translation
            List<languageTranslateItem> items = new List<languageTranslateItem>();

            // Panel1 is looked up again because the controls were rebuilt for this request.
            if (pane != null)
            {
                // cast to an umbraco panel
                UmbracoPanel up = (UmbracoPanel)pane;

                // loop round each control within the pane
                // we need to find the text boxes and match them up with the language they relate to
                foreach (Control c in up.Controls)
                {
                    // look at each Pane control and loop around this as well
                    if (c.GetType().ToString() == "umbraco.uicontrols.Pane")
                    {
                        foreach (Control c2 in c.Controls)
                        {
                            foreach (Control c3 in c2.Controls)
                            {
                                // The type is compared by full name, so only exact TextBox
                                // controls match. Subclasses of TextBox are skipped.
                                if (c3.GetType().ToString() == "System.Web.UI.WebControls.TextBox")
                                {
                                    // The textbox ID must be a numeric language id.
                                    // Convert.ToInt32 throws on anything else, and nothing in this
                                    // handler catches it.
                                    TextBox tx = (TextBox)c3;
                                    // the label is hidden, so a little dirty-faith in the database
                                    // is required to get the right language code and id
                                    Language lang = new Language(Convert.ToInt32(tx.ID));
                                    // count any fields that are filled - we need only one!
                                    if (tx.Text != string.Empty)
                                    {
                                        // this is the item we are going to translate, so count it!
                                        anyFieldsFilled = anyFieldsFilled + 1;
                                    }
                                    // add this language item back to the list
                                    // all language items are added to the list by default
                                    // this is because an item will still need to be updated
                                    // only if it is empty when the translation occurs

                                    languageTranslateItem languageLookup = new languageTranslateItem();
                                    // The CultureAlias is later sent to the service as the
                                    // language code, for example "en-GB" becomes the source or
                                    // target code.
                                    languageLookup.languageID = lang.id;
                                    languageLookup.languageCode = lang.CultureAlias;
                                    languageLookup.languageFriendlyName = lang.FriendlyName;
                                    languageLookup.langTextBox = tx;

                                    // we just do this so its not null
                                    languageLookup.languageTextToTranslate = string.Empty;

                                    // used to decide if the translation needs to take place for this language or not
                                    if (tx.Text == string.Empty)
                                    {
                                        // if it is empty originally it needs translating - if not, it doesn't
                                        languageLookup.translateItem = true;
                                    }
                                    else
                                    {
                                        // otherwise this means it doesn't, and we set the source to who
                                        // what should be translated
                                        languageLookup.translateItem = false;
                                        // Only a filled field carries text. Empty fields keep
                                        // string.Empty and are marked as translation targets.
                                        languageLookup.languageTextToTranslate = tx.Text;
                                    }

                                    // add the item to the list
                                    items.Add(languageLookup);
                                }
                            }
                        }
                    }
                }

                // don't do anything if no fields are filled
                if (anyFieldsFilled == 0)
                {
                    // If every field is empty, nothing is sent to the service.
                    ShowSpeechBubble("error", "Error", "Please fill in one language to do a translation.");
                    
                }
                else
                {
                    // More than one filled field is rejected, because the first loop below can
                    // only keep a single source text and language.
                    if (anyFieldsFilled > 1)
                    {
                        ShowSpeechBubble("error", "Error", "Please fill in one only 'one' language to do a translation.");
                    }
                    else
                    {
                        // only do anything if we have an app id
                        if (getAppID() != string.Empty)
                        {
                            // do the translation by looping around each of the items
                            // and lucking the appropriate one for the base and the others we 
                            // need

                            // an item should always be assumed - it can actually fall over
                            // with a null reference error NOT caught by the try catch if there isn't one here
                            // this breaksthe developer friendly checks above, but at least it doesn't

                            // ruin the CMS
                            foreach (languageTranslateItem item in items)
                            {
                                // Exactly one item has translateItem false at this point, so this
                                // sets the source text and language once.
                                if (item.translateItem == false)
                                {
                                    // the translate item value is false, meaning the value holds the
                                    // one we need to translate - the value wasn't assigned default - told you
                                    // the ATI call translation method was being a devil, and would supply a value when one
                                    // hadn't been requested for translation - this is BAD!

                                    _textToTranslate = item.languageTextToTranslate;
                                    // These fields are per thread, so they are only valid within
                                    // this click. They are overwritten on the thread's next translation.
                                    _OriginalLangCode = item.languageCode;
                                }
                            }
                            // now loop around again - this time to do the actual translation work
                            foreach (languageTranslateItem item in items)
                            {
                                // this finds all those that need to be translated, and works
                                // its magic to put in the properly translated text!
                                if (item.translateItem == true)
                                {
                                    // ATI call
                                    item.langTextBox.Text = translateItem(_textToTranslate, _OriginalLangCode, item.languageCode);
                                }
                            }
                            // Success is reported even when a field got an "Error: ..." string
                            // from translateItem, because the translation call never throws.
                            ShowSpeechBubble("success", "Success", "All of your items have been translated");
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Static method to return the string, translated by the Microsoft ATI from one language to
        /// another
        /// </summary>
        /// <param name="textToTranslate"></param>
        /// <param name="originalLanguage"></param>
        /// <param name="translatedLanguage"></param>
        /// <returns></returns>
        public static string translateItem(string textToTranslate, string originalLanguage, string translatedLanguage)
        {           
            // By default, return an empty string - i.e. nothing
            string result = string.Empty;

            // Each call builds a new client from the BasicHttpBinding_LanguageService endpoint in
            // web.config. Without the settings from AddSystemServiceModel, the constructor throws
            // and that ends up as result text.
            try
            {
                // the LanguageService is the name of the methods available on the
                // Microsoft ATI
                LanguageServiceClient lsc = new LanguageServiceClient();
                // getAppID runs again for every target language, so the config file is re-read
                // once per translated field.
                result = lsc.Translate(getAppID(), textToTranslate, originalLanguage, translatedLanguage);
                lsc.Close();
            }
            catch (Exception ex)
            {
                // display any kind of error in the result
                result = "Error: " + ex.Message;
            }            
            // On failure the message goes into the textbox as the translation, prefixed with
            // "Error: ". It is not raised as an exception.
            return result;
        }

        /// <summary>
        /// Display a little speech bubble in the core, the icons and methods to show them come directly from
        /// the UmbracoAPI applicaiton, with slight variation, to be used inside a static method
        /// </summary>
        /// <param name="iconType"></param>
        /// <param name="title"></param>
        /// <param name="message"></param>
        private static void ShowSpeechBubble(string iconType, string title, string message)
        {
            // An unknown iconType matches no case and shows nothing.
            switch (iconType)
            {
                case "success":
                    // The cast throws when the current handler is not a BasePage.
                    ((umbraco.BasePages.BasePage)System.Web.HttpContext.Current.Handler).speechBubble(umbraco.BasePages.BasePage.speechBubbleIcon.success, title, message);
                    break;
                case "error":
                    ((umbraco.BasePages.BasePage)System.Web.HttpContext.Current.Handler).speechBubble(umbraco.BasePages.BasePage.speechBubbleIcon.error, title, message);
                    break;
                case "info":
                    ((umbraco.BasePages.BasePage)System.Web.HttpContext.Current.Handler).speechBubble(umbraco.BasePages.BasePage.speechBubbleIcon.info, title, message);
                    break;
                case "save":
                    ((umbraco.BasePages.BasePage)System.Web.HttpContext.Current.Handler).speechBubble(umbraco.BasePages.BasePage.speechBubbleIcon.save, title, message);
                    break;
                case "warning":
                    ((umbraco.BasePages.BasePage)System.Web.HttpContext.Current.Handler).speechBubble(umbraco.BasePages.BasePage.speechBubbleIcon.warning, title, message);
                    break;
            }
        }

        /// <summary>
        /// Static method to retrieve the appId from the DictionaryTranslate config file,
        /// can be called statically and still display an error message if nothing is set.
        /// 
        /// The typical error messages are - no config file at all, or the app id isn't
        /// present in the config file
        /// </summary>
        /// <returns>string - the APP ID value set in the config file</returns>
        private static string getAppID()
        {
            // return empty string by default - i.e. nothing is set
            string appID = string.Empty;

            // Get the config file and load - if it exists
            string configfile = umbraco.GlobalSettings.FullpathToRoot + "/config/pritavik_dictionaryTranslate.config";
            // The file is read fresh on every call and is not cached.
            if (!System.IO.File.Exists(configfile))
            {
                // no config file exists - warn the developer of their omission
                ShowSpeechBubble("error", "Config File", "Config file does not exist.");
            }
            else
            {
                // the config file exists, now check if the AppId exists within it
                // by loading it in and retrieving the value
                XmlDocument conf = new XmlDocument();
                // As with web.config, external resolution is off while the config file loads.
                conf.XmlResolver = null;
                conf.Load(configfile);
                XmlNode root = conf.DocumentElement;

                // get the value - its set by default with "appID" as a key.
                appID = root.SelectSingleNode("appID")?.Attributes.GetNamedItem("key")?.Value ?? string.Empty;

                // A missing appID element or key attribute counts as an empty AppID.
                if (appID == string.Empty)
                {
                    ShowSpeechBubble("error", "No AppID found", "No AppID can be found in the config file");
                }
            }
            // An empty result means a message has already been shown, so callers only need to
            // compare against string.Empty.
            return appID;
        }
    }
}
