/*
 * Holds the runtime state of a question/answer block: which replies were already chosen, the reply
 * display order of each category, and the remembered scroll position per category. It can save and
 * restore the first two. Reset builds the orders, shuffled when RandomDisplay is set, and needs to
 * run before OnExecute or LoadInternalState, which use those collections. OnExecute builds a
 * QaReplyInfo per reply, keyed by a running index across all categories. It then either shows the
 * block or, when too few replies can be picked, fires the block's last output.
 */
using SYDENOR.VTS.Graphs;
using System.Collections.Generic;

namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
    public class PlayerQaBlock : PlayerBlockDisplayable<PlayerQaBlock, QaBlock>, ISavableBlock
    {
        /// <summary>
        /// Global reply indexes, counted across categories in order, that were picked in earlier
        /// validations; they are kept across executions until Reset.
        /// </summary>
        public HashSet<int> AlreadySelectedChoices { get; private set; }
        public List<List<int>> QuestionDisplayOrders { get; private set; }
        public Dictionary<QaCategory, float> ScrollValues { get; private set; }

        // wave specific info
        public Dictionary<QaReply, QaReplyInfo> RepliesInfo { get; private set; }


        #region Execution
        public override void OnInit()
        {
            Reset();
        }

        public override void Reset()
        {
            this.AlreadySelectedChoices = new HashSet<int>();
            this.ScrollValues = new Dictionary<QaCategory, float>();
            this.QuestionDisplayOrders = new List<List<int>>();
            foreach (QaCategory category in this.Model.ReplyCategories)
            {
                List<int> order = ListUtils.CreateRange(0, category.Replies.Count);
                if (this.Model.RandomDisplay.Value)
                    order.Shuffle();
                this.QuestionDisplayOrders.Add(order);
                this.ScrollValues[category] = 1;
            }
        }

        public override void OnExecute()
        {
            this.RepliesInfo = new Dictionary<QaReply, QaReplyInfo>();
            // Same numbering as AlreadySelectedChoices: with categories of 3 and 2 replies, the
            // second category's replies get indexes 3 and 4.
            int index = 0;
            foreach (QaCategory category in this.Model.ReplyCategories)
            {
                foreach (QaReply reply in category.Replies)
                {
                    bool alreadySelected = this.AlreadySelectedChoices.Contains(index);
                    bool conditionVerified = this.IsConditionMet(reply.Condition, true);
                    this.RepliesInfo.Add(reply, new QaReplyInfo(reply, index, alreadySelected, this.Model.HideAlreadySelected.Value, conditionVerified));
                    index++;
                }
            }

            // No selection has been validated yet, hence 0; falling short routes to the last
            // output instead of showing the block.
            if (this.HasEnoughSelectableChoices(0))
                base.OnExecute();
            else
                this.TriggerOutput(this.Model.Outputs.Count - 1);
        }


        public bool HasEnoughSelectableChoices(int validationCount)
        {
            int selectableCount = 0;
            foreach (QaReplyInfo replyInfo in this.RepliesInfo.Values)
            {
                if (replyInfo.CanBeSelected())
                    selectableCount++;
            }
            // Example: MultiQuestion with MinSelection 2, Loop output, CountBeforeOutput 3 and one
            // validation done needs 2 * (3 - 1) = 4 selectable replies; other reply types need 1
            // per round.
            int minByValidation = this.Model.ReplyType == EQaReplyType.MultiQuestion ? this.Model.MinSelection.Value : 1;
            int minToSelect = this.Model.OutputType == EQaOutputType.Loop ? minByValidation * (this.Model.CountBeforeOutput.Value - validationCount) : minByValidation;
            return selectableCount >= minToSelect;
        }
        #endregion

        #region Save
        public bool IsInDefaultState()
        {
            // Only chosen replies count; display orders and scroll values are not checked.
            return this.AlreadySelectedChoices.Count == 0;
        }

        public void SaveInternalState(DictionaryData state)
        {
            ListData choices = state.GetOrCreateList(Save.ALREADY_SELECTED_CHOICES);
            choices.Clear();
            foreach (int choice in this.AlreadySelectedChoices)
            {
                choices.Add(new IntData(choice));
            }

            ListData displayOrder = state.GetOrCreateList(Save.QUESTION_DISPLAY_ORDER);
            // The display order is written only when the list is still empty, so the first saved
            // order is kept across later saves.
            if(displayOrder.Count == 0)
            {
                foreach (List<int> order in this.QuestionDisplayOrders)
                {
                    ListData items = new ListData();
                    foreach (int item in order)
                    {
                        items.Add(new IntData(item));
                    }
                    displayOrder.Add(items);
                }
            }
        }

        public void LoadInternalState(DictionaryData state)
        {
            // Loaded indexes are added to the current set, while loaded orders replace the current
            // ones.
            if(state.TryGetList(Save.ALREADY_SELECTED_CHOICES, out ListData alreadySelectedData))
            {
                foreach (IntData item in alreadySelectedData)
                    this.AlreadySelectedChoices.Add(item.Value);
            }
            if(state.TryGetList(Save.QUESTION_DISPLAY_ORDER, out ListData questionDisplayOrdersData))
            {
                this.QuestionDisplayOrders.Clear();
                foreach (ListData items in questionDisplayOrdersData)
                {
                    List<int> order = new List<int>();
                    foreach (IntData item in items)
                    {
                        order.Add(item.Value);
                    }
                    this.QuestionDisplayOrders.Add(order);
                }
            }
        }

        public class Save
        {
            public const string ALREADY_SELECTED_CHOICES = "asc";
            public const string QUESTION_DISPLAY_ORDER = "qdo";
        }
        #endregion
    }
}
