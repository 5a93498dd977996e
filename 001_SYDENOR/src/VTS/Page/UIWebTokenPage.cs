/*
 * A page base that fetches the TokenWebRequest singleton in Awake, so it is ready before Start and
 * any subclass code runs.
 */
namespace SYDENOR.VTS.Page
{
    using SYDENOR.VTS.Net;
    using UnityEngine;

    public class UIWebTokenPage : UIPage
    {
        protected TokenWebRequest _tokenWebRequest;

        protected void Awake()
        {
            this._tokenWebRequest = TokenWebRequest.Instance;
        }
    }
}
