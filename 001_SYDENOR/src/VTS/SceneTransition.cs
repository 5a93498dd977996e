using System;
using UnityEngine;
using UnityEngine.Events;

namespace SYDENOR.VTS
{
    // Component in order to store SceneTransition data in SceneTransitionData container.
    public class SceneTransition : DataObject
    {
        #region Public properties
        public ESceneTransitionType Type
        {
            get => (ESceneTransitionType)TypeData.Value;
            set => TypeData.Value = (int)value;
        }
        public IntData TypeData { get; private set; }
        public StringData Color { get; private set; }
        /// <summary>
        /// The scene input this transition is for, when the scene overrides its transitions.
        /// </summary>
        public IntData Input { get; private set; }
        #endregion

        #region DataObject
        protected override void Create(bool isNew) {
            base.Create(isNew);

            // New transitions default to type 1 with a black color stored as hex text.
            TypeData = Data.GetOrCreate("t", "Type", 1);
            Color = Data.GetOrCreate("c", "Color", UnityEngine.Color.black.ToHexa());
            Input = Data.GetOrCreate("i", "Input", 0);
        }
        #endregion
    }
}
