/*
 * Collects named POST values and turns them into a request body. GetBytes returns the preset raw
 * byte array when one is set, and otherwise a Unity form built from the collected pairs, in which
 * only string and int values are encoded.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SYDENOR.VTS.Net
{
    public class PostDataInfo
    {
        private List<RequestParam> _data = new List<RequestParam>();
        private byte[] _presetRawData = null;

        public List<RequestParam> Data
        {
            get { return _data; }
        }

        public bool HasPostData
        {
            // True when at least one pair is held or a raw body is set; an empty raw array still
            // counts, because only null means no raw body.
            get { return _data.Count > 0 || _presetRawData != null; }
        }

        public bool HasPresetRawData
        {
            get { return _presetRawData != null; }
        }

        public void SetRawPostData(byte[] rawdata)
        {
            _presetRawData = rawdata;
        }

        public void AddPostData(string key, object value)
        {
            // Null values are dropped here, so no entry in Data has a null Value.
            if (value != null)
            {
                _data.Add(new RequestParam(key, value));
            }
        }

        public WWWForm GetWWWForm()
        {
            WWWForm form = new WWWForm();
            foreach (RequestParam data in _data)
            {
                string value = data.Value as string;
                if (value != null)
                {
                    form.AddField(data.Name, value);
                    continue;
                }
                int pint;
                object obj = data.Value;
                // Strings are added as text fields and boxed ints through the int overload; any
                // other value type stays in Data but is left out of the form.
                if (obj is int)
                {
                    pint = (int)obj;
                    form.AddField(data.Name, pint);
                }
            }
            return form;
        }

        public byte[] GetBytes()
        {
            // Once SetRawPostData has stored a non-null array, the collected pairs are ignored;
            // setting it back to null restores form encoding.
            return _presetRawData != null ? _presetRawData : GetWWWForm().data;
        }
    }
}
