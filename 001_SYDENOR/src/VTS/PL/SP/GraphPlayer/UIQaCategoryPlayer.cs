/*
 * Category button for the question/answer UI: clicking it calls the supplied callback with the
 * category's index, and its label is bound to the category name.
 */
using SYDENOR.VTS.Graphs;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
    public class UIQaCategoryPlayer : MonoBehaviour
    {
        [SerializeField] Button _openCategoryButton;
        [SerializeField] TMP_Text _nameLabel;


        public void Init(QaCategory model, int categoryIndex, Action<int> onCategoryClicked)
        {
            this._openCategoryButton.AddListener(() => onCategoryClicked(categoryIndex));
            this._nameLabel.VariableTextBind(model.Name);
        }
    }
}
