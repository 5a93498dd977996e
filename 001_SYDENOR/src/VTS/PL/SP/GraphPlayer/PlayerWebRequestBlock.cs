/*
 * Sends an HTTP request built from the block's URL and its GET and POST fields, each value after
 * text-variable substitution, then polls it in OnUpdate. When the request finalizes, the result or
 * the error is stored in the result variable if one is named. The block then continues through
 * output 0 on success or output 1 on error, and a flag makes this happen only once per execution.
 */
using SYDENOR.VTS.Graphs;
using SYDENOR.VTS.Net;
using System;
using System.Text;

 
namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
    public class PlayerWebRequestBlock : GenericPlayerBlock<WebRequestBlock>
    {
        private VTSWebRequest _request;

        private bool _resultProcessed;

        public override void OnExecute()
        {
			_request = VTSWebRequest.GetWebRequest(ScenarioMain.ReplaceTextVariables(Model.URL.Value.Clean(), false));
            _request.UseConsole = false;
            _request.AutoParseResultAsDictionary = false;

            _resultProcessed = false;

            foreach (var getDataPair in Model.GetData)
            {
				_request.AddGetData(getDataPair.Key.Value.Clean(), ScenarioMain.ReplaceTextVariables(getDataPair.Value.Value.Clean(), false));
            }

            // Raw mode posts the substituted text as UTF-8 bytes and ignores the key-value post
            // fields; an empty raw body sends no post data.
            if (Model.UseRawData)
            {
                if (!string.IsNullOrEmpty(Model.RawData.Value))
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(ScenarioMain.ReplaceTextVariables(Model.RawData.Value, false));
                    _request.SetRawPostData(bytes);
                }
            }
            else
            {
                foreach (var pair in Model.PostData)
                {
					_request.AddPostData(pair.Key.Value.Clean(), ScenarioMain.ReplaceTextVariables(pair.Value.Value.Clean(), false));
                }
            }

            _request.Run();
        }

        public override void OnUpdate()
        {
            if (!_resultProcessed && _request != null && _request.HasFinalized)
            {
                _resultProcessed = true;

                if (!string.IsNullOrEmpty(Model.ResultVar.Value))
                {
                    if (_request.HasError)
                    {
                        // On error the variable holds the HTTP code and the error label, on two
                        // lines.
                        _sim.AssignVariable(this, Model.ResultVar, _request.HttpCode + Environment.NewLine + _request.ErrorLabel, true);
                    }
                    else
                    {
                        _sim.AssignVariable(this, Model.ResultVar, _request.Result, true);
                    }
                }

                TriggerOutput(_request.HasError ? 1 : 0);

                if (AppInfos.UnityEditor && _request.HasError)
                {
                    Utils.Log(_request.ErrorLabel);
                }
            }
        }
    }
}
