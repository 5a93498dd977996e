/*
 * Runs a drag-and-drop question for a graph block. OnInit reads the model's display settings,
 * picks a horizontal or vertical group layout, binds the instruction and the validate button, then
 * starts InitDisplay and a fade-in followed by voice-over. InitDisplay builds a first group with
 * no data and one group per model group, waits frames so layout settles, and creates every item in
 * zone 0. It then reparents the items to the item container and records their start positions.
 * OnClickValidate compares each item's zone, and in reorder mode its order, with the expected
 * values, then sets flags, adds scores and emits a game event. It then either shows the answers
 * and waits for Continue, or fades out at once. Output 0 fires on success or with a single output,
 * otherwise output 1.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SYDENOR.VTS.Avatars;
using SYDENOR.VTS.Graphs;
using SYDENOR.VTS.PL.Medias;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
    public class UIDragDropPlayer : UIPlayerBlock<PlayerDragDropBlock, DragDropBlock>
    {
        /// <summary>
        /// Set in the inspector. Receives the model's background media at the end of InitDisplay.
        /// </summary>
        [SerializeField] private UIBackgroundMedia _backgroundMedia;
        
        [Header("Question")]
        [SerializeField] private TMP_Text _questionLabel;
        
        [Header("Items")]
        private List<UIDragDropItemPlayer> _items;
        [SerializeField] private Transform _itemContainers;
        
        [Header("Groups")]
        private List<UIDragDropGroupPlayer> _groups;
        [SerializeField] private Transform _groupContainers;
        
        [Header("Bottom buttons")]
        [SerializeField] private Button _validateButton;
        [SerializeField] private TMP_Text _validateButtonLabel;

        private const float ANIM_DURATION = 0.3f;
        
        /// <summary>
        /// Used by FindRatioGroup as the flexible width when there are one or two groups.
        /// </summary>
        public const float MIN_MEDIA_RATIO = 1f;
        public const float MAX_MEDIA_RATIO = 16f / 9f;

        private bool _success;
        
        private CanvasGroup _canvasGroup;
        
        /// <summary>
        /// Static, so the 2x2 answer textures are created once and shared by every instance.
        /// </summary>
        private static Texture2D _textureCorrectAnswer;
        private static Texture2D _textureWrongAnswer;


        public List<UIDragDropGroupPlayer> Groups { get => _groups; }
        /// <summary>
        /// Zones read this in Update; they only test the pointer for hover while it is true.
        /// </summary>
        public bool IsDragging { get; set; }
        
        /// <summary>
        /// 0, 1 or 2 as set by the model. At init, 2 is narrowed to 0 when only texts are present
        /// or 1 when only media are present.
        /// </summary>
        public int DisplayData { get; private set; }
        public bool DisplayShape { get; private set; }
        /// <summary>
        /// In reorder and visible-location modes the validate button stays hidden until every
        /// nonzero zone holds an item.
        /// </summary>
        public bool ReorderMode { get; private set; }
        public bool VisibleLocation { get; private set; }

        protected override void OnInit()
        {
            _canvasGroup = GetComponent<CanvasGroup>();
            
            // Raycasts stay on, but alpha starts at 0 so the fade-in tween can show the panel.
            _canvasGroup.blocksRaycasts = true;
            _canvasGroup.alpha = 0;
            _items = new List<UIDragDropItemPlayer>();
            _groups = new List<UIDragDropGroupPlayer>();
            DisplayData = Model.DisplayData.Value;
            
            // Example: three items with text and none with media turn 2 into 0. Mixed items, or
            // items with neither, keep 2.
            if (DisplayData == 2)
            {
                bool hasOneText = false;
                bool hasOneMedia = false;
                foreach (var item in Block.ItemsToDisplay)
                {
                    if(!string.IsNullOrEmpty(item.Text.GetText(true).Value)) hasOneText = true;
                    if(!string.IsNullOrEmpty(item.Media.Value)) hasOneMedia = true;
                }

                if (hasOneText && !hasOneMedia) DisplayData = 0;
                else if (!hasOneText && hasOneMedia) DisplayData = 1;
            }

            DisplayShape = Model.DisplayShape.Value;
            ReorderMode = Model.ReorderMode.Value;
            VisibleLocation = Model.VisibleLocation.Value;

            // True lays the groups side by side, and InitDisplay then equalises their label
            // heights.
            if (Model.DisplayMode.Value)
            {
                _groupContainers.gameObject.AddComponent<HorizontalLayoutGroup>();
            }
            else
            {
                _groupContainers.gameObject.AddComponent<VerticalLayoutGroup>();
            }
            
            _questionLabel.VariableTextBindOrHide(Model.Instruction, _questionLabel.gameObject);
            
            _validateButton.AddListener(OnClickValidate);
            SetValidationLabel(Model.ValidateButtonText, "Validate");
            // Shown at once only in plain mode; ActiveValidateButton reveals it later in the other
            // two modes.
            _validateButton.SetActive(!ReorderMode && !VisibleLocation);

            StartCoroutine(InitDisplay());
            // The voice-over starts only after the fade-in completes.
            Tweener.Begin(gameObject, ANIM_DURATION).Visible().Smooth().SetCallback(PlayVoiceOver);
        }
        
        private void PlayVoiceOver()
        {
            VoiceOverPlayer.PlayVoice(gameObject, Model.Instruction, Model.VoiceOverID);
        }

        private IEnumerator InitDisplay()
        {
            int idIncrement = 0;
            // The first group has no data and id 0. Later groups get ids 1, 2, ... in creation
            // order, so they match items' ParentID values.
            UIDragDropGroupPlayer firstgroup = CreateGroup(null, idIncrement, true);
            bool displayInline = Model.DisplayMode.Value;

            List<UIDragDropGroupPlayer> groupsPlayer = new List<UIDragDropGroupPlayer>();
            
            foreach (var groupData in Model.Groups)
            {
                // Reads as (!ReorderMode && !VisibleLocation) || Items.Count != 0. Plain mode
                // creates every group; the other modes skip groups with no items. Ids advance only
                // for created groups, so they stay contiguous.
                if (!ReorderMode && !VisibleLocation || groupData.Items.Count != 0)
                {
                    idIncrement++;
                    UIDragDropGroupPlayer group = CreateGroup(groupData, idIncrement, false);
                    group.ActivateSeparator(displayInline);
                    groupsPlayer.Add(group);
                }
            }
            
            // Waits a frame so the layout system computes label sizes before they are read.
            yield return new WaitForEndOfFrame();

            if (Model.DisplayMode.Value)
            {
                // Example: labels 30 and 45 high both get minHeight 46, so zones line up across
                // columns.
                float tallerHeight = 0;
                foreach (var group in groupsPlayer)
                {
                    float h = group.Text.GetComponent<RectTransform>().sizeDelta.y;
                    tallerHeight = tallerHeight > h ? tallerHeight : h;
                }
                foreach (var group in groupsPlayer)
                {
                    group.Text.GetComponent<LayoutElement>().minHeight = tallerHeight + 1;
                }
                yield return new WaitForEndOfFrame();
            }
            
            // The first group's grid is set up after all groups are laid out and before any item
            // is added.
            firstgroup.SetGrid();

            foreach (var item in Block.ItemsToDisplay)
            {
                CreateItem(item);
            }
            
            // Waits a frame so items are placed by the first group's layout before their positions
            // are read.
            yield return new WaitForEndOfFrame();
            
            foreach (var item in _items)
            {
                // SetParent keeps the world position, so StartPosition is the laid-out spot in
                // _itemContainers space.
                item.transform.SetParent(_itemContainers);
                item.StartPosition = item.transform.localPosition;
            }

            if (VisibleLocation || ReorderMode)
            {
                // Starts at 1 because _groups[0] is the first group, created first in InitDisplay.
                for (int i = 1; i < _groups.Count; ++i)
                {
                    _groups[i].InitGrid(ReorderMode);
                }
            }
            
            firstgroup.firstZone.HoverObject.SetActive(false);
            firstgroup.StartGrid.enabled = false;
            
            _backgroundMedia.SetMediaInfo(Model.BackgroundMedia);
        }

        private UIDragDropGroupPlayer CreateGroup(DragDropGroup groupData, int id, bool isFirst = false)
        {
            var group = Prefabs.Instantiate<UIDragDropGroupPlayer>();
            _groupContainers.AddChildNormalized(group);
            group.transform.localEulerAngles = Vector3.zero;
            // Only the first group gets a flexible width, and only in inline mode when media can
            // appear.
            if (isFirst && Model.DisplayMode.Value && DisplayData != 0)
            {
                group.GetComponent<LayoutElement>().flexibleWidth =  FindRatioGroup();
            }
            group.Init(this, groupData, id, isFirst);
            
            _groups.Add(group);
            return group;
        }
        
        private UIDragDropItemPlayer CreateItem(DragDropItem item)
        {
            UIDragDropItemPlayer itemPlayer;
            // DisplayShape picks the "UIDragDropItemPlayer" prefab; otherwise the "_Round" prefab
            // is used.
            if (DisplayShape) itemPlayer = Prefabs.Instantiate<UIDragDropItemPlayer>("UIDragDropItemPlayer");
            else itemPlayer = Prefabs.Instantiate<UIDragDropItemPlayer>("UIDragDropItemPlayer_Round");

            itemPlayer.Init(DisplayData, this, item);

            // Every item starts in zone 0 with order 0.
            GetZoneByID(0).AddTarget(itemPlayer);
            
            // We need to set this again after the AddTarget to avoid strange rotation
            itemPlayer.transform.localEulerAngles = Vector3.zero;

            _items.Add(itemPlayer);
            return itemPlayer;
        }
        
        /// <summary>
        /// Linear search over all groups' zones. Returns the first zone matching both ID and order,
        /// or null when none does.
        /// </summary>
        public UIDragDropZonePlayer GetZoneByID(int ID, int order = 0)
        {
            foreach (var group in _groups)
            {
                foreach (var zone in group.ZonesList)
                {
                    if (zone.ID == ID && zone.Order == order)
                        return zone;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first zone whose Hovered is set, or null. Hover is only updated while
        /// IsDragging is true.
        /// </summary>
        public UIDragDropZonePlayer GetHoveredZone()
        {
            foreach (var group in _groups)
            {
                foreach (var zone in group.ZonesList)
                {
                    if (zone.Hovered)
                        return zone;
                }
            }
            return null;
        
        }

        /// <summary>
        /// For each raycast hit that carries a group, returns the first of its zones whose world
        /// rect contains the event's current raycast world position. Returns null when nothing
        /// matches.
        /// </summary>
        public UIDragDropZonePlayer Get3DHoverdZone(PointerEventData eventData)
        {
            List<RaycastResult> raycastResultList = new List<RaycastResult>();
            EventSystem.current.RaycastAll(eventData, raycastResultList);
            if (raycastResultList.Count > 0)
            {
                foreach (RaycastResult rr in raycastResultList)
                {
                    UIDragDropGroupPlayer group;
                    if (rr.gameObject.TryGetComponent(out group))
                    {
                        foreach (var zone in group.ZonesList)
                        {
                            if (zone.GetComponent<RectTransform>().GetWorldRect().Contains(eventData.pointerCurrentRaycast.worldPosition, true))
                            {
                                return zone;
                            }
                        }
                    }
                }
            }
            return null;
        }

        private void OnClickValidate()
        {
            // Assumed true, and cleared by the first misplaced item.
            _success = true;

            bool showAnswers = Model.ShowAnswers.Value;
            
            // Showing answer
            List<int> performedAnswers = new List<int>();
            if (showAnswers)
            {
                // The textures are created lazily and only when answers are shown.
                if (!_textureCorrectAnswer)
                {
                    _textureCorrectAnswer = Utils.CreateColoredTexture2D(2, 2, VTSStyles.CorrectColor);
                }

                if (!_textureWrongAnswer)
                {
                    _textureWrongAnswer = Utils.CreateColoredTexture2D(2, 2, VTSStyles.WrongColor);
                }
            }

            // Every group's valid flag is set true first. A misplaced item later sets its expected
            // group's flag false, so a flag stays true only if all items expected in that group
            // are placed correctly.
            foreach (var group in _groups)
            {
                if (group.GroupData != null && !string.IsNullOrEmpty(group.GroupData.ValidFlag.Value))
                {
                    _sim.AssignVariable(Block, group.GroupData.ValidFlag, true, true);
                }
            }
            
            int scoreSum = 0;
            foreach (var item in _items)
            {
                var flagName = item.Item.FlagName.Value;
                    
                // Finds the group the item should be in, matched by ID against the item's
                // ParentID.
                var dragDropGroupPlayer = _groups.Find(x => x.ID == item.Item.ParentID);
                string groupValidFlag = null;
                if (dragDropGroupPlayer != null && dragDropGroupPlayer.GroupData != null)
                {
                    groupValidFlag = dragDropGroupPlayer.GroupData.ValidFlag.Value;
                }

                // In reorder mode an item must sit in the right zone at the right order. In other
                // modes only the zone is checked.
                if (ReorderMode ? item.ZoneID != item.Item.ParentID || item.Order != item.Item.Order : item.ZoneID != item.Item.ParentID)
                {
                    _success = false;
                    
                    if(!string.IsNullOrEmpty(flagName))
                        _sim.AssignVariable(Block, item.Item.FlagName, false, true);
                    
                    if(!string.IsNullOrEmpty(groupValidFlag))
                        _sim.AssignVariable(Block, dragDropGroupPlayer.GroupData.ValidFlag, false, true);
                    
                    if(showAnswers)
                        item.ShowAnswer(false, _textureWrongAnswer);

                    // Per-item scoring. Example: two correct and one wrong item add the good score
                    // sum twice and the wrong score sum once.
                    if (Model.EnableScore.Value && !Model.ScoreMode.Value)
                    {
                        scoreSum += ScoreData.GetScoreSum(VTSEngine.Instance.Scenario, Model.WrongGeneralScores);
                        _sim.CurrentGame.AddSkillScores(Model.WrongGeneralScores);
                        var itemName = item.GetInfoName();
                        _sim.CurrentGame.AddScormInteraction(Block, Model.WrongGeneralScores, "-", "WRONG", $"DRAG DROP: {_questionLabel.text} ({itemName})", Scorm.EInteractionType.matching);
                    }
                }
                else
                {
                    // Only correctly placed items contribute their PerformAnswer.
                    performedAnswers.Add(item.Item.PerformAnswer);
                    
                    if(!string.IsNullOrEmpty(flagName))
                        _sim.AssignVariable(Block, item.Item.FlagName, true, true);
                    
                    if(showAnswers)
                        item.ShowAnswer(true, _textureCorrectAnswer);
                    
                    if (Model.EnableScore.Value && !Model.ScoreMode.Value)
                    {
                        scoreSum += ScoreData.GetScoreSum(VTSEngine.Instance.Scenario, Model.GoodGeneralScores);
                        _sim.CurrentGame.AddSkillScores(Model.GoodGeneralScores);
                        var itemName = item.GetInfoName();
                        _sim.CurrentGame.AddScormInteraction(Block, Model.GoodGeneralScores, "-", "CORRECT", $"DRAG DROP: {_questionLabel.text} ({itemName})", Scorm.EInteractionType.matching);
                    }
                }
            }
            
            if (Model.EnableScore.Value)
            {
                // Whole-answer scoring: one score and one SCORM interaction, chosen by _success.
                // This replaces the per-item sum.
                if (Model.ScoreMode.Value)
                {
                    ListData scores = _success ? Model.GoodGeneralScores : Model.WrongGeneralScores;
                    scoreSum = ScoreData.GetScoreSum(VTSEngine.Instance.Scenario, scores);
                    _sim.CurrentGame.AddSkillScores(scores);
                    _sim.CurrentGame.AddScormInteraction(Block, scores, "-", _success ? "CORRECT" : "WRONG", $"DRAG DROP: {_questionLabel.text}", Scorm.EInteractionType.matching);
                }
                _sim.PlayScore(transform.position, scoreSum);
            }
            
            // Apply answers to graph variables
            performedAnswers.Sort();
            // Example: correct items with answers 3 and 1 send the "gel" event with the value
            // "1,3".
            _sim.AddGameEvent(new GameEvent(Block, "gel", string.Join(",", performedAnswers.ToArray())));
            
            
            if (showAnswers)
            {
                // When answers are shown, the same button switches to Continue, and its next click
                // runs ExitAnimation.
                _validateButton.onClick.RemoveListener(OnClickValidate);
                
                _validateButton.AddListener(ExitAnimation);
                SetValidationLabel(Model.ContinueButtonText, "Simulator_Continue");
            }
            else
            {
                ExitAnimation();
            }
        }

        private void SetValidationLabel(TextModel target, string placeholderKey)
        {
            var text = target.GetText(true).Value;
            // Falls back to the localized placeholder key when the model's text is empty.
            _validateButtonLabel.text = string.IsNullOrEmpty(text) ? Loc.Get(placeholderKey) : text;
        }

        public void ActiveValidateButton()
        {
            // Does nothing in plain mode, where the button is always visible.
            if (!ReorderMode && !VisibleLocation) return;

            foreach (var group in _groups)
            {
                foreach (var zone in group.ZonesList)
                {
                    // Zone 0 is skipped; any other empty zone hides the button.
                    if (zone.ID != 0 && zone.ItemsIsEmpty())
                    {
                        _validateButton.SetActive(false);
                        return;
                    }
                }
            }

            _validateButton.SetActive(true);
        }

        /// <summary>
        /// Example: 1–2 groups give 1, 3–4 give 1.75, and any other count, including 0, gives 2.5.
        /// </summary>
        private float FindRatioGroup()
        {
            int elementCount = Model.Groups.Count;
            if (elementCount == 1 || elementCount == 2) return MIN_MEDIA_RATIO;
            if (elementCount == 3 || elementCount == 4) return 1.75f;
            return 2.5f;
        }

        private void ExitAnimation()
        {
            // Disables the button and raycasts so no second click or drag happens during the
            // fade-out.
            _validateButton.interactable = false;
            gameObject.DeactivateRaycast();
            Tweener.Begin(gameObject, ANIM_DURATION).Hidden().Smooth().SetCallback(TriggerOutputs);
        }
        
        private void TriggerOutputs()
        {
            // With SingleOutput set, a wrong answer also leaves through output 0.
            if (Model.SingleOutput.Value || _success)
            {
                TriggerOutputWithOffset(0);
            }
            else
            {
                TriggerOutputWithOffset(1);
            }
        }

        private void TriggerOutputWithOffset(int index)
        {
            Block.TriggerOutput(index);
        }

        public override void Interrupt()
        {
            // Destroys the panel without firing any output.
            Destroy(gameObject);
        }
    }

}
