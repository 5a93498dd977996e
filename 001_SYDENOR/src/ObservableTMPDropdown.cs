/*
 * Binds a TMP_Dropdown either by selected index or by the text of the selected option. The string
 * variant turns text into an index by a linear search and reports option text from onValueChanged.
 */
using UnityEngine;
using TMPro;

namespace SYDENOR
{
    public class ObservableTMPDropdown_Int : ObservableBehaviour<int, TMP_Dropdown>
    {
        public override int Value 
        {
            get => Target.value;
            set => Target.value = value;
        }

        protected override void OnInit()
        {
            Target.onValueChanged.AddListener(OnUpdateSource);
        }
    }

    public class ObservableTMPDropdown_String : ObservableBehaviour<string, TMP_Dropdown>
    {
        public override string Value 
        {
            // The getter indexes options with the current selection, so an empty options list
            // makes it throw.
            get => Target.options[Target.value].text;
            set 
            {
                // If no option text matches, sourceIndex stays 0 and the first option is selected;
                // with duplicate texts, the first match wins.
                int sourceIndex = 0;
                for(int i = 0; i < Target.options.Count; i++)
                {
                    if(Target.options[i].text == value)
                    {
                        sourceIndex = i;
                        break;
                    }
                }

                if(sourceIndex != Target.value)
                    Target.value = sourceIndex;
            }
        }

        protected override void OnInit()
        {
            Target.onValueChanged.AddListener((int v)=>OnUpdateSource(Target.options[v].text));
        }
    }
}
