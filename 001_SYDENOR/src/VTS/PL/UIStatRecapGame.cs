/*
 * One selectable row in a list of played games. Init stores the game data, labels the row with its
 * index, joins the shared toggle group and registers actionOnSelect through AddListenerIfOn; isOn
 * reads and sets that toggle.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using SYDENOR.VTS.Medias;
using SYDENOR.VTS.PL;
using TMPro;

namespace SYDENOR.VTS.PL {
    public class UIStatRecapGame : MonoBehaviour {
        public GameData Item;
        [SerializeField]
        private Toggle _toggle;
        [SerializeField]
        private TMP_Text _indexLabel;
        public bool isOn {
            get {
                return _toggle.isOn;
            }
            set {
                _toggle.isOn = value;
            }
        }

        public void Init(int index, GameData game, ToggleGroup group, UnityAction actionOnSelect) {
            Item = game;
            _indexLabel.text = index.ToString();
            _toggle.group = group;
            _toggle.AddListenerIfOn(actionOnSelect);
        }
    }
}
