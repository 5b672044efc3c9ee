using System.ServiceModel;

namespace DictionaryTranslate.TranslatorService
{
    /// <summary>
    /// The translation service's SOAP contract, as its service reference generates it.
    /// </summary>
    [ServiceContract(Namespace = "http://api.microsofttranslator.com/v1/soap.svc", ConfigurationName = "TranslatorService.LanguageService")]
    public interface LanguageService
    {
        [OperationContract]
        string Translate(string appId, string text, string from, string to);
    }

    /// <summary>
    /// The service client; the default constructor takes the endpoint from the site's configuration.
    /// </summary>
    public partial class LanguageServiceClient : ClientBase<LanguageService>, LanguageService
    {
        public string Translate(string appId, string text, string from, string to)
        {
            return Channel.Translate(appId, text, from, to);
        }
    }
}
