/*
 * Editor-side block that describes a web request: a URL, GET and POST key/value lists, an optional
 * raw body, a timeout defaulting to 5 and a variable for the result. OnGetRefs reports the URL,
 * every pair and the raw body as non-localized text and scans them for variable references.
 * GetAssignedCustomVars reports the result variable as written.
 */
using System.Collections.Generic;

namespace SYDENOR.VTS.Graphs
{
    public class WebRequestBlock : Block, ICustomVarSetterBlock
    {
        public StringData URL { get; set; }
        public ObservableList<WebRequestKeyValuePair> GetData { get; set; }
        public ObservableList<WebRequestKeyValuePair> PostData { get; set; }
        public BoolData UseRawData { get; set; }
        public StringData RawData { get; set; }
        public IntData Timeout { get; private set; }
        public StringData ResultVar { get; set; }

        public WebRequestBlock() : base("WebRequest")
        {
            EditableParamsInReviewer = true;
            GetData = new ObservableList<WebRequestKeyValuePair>();
            PostData = new ObservableList<WebRequestKeyValuePair>();
        }

        protected override void Init(DictionaryData parameters)
        {
            URL = parameters.GetOrCreate("u", "URL", string.Empty);
            BindUtils.Bind(parameters.GetOrCreateList("g", "Get"), GetData);
            BindUtils.Bind(parameters.GetOrCreateList("p", "Post"), PostData);
            UseRawData = parameters.GetOrCreate("d", "UseRawData", false);
            RawData = parameters.GetOrCreate("r", "Raw", string.Empty);
            Timeout = parameters.GetOrCreate("t", "Timeout", 5);
            ResultVar = parameters.GetOrCreate("v", "SuccessVar", string.Empty);
        }

        /// <summary>
        /// Declares two output connectors, unlike the single output of the other blocks here.
        /// </summary>
        protected sealed override void InitConnectors() { AddConnector(EBlockConnectorType.Input); AddConnector(EBlockConnectorType.Output); AddConnector(EBlockConnectorType.Output); }

        protected override void OnGetRefs(RefsCollector refs)
        {
            base.OnGetRefs(refs);
            // The URL, the raw data and each pair's key and value are all added as non-localized
            // text and scanned for embedded variables.
            refs.AddNotLocalizedText(URL);
            refs.SearchVariableRefsInText(URL);

            GetPairListRefs(refs, GetData);
            GetPairListRefs(refs, PostData);

            refs.AddNotLocalizedText(RawData);
            refs.SearchVariableRefsInText(RawData);

            refs.AddVariable_Set(ResultVar);
        }

        /// <summary>
        /// Key and value get the same treatment, so a variable may appear in either one.
        /// </summary>
        private static void GetPairListRefs(RefsCollector refs, ObservableList<WebRequestKeyValuePair> pairList)
        {
            foreach (var pair in pairList)
            {
                refs.AddNotLocalizedText(pair.Key);
                refs.SearchVariableRefsInText(pair.Key);
                refs.AddNotLocalizedText(pair.Value);
                refs.SearchVariableRefsInText(pair.Value);
            }
        }

        /// <summary>
        /// Adds the result variable's name as stored, even when it is empty.
        /// </summary>
        public void GetAssignedCustomVars(HashSet<string> variables)
        {
            variables.Add(ResultVar.Value);
        }
    }
}
